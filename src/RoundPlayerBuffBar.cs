/*
 * Shows up to MAX_BUFFS buff icons above a combatant in the 3D scene. The m_Etc marker shows when
 * there are more.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoundPlayerBuffBar : MonoBehaviour 
{
    public const int MAX_BUFFS = 4;

    public RoundPlayerBuffSlot[] m_Slots;
    public GameObject m_Etc;

    #region Public Methods

    public void SetBuffs(List<BattleBuff> buffs)
    {
        // Hiding everything first clears slots left over from a longer list before.
        HideAll();

        for(int i = 0; i < buffs.Count && i < MAX_BUFFS; ++i)
        {
            var info = ConfigManager.inst.DBDragonKnightTalentBuff.GetData(buffs[i].BuffId);

            m_Slots[i].SetData(info);
            m_Slots[i].SetActive(true);
        }
            
        // The marker appears only past the limit: 5 buffs show it, 4 do not.
        m_Etc.SetActive(buffs.Count > MAX_BUFFS);
    }

    public void HideAll()
    {
        for (var i = 0; i < MAX_BUFFS; ++i)
        {
            m_Slots[i].SetActive(false);
        }
        m_Etc.SetActive(false);
    }

    #endregion

}
