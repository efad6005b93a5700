/*
 * Shows up to MAX_BUFFS buff icons on the player's HUD. When there are more buffs than that, an
 * extra marker m_Etc is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class MyPlayerBuffBar : MonoBehaviour 
{
    public const int MAX_BUFFS = 4;

    public MyPlayerBuffSlot[] m_Slots;
    public GameObject m_Etc;

    #region Public Methods

    public void SetBuffs(List<BattleBuff> buffs)
    {
        // Any exception inside the block is caught and ignored, so a failure partway through
        // leaves the slots filled so far visible.
        try
        {
            HideAll();
            // With 6 buffs, slots 0 to 3 are filled and m_Etc is shown. m_Slots needs at least
            // MAX_BUFFS entries.
            for(int i = 0; i < buffs.Count && i < MAX_BUFFS; ++i)
            {
                var info = ConfigManager.inst.DBDragonKnightTalentBuff.GetData(buffs[i].BuffId);

                m_Slots[i].SetData(info);
                m_Slots[i].SetActive(true);
            }
            
            m_Etc.SetActive(buffs.Count > MAX_BUFFS);
        }
        catch 
        {
        }
        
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
