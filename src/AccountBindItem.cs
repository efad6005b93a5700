/*
 * Drives one row of the account binding list for a single account type, reading all binding state
 * from the AccountManager singleton. SetData stores the type, lays out the buttons, refreshes
 * labels and colors, and subscribes to the manager's bind and unbind success events, which refresh
 * the row again. The unbind path shows a notice when this is the last bound account, and otherwise
 * asks for confirmation before unbinding. The bind path asks for confirmation only when the type
 * is already bound. Clear must be called when the row is dropped so the singleton stops calling
 * into it.
 */
using UnityEngine;

public class AccountBindItem : UnityEngine.MonoBehaviour
{
	public UISprite icon;
    public UILabel typeName;

    public UIButton unbind;
    public UIButton bind;
    public UILabel bindOrSwitch;

    /// <summary>
    /// Set only by SetData, and every manager call here uses it, so SetData must run before
    /// OnUnBind or OnBindOrReplace.
    /// </summary>
    private Ixnelix.IxnelixAccountType _currentType;


    public void SetData(Ixnelix.IxnelixAccountType type)
    {
        _currentType = type;
        icon.spriteName = AccountManager.Instance.GetIcon(type);

        // With ReplaceLock on, RefreshButton never shows the bind button for a bound account, so
        // unbind is moved into the bind button's slot instead of leaving a gap.
        if (AccountManager.Instance.ReplaceLock())
        {
            Vector3 position = bind.gameObject.transform.localPosition;
            unbind.gameObject.transform.localPosition = position;
        }

        RefreshButton();
        // Removing before adding keeps exactly one subscription per event even when SetData is
        // called again on a reused row, since removing a handler that is not subscribed does
        // nothing.
        RemoveEventHandler();
        AddEventHandler();
    }

    private void RefreshButton()
    {
        // Three layouts follow: unbound shows bind only with this label; bound and unlocked shows
        // both buttons with the switch label; bound and locked shows unbind only.
        string key = "account_bind_button";
        NGUITools.SetActive(unbind.gameObject, false);
        NGUITools.SetActive(bind.gameObject, false);

        if(AccountManager.Instance.IsBind(_currentType))
        {
            if (!AccountManager.Instance.ReplaceLock())
            {
                key = "account_switch_binding_button";
                NGUITools.SetActive(bind.gameObject, true);
            }
            NGUITools.SetActive(unbind.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(bind.gameObject, true);
        }

        bindOrSwitch.text = I2.Loc.ScriptLocalization.Get(key);

        // Status text and color are chosen by bound state alone and ignore ReplaceLock.
        if (!AccountManager.Instance.IsBind(_currentType))
        {
            typeName.text = I2.Loc.ScriptLocalization.Get("account_not_bound_status");
            typeName.color = Color.red;
        }
        else
        {
            typeName.text = I2.Loc.ScriptLocalization.Get("account_bound_status");
            typeName.color = Color.green;
        }
    }

    // unbind with confirm
    public void OnUnBind()   
    {
        // The last bound account cannot be unbound, so only an OK box with no callback is shown
        // and nothing changes.
        if(AccountManager.Instance.IsLastBind(_currentType))
        {
            string tilte = I2.Loc.ScriptLocalization.Get("account_warning_title");
            string info = I2.Loc.ScriptLocalization.Get("account_cannot_unbind_status");
            string btnok = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm");
            string btnno = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
            UI.UIManager.inst.ShowConfirmationBox(tilte, info, btnok, btnno, ChooseConfirmationBox.ButtonState.OK_CENTER);
        }
        else
        {
            ShowWarning();
        }
    }

    private void ShowWarning()
    {
        string tilte = I2.Loc.ScriptLocalization.Get("account_warning_title");
        string info = I2.Loc.ScriptLocalization.Get("account_warning_unbind_description");
        string btnok = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
        string btnno = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm");
        var buttonState = ChooseConfirmationBox.ButtonState.CNACEL_AND_OK;

        // UnBindAccount is handed to the box as a callback, so unbinding happens only through the
        // confirmation box, never directly here.
        UI.UIManager.inst.ShowConfirmationBox(tilte, info, btnok, btnno, buttonState,
            null, UnBindAccount, null);
    }

    // unbind current account
    private void UnBindAccount()
    {
        AccountManager.Instance.UnBindAccount(_currentType);
    }

    // bind or replace current account by another
    public void OnBindOrReplace()
    {
        if (AccountManager.Instance.IsBind(_currentType))
        {
            string tilte = I2.Loc.ScriptLocalization.Get("account_warning_title");
            string info = I2.Loc.ScriptLocalization.Get("account_switch_binding_notice");
            string btnok = I2.Loc.ScriptLocalization.Get("id_uppercase_confirm");
            string btnno = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
            var buttonState = ChooseConfirmationBox.ButtonState.CNACEL_AND_OK;
            // Replacing an existing binding goes through a confirmation box that receives Bind as
            // its callback.
            UI.UIManager.inst.ShowConfirmationBox(tilte, info, btnno, btnok, buttonState,
                null, Bind, null);
        }
        else
        {
            // An unbound type is bound at once without any prompt.
            Bind();
        }
    }

    private void Bind()
    {
        AccountManager.Instance.BindAccount(_currentType);
    }



    // Clear data and handler
    public void Clear()
    {
        // The singleton's events hold delegates to this row, so without this call they keep
        // invoking RefreshButton on it after it is discarded.
        RemoveEventHandler();
    }

    /// <summary>
    /// Serves both bind and unbind success, because RefreshButton rereads the current state from
    /// the manager instead of using event data.
    /// </summary>
    private void OnBindAccountSuccessHandler()
    {
        RefreshButton();
    }

    private void AddEventHandler()
    {
        AccountManager.Instance.OnBindAccountSuccess += OnBindAccountSuccessHandler;
        AccountManager.Instance.OnUnBindAccountSuccess += OnBindAccountSuccessHandler;
    }

    private void RemoveEventHandler()
    {
        AccountManager.Instance.OnBindAccountSuccess -= OnBindAccountSuccessHandler;
        AccountManager.Instance.OnUnBindAccountSuccess -= OnBindAccountSuccessHandler;
    }
}
