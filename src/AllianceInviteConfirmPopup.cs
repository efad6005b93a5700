/*
 * Asks the player to confirm inviting one user, whose uid comes in the popup parameter given to
 * OnShow. Yes closes the popup, sends the invite and, on success, shows a toast when the config
 * holds one.
 */
using System.Collections.Generic;
using UI;

public class AllianceInviteConfirmPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public long uid;
    }

    private AllianceInviteConfirmPopup.Parameter m_Parameter;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // The cast yields null if another parameter type is passed.
        m_Parameter = orgParam as AllianceInviteConfirmPopup.Parameter;
    }

    public void OnYes()
    {
        // The popup is closed before the request goes out, so its result is only shown as a toast.
        OnNo();
        AllianceManager.Instance.SendInvite(m_Parameter.uid, (bool ret, object data) =>
        {
            if (ret)
            {
                // Passed empty, so the toast text gets no substituted values.
                Dictionary<string, string> para = new Dictionary<string, string>();
                ToastData toastData = ConfigManager.inst.DB_Toast.GetData("toast_alliance_invite_success");
                if (toastData != null)
                {
                    ToastArgs toastArgs = new ToastArgs(toastData, para);
                    ToastManager.Instance.AddToast("BASIC_TOAST", toastArgs);
                }
            }
        });
    }

    public void OnNo()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
