/*
 * Shows a player's hero equipment in a profile, or a closed tip when that player's equipment
 * setting is off. SetData forwards the same user data to every slot. Start hides both nodes.
 */
using UI;
using DB;
using UnityEngine;

public class PlayerProfileDetailEquipmentPanel:MonoBehaviour
{
    public PlayerProfileDetailEquipmentSlot[] m_Slots;
    public GameObject m_RootNode;
    public GameObject m_ClosedTip;

    void Start()
    {
        m_RootNode.SetActive(false);
        m_ClosedTip.SetActive(false);
    }

    public void SetData(UserData userData)
    {
        // Unity's overloaded equality makes this true for a destroyed component, so data that
        // arrives after destruction is ignored.
        if (null == this)
        {
            return;
        }
        bool open = userData.IsSettingOn((int) SettingChar.swithchar_heroEquipment);
        m_RootNode.SetActive( open );
        m_ClosedTip.SetActive(!open);
        if (m_Slots != null)
        {
            for (int i = 0; i < m_Slots.Length; i++)
            {
                m_Slots[i].SetData(userData);
            }
        }
    }
}
