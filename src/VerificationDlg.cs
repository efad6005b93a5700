/*
 * Runs the verification form, sending the trimmed inputs through MessageHub. While the dialog is
 * shown, a countdown driven by Oscillator's per-second event keeps the get-code button disabled
 * after each code request. The verify button stays disabled while its request is pending, and only
 * the verify answer is handled. OnShow and OnHide must come in pairs, because each show attaches
 * OnSecond to the shared secondEvent once.
 */
using System.Collections;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// Identity verification asked of the player (settings, while AccountManager says it is still
/// required): real name, identity number and phone number, with a code texted to that phone
/// (UserIdentity:sentCertCode, resend after a cooldown). Verifying sends UserIdentity:identify;
/// on success the requirement is lifted and the dialog closes.
/// </summary>
public class VerificationDlg : Dialog
{
    public UIInput nameInput;
    public UIInput idNumberInput;
    public UIInput phoneInput;
    public UIInput codeInput;
    public UIButton getCodeBtn;
    public UILabel getCodeLabel;
    public UIButton verifyBtn;

    /// <summary>Seconds the get-code button stays disabled after a code was sent.</summary>
    public int codeCdTime = 60;

    /// <summary>
    /// Seconds left before another code may be requested; at 0 or below the get-code button is
    /// enabled.
    /// </summary>
    private int _leftCdTime;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Drops any countdown left from an earlier showing, so the button starts enabled with its
        // normal label.
        _leftCdTime = 0;
        UpdateCodeButton();
        verifyBtn.isEnabled = true;
        Oscillator.Instance.secondEvent += OnSecond;
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // OnSecond is detached only when Oscillator reports itself available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
    }

    /// <summary>
    /// Counts down by one per tick and stops at 0. With codeCdTime 60 the label reads 60, 59 and so
    /// on down to 1, and the 60th tick enables the button again.
    /// </summary>
    void OnSecond(int serverTime)
    {
        if (_leftCdTime > 0)
        {
            _leftCdTime--;
            UpdateCodeButton();
        }
    }

    void UpdateCodeButton()
    {
        getCodeBtn.isEnabled = _leftCdTime <= 0;
        getCodeLabel.text = _leftCdTime > 0 ? _leftCdTime.ToString() : Utils.XLAT("account_verification_get_code_name");
    }

    public void OnGetCodeBtnClicked()
    {
        string phone = phoneInput.value.Trim();
        if (phone.Length == 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_verification_phone_empty"));
            return;
        }
        // The cooldown starts before the request goes out, and no callback is passed, so it runs
        // its full length whatever the answer. An empty phone only shows a toast.
        _leftCdTime = codeCdTime;
        UpdateCodeButton();
        Hashtable postData = new Hashtable();
        postData["tel"] = phone;
        MessageHub.inst.GetPortByAction("UserIdentity:sentCertCode").SendRequest(postData, null, true);
    }

    public void OnVerifyBtnClicked()
    {
        string name = nameInput.value.Trim();
        string idNumber = idNumberInput.value.Trim();
        string phone = phoneInput.value.Trim();
        string code = codeInput.value.Trim();
        if (name.Length == 0 || idNumber.Length == 0 || phone.Length == 0 || code.Length == 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_verification_info_incomplete"));
            return;
        }
        // Stays disabled until the answer arrives, so the same data cannot be sent twice
        // meanwhile.
        verifyBtn.isEnabled = false;
        Hashtable postData = new Hashtable();
        postData["name"] = name;
        postData["id_number"] = idNumber;
        postData["tel"] = phone;
        postData["code"] = code;
        MessageHub.inst.GetPortByAction("UserIdentity:identify").SendRequest(postData, (bool ret, object data) =>
        {
            if (!ret)
            {
                // A failed answer only re-enables the button, and only while
                // _state.isStatesInvalid is false.
                if (!_state.isStatesInvalid)
                {
                    verifyBtn.isEnabled = true;
                }
                return;
            }
            // The requirement is lifted and the toast shown even if the dialog's state is no
            // longer valid; only going back depends on it.
            AccountManager.Instance.SetCertifyingRequired("0");
            UIManager.inst.toast.Show(Utils.XLAT("toast_verification_success"));
            if (!_state.isStatesInvalid)
            {
                UIManager.inst.BackToPreDlg();
            }
        }, true);
    }

    public void OnBackBtnClicked()
    {
        UIManager.inst.BackToPreDlg();
    }
}
