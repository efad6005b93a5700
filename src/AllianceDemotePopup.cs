/*
 * Confirmation popup for changing a member's title. Yes closes the popup, then asks the alliance
 * manager to set the new title. Only on a successful reply does it post a demote message with the
 * old and new ranks to alliance chat and run the caller's success callback. OnShow must run first,
 * since OnYes reads the parameter it stores.
 */
using UnityEngine;
using System;
using UI;
using DB;

public class AllianceDemotePopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public long uid;
        public long title;
        public long oldTitle;
        public string name;
        public System.Action onsuccess;
    }

    private Parameter m_Parameter;

    // Use for initialization
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The "as" cast leaves m_Parameter null when a parameter of another type is passed.
        m_Parameter = orgParam as Parameter;
    }

    public void OnNo()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnYes()
    {
        OnNo();
        AllianceManager.Instance.PromoteOrDemote(m_Parameter.uid, m_Parameter.title, delegate(bool ret, object data)
        {
            if (ret)
            {
                ChatMessageManager.SendAllianceMessage(ChatMessageManager.AllianceMessageType.demote, m_Parameter.name, AllianceTitle.TitleToRank(m_Parameter.oldTitle), AllianceTitle.TitleToRank(m_Parameter.title));
                if (null != m_Parameter.onsuccess)
                {
                    m_Parameter.onsuccess();
                }
            }
        });
    }
}
