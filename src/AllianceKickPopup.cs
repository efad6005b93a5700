/*
 * Confirmation popup for removing a member. Yes closes the popup and asks the alliance manager to
 * kick the stored uid. Only on success does it post a kick message naming the member to alliance
 * chat.
 */
using UnityEngine;
using DB;
using UI;

public class AllianceKickPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public long uid;
        public string name;
    }

    private Parameter m_Parameter;

    // Use for initialization
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;
    }

    public void OnNo()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnYes()
    {
        OnNo();
        
        AllianceManager.Instance.Kick(m_Parameter.uid, delegate(bool ret, object data)
        {
            if (ret)
            {
                ChatMessageManager.SendAllianceMessage(ChatMessageManager.AllianceMessageType.kick, m_Parameter.name);
            }
        });
    }
}
