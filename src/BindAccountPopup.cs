/*
 * Runs a caller-supplied callback when the popup is closed through OnCloseHandler, and can forward
 * to the account management popup.
 */
using System;

using UI;
using I2.Loc;

public class BindAccountPopup : UI.Popup
{
    #region Variables
    private Action closeCallBack;
    #endregion
    #region Functions
    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID, null);

        // The callback is cleared after it runs, so a second close does not repeat it.
        if (this.closeCallBack != null)
        {
            this.closeCallBack();
            this.closeCallBack = null;
        }
    }
    #endregion
    #region Events

    public void OnBindHandler()
    {
        // Closing runs the callback first; the management popup opens after that.
        OnCloseHandler();
        UIManager.inst.OpenPopup("Account/AccountManagementPopup", null);
    }
    #endregion

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Paramer openParam = orgParam as Paramer;
        if (openParam != null)
        {
            closeCallBack = openParam.closeCallBack;
        }
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        // The callback is taken on open, and also here when a parameter is given on close.
        Paramer param = orgParam as Paramer;
        if (param != null)
        {
            closeCallBack = param.closeCallBack;
        }
    }

    public class Paramer : PopupParameter
    {
        public Action closeCallBack;
    }
}
