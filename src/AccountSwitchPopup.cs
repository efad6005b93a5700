/*
 * Offers one button per login service for switching to another account. On open, the buttons are
 * shown or hidden by platform and by AccountManager's visibility checks. When the current account
 * has a binding, the switch starts at once. Otherwise the chosen type is stored in loginType, and
 * two warnings must both be confirmed before AccountManager.SwitchAccount runs with it.
 */
using UnityEngine;
using UI;
using I2.Loc;

public class AccountSwitchPopup : UI.Popup
{
    #region Variables
    public UIButton fbButton;
    public UIButton gpButton;
    public UIButton gcButton;
    public UIButton vkButton;
    public UIButton wechatButton;
    /// <summary>
    /// Type chosen in SwitchAccount and read later by the AgainConfirm callback, so it must be set
    /// before the warnings open.
    /// </summary>
    private Funplus.FunplusAccountType loginType;
    #endregion
    #region Functions
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // Off Android, the Game Center button is always shown. On Android it is hidden, and the
        // Google Play button depends on CanShowGoolgePlay.
        if (Application.platform != RuntimePlatform.Android)
        {
            gpButton.gameObject.SetActive(false);
            gcButton.gameObject.SetActive(true);
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            gcButton.gameObject.SetActive(false);
            gpButton.gameObject.SetActive(AccountManager.Instance.CanShowGoolgePlay());
        }
        NGUITools.SetActive(vkButton.gameObject, AccountManager.Instance.CanShowVK());
        NGUITools.SetActive(wechatButton.gameObject, AccountManager.Instance.CanShowWechat());

        NGUITools.SetActive(fbButton.gameObject, AccountManager.Instance.CanShowFacebook());
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
    }

    #endregion
    #region Events
    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnWechat()
    {
        // A false IsNotBindAccount lets the switch run at once without any warning.
        if (!AccountManager.Instance.IsNotBindAccount)
        {
            AccountManager.Instance.SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeWechat);
        }
        else
        {
            SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeWechat);
        }

    }
    public void OnGC()
    {
        if (!AccountManager.Instance.IsNotBindAccount)
        {
            AccountManager.Instance.SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeGameCenter);
        }
        else
        {
            SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeGameCenter);
        }

    }

    private void AgainConfirm()
    {
        string content = ScriptLocalization.Get("account_warning_not_bound_reset_description", true);
        // The OK on the second warning switches using the stored loginType, not a type passed in.
        Utils.ShowWarning(content, ChooseConfirmationBox.ButtonState.OKAndCANCEL, () =>
        {
            AccountManager.Instance.SwitchAccount(loginType);
        });
    }

    public void OnFB()
    {
        if (!AccountManager.Instance.IsNotBindAccount)
        {
            AccountManager.Instance.SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeFacebook);
        }
        else
        {
            SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeFacebook);
        }
    }

    public void OnVK()
    {
        if (!AccountManager.Instance.IsNotBindAccount)
        {
            AccountManager.Instance.SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeVK);
        }
        else
        {
            SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeVK);
        }
    }
    public void OnEmail()
    {

    }

    /// <summary>
    /// Opens the first of the two warnings; its OK leads to AgainConfirm.
    /// </summary>
    private void SwitchAccount(Funplus.FunplusAccountType type)
    {
        loginType = type;
        string content = ScriptLocalization.Get("account_warning_not_bound_switch_description", true);
        Utils.ShowWarning(content, ChooseConfirmationBox.ButtonState.OKAndCANCEL, AgainConfirm);
    }

    public void OnGooglePlay()
    {
        if (!AccountManager.Instance.IsNotBindAccount)
        {
            AccountManager.Instance.SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeGooglePlus);
        }
        else
        {
            SwitchAccount(Funplus.FunplusAccountType.FPAccountTypeGooglePlus);
        }
    }
    #endregion
}
