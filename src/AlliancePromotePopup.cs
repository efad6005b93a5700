/*
 * Confirmation popup for changing a member's alliance title. Yes closes the popup and asks
 * AllianceManager to promote or demote. On success it posts a promote alliance chat message with
 * the member's name and old and new ranks, then calls onsuccess. A failed request does nothing
 * here.
 */
using System;

using UI;
using UnityEngine;


public class AlliancePromotePopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long uid;
        public long title;
        public long oldTitle;
        public string name;
        public System.Action onsuccess;
    }

    Parameter m_Parameter;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;
    }

    public void OnNo()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnYes()
    {
        // Closing first means the popup is gone before the request answers.
        OnNo();

        AllianceManager.Instance.PromoteOrDemote(m_Parameter.uid, m_Parameter.title,
            (ret, data) =>
            {
                if (ret)
                {
                    ChatMessageManager.SendAllianceMessage(ChatMessageManager.AllianceMessageType.promote,
                        m_Parameter.name, DB.AllianceTitle.TitleToRank(m_Parameter.oldTitle),
                        DB.AllianceTitle.TitleToRank(m_Parameter.title));

                    if (m_Parameter.onsuccess != null)
                    {
                        m_Parameter.onsuccess();
                    }
                }
            });
    }
}
