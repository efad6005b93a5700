/*
 * Receives Funplus account SDK callbacks, keeps the signed-in user's state and passes results on
 * through its events. The state covers the login flag, session key, Funplus id, account type,
 * email and SNS details. Login success fills every field and fires OnInitCompleteCallBack once
 * with true, then clears it; a session that opens without a login fires it with false but leaves
 * it assigned. Changing a non-empty FunplusID to a different value raises OnSwitchAccountSuccess.
 * Bind and unbind successes refresh only the type and profile fields, and logout clears the id and
 * session key.
 */
using System;
using Funplus;
using I2.Loc;
using UI;

public class FunplusAccountAgent : Funplus.FunplusAccount.IDelegate
{
    public event Action OnSwitchAccountSuccess;
	/// <summary>
	/// This is a plain delegate rather than an event, so callers assign it directly and
	/// OnLoginSuccess can null it after one use.
	/// </summary>
	public Action<bool> OnInitCompleteCallBack;
	public event Action<bool> OnBindAccountCallBack;

	public event Action<string> OnLoginAccountFail;
	public event Action<string> OnBindAccountFail;
	public event Action<string> OnUnbindAccountFail;
	public event Action OnUnbindAccountSuccessDelegate, OnLogoutDelegate;
	/// <summary>
	/// This is the backing field for FunplusID; OnLogout writes it directly so that no switch check
	/// runs.
	/// </summary>
	private string fpid = null;
	private bool isSwitchAccount = false;

    public void OnOpenSession(bool isLoggedIn)
    {
        IsLoggedIn = isLoggedIn;
        if (!IsLoggedIn && OnInitCompleteCallBack != null)
        {
            OnInitCompleteCallBack(false);
        }
    }

    public bool IsLoggedIn
    {
        get; private set;
    }

    //session
    public string SessionKey
    {
        get; private set;
    }

    private Funplus.FunplusAccountType type = Funplus.FunplusAccountType.FPAccountTypeUnknown;

    //email
    public string Email
    {
        get; private set;
    }

    //sns id
    public string SNS
    {
        get; private set;
    }

    //sns name
    public string SNSName
    {
        get; private set;
    }

    //funplusId
    public string FunplusID
    {
		get{
			return fpid;
		}

        private set
        {
			// Example: stored "a" followed by value "b" counts as a switch; a first id after null
			// or empty, or the same id again, does not.
			if (!string.IsNullOrEmpty(fpid) && fpid != value) {
				isSwitchAccount = true;
			}
			fpid = value;
			// The flag is reset before the event fires, and handlers already see the new id.
			if (isSwitchAccount) {
				isSwitchAccount = false;
				if (OnSwitchAccountSuccess != null)
				{
					OnSwitchAccountSuccess();
				}
			}
        }
    }

    /// <summary>
    /// login success 	
    /// </summary>
    /// <param name="session">Session.</param>
    public void OnLoginSuccess(FunplusSession session)
    {
        if (session != null)
        {
            IsLoggedIn = true;
            SessionKey = session.GetSessionKey();
            // The id is set before the callback below, so a switch event raised here fires before
            // OnInitCompleteCallBack.
            FunplusID = session.GetFpid();
            AccountType = session.GetAccountType();
            Email = session.GetEmail ();
            SNS = session.GetSnsId ();
            SNSName = session.GetSnsName ();
			if (OnInitCompleteCallBack != null)
			{
				OnInitCompleteCallBack (true);
				OnInitCompleteCallBack = null;
			}
        }
    }
	
    public void OnLoginError(FunplusError error)
    {
        IsLoggedIn = false;
        // The raw error message is passed on here, while the bind and unbind failures pass the
        // localized one.
        if (OnLoginAccountFail != null)
            OnLoginAccountFail(error.GetErrorMsg());
    }

    public void OnLogout()
    {
        IsLoggedIn = false;
        // The session is over: its id and key go (without a switch event), so the next sign-in opens a new one.
        fpid = null;
        SessionKey = null;
        if (OnLogoutDelegate != null)
        {
            OnLogoutDelegate();
        }
    }

    //session
    public void OnBindAccountSuccess(FunplusSession session)
    {
        if (session != null)
        {
            // The session key and Funplus id are left as they were; only the account type and
            // profile fields change.
            AccountType = session.GetAccountType();
            Email = session.GetEmail();
            SNS = session.GetSnsId();
            SNSName = session.GetSnsName();
            if (OnBindAccountCallBack != null)
            {
                OnBindAccountCallBack(true);
            }
        }
    }
    public void OnBindAccountError(FunplusError error)
    {
        if (OnBindAccountFail != null)
            OnBindAccountFail(error.GetErrorLocalizedMsg());
    }

    //current login type
    public FunplusAccountType AccountType
    {
        get
        {
            return type;
        }
        set
        {
            if (type != value)
            {
                type = value;
            }
        }
    }

    public void OnCloseUserCenter()
    {
    }

    public void OnResetPasswordSuccess(string fpid)
    {
     
    }

    public void OnResetPasswordError(FunplusError error)
    {
       
    }

    public void OnSwitchAccountError(FunplusError error)
    {
        // The dialog is shown only once the engine is ready; otherwise the error is dropped
        // without notice.
        if (GameEngine.IsReady())
        {
            string notice = ScriptLocalization.Get("id_uppercase_notice");
            string info = error.ErrorLocalizedMsg;
            string confirm = ScriptLocalization.Get("id_uppercase_confirm");
            string cancel = ScriptLocalization.Get("id_uppercase_cancel");
            // Any exception thrown while opening the confirmation box is caught and ignored.
            try
            {
                UIManager.inst.ShowConfirmationBox(notice, info, confirm, cancel, ChooseConfirmationBox.ButtonState.OK_CENTER);
            }
            catch (Exception)
            {

            }
        }
    }


    //session
    public void OnUnbindAccountSuccess(FunplusSession session)
    {
        if (session != null)
        {
            // The session's AccountType property is read here, where the other handlers call
            // GetAccountType.
            AccountType = session.AccountType;
            Email = session.GetEmail();
            SNS = session.GetSnsId();
            SNSName = session.GetSnsName();
            if (OnUnbindAccountSuccessDelegate != null)
            {
                OnUnbindAccountSuccessDelegate();
            }
        }
    }

    public void OnUnbindAccountError(FunplusError error)
    {
        if (OnUnbindAccountFail != null)
            OnUnbindAccountFail(error.GetErrorLocalizedMsg());
    }
}
