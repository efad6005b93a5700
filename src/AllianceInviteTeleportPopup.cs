/*
 * Confirmation popup that sends an alliance teleport invite. Yes closes the popup and posts the
 * target's uid as invite_uid to the Alliance:inviteTeleport port. Only on a successful reply does
 * it show a three-second toast. OnShow must run before OnYes so the target user data is set.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using UI;

public class AllianceInviteTeleportPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public DB.UserData userData;
    }

    private Parameter m_Parameter;

    // Use for initialization
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
    }

    public void OnNo()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnYes()
    {
        OnNo();

        Hashtable postData = new Hashtable();
        postData["invite_uid"] = m_Parameter.userData.uid;

        var port = MessageHub.inst.GetPortByAction("Alliance:inviteTeleport");
        port.SendRequest(postData, delegate (bool ret, object data) {

            if (ret) {
                UIManager.inst.toast.Show(ScriptLocalization.Get("toast_teleport_invite_sent", true), null, 3, false);
            }
            
        }, true);
    }
}
