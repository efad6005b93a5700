/*
 * Popup that verifies the player by phone. The get-code button validates the country code and
 * number, sends a code request and starts a cooldown. OnSecondTick counts that cooldown down once
 * a second and shows the seconds left on the button. The verify button validates the number and
 * code and sends them. The reply arrives through the "suspect:checkOfflineAnswer" port, subscribed
 * in OnShow and removed in OnHide, and either closes the popup with a toast or shows an error tip.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using I2.Loc;
using UI;
using DB;

public class PhoneVerificationPopup : Popup
{
    protected enum ErrorType
    {
        InvalidPhoneNumber,
        InvalidCode,
        CodeOutOfTime
    }
    
    [SerializeField]
    protected UIInput _inputCountryCode;
    [SerializeField]
    protected UIInput _inputPhoneNumber;
    [SerializeField]
    protected UIInput _inputVerificationCode;
    [SerializeField]
    private GameObject _tipInputPhoneNumber;
    [SerializeField]
    private GameObject _tipInputVerificationCode;
    
    [SerializeField]
    private Animation _errorTipAnimation;
    [SerializeField]
    private UILabel _labelGetCode;
    [SerializeField]
    private UIButton _buttonGetCode;
    [SerializeField]
    private UILabel _lablePhoneNumberError;
    [SerializeField]
    private UILabel _labelCodeError;
    [SerializeField]
    private UILabel _labelCodeOutOfTime;
    
    /// <summary>
    /// Cooldown length in seconds after a code is requested.
    /// </summary>
    [SerializeField]
    private int _cdTime = 60;
    /// <summary>
    /// Below 0 the countdown is idle; it starts at 0, so the first tick after showing moves it to
    /// -1 and enables the button.
    /// </summary>
    private int _leftCdTime = 0;
    
    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);
        _inputCountryCode.value = GetDefaultCoutryCode();
        _errorTipAnimation.gameObject.SetActive(false);
        
        MessageHub.inst.GetPortByAction("suspect:checkOfflineAnswer").AddEvent(OnVerificationResponse);
        
        _buttonGetCode.isEnabled = true;
        _labelGetCode.text = ScriptLocalization.Get("account_verification_get_code_name", true);
        
        Oscillator.Instance.secondEvent += OnSecondTick;
    }
    
    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        MessageHub.inst.GetPortByAction("suspect:checkOfflineAnswer").RemoveEvent(OnVerificationResponse);
        
        Oscillator.Instance.secondEvent -= OnSecondTick;
    }
    
    /// <summary>
    /// Trace with _cdTime 60: the click sets 60, and ticks show 59, 58 and so on with the button
    /// disabled. The tick that reaches 0 enables it and restores the label; the next tick goes to
    /// -1, and later ticks return early. The button stays enabled between the click and the first
    /// tick.
    /// </summary>
    protected void OnSecondTick(int delta)
    {
        if (_leftCdTime < 0)
        {
            return;
        }   
        _leftCdTime--;
        _buttonGetCode.isEnabled = _leftCdTime <= 0;
        if (_leftCdTime <= 0)
        {
            _labelGetCode.text = ScriptLocalization.Get("account_verification_get_code_name", true);
        }
        else
        {
            _labelGetCode.text = string.Format("{0}", _leftCdTime);
        }

    }
    
    /// <summary>
    /// "+" followed by the stored csc for this player, or "+86" when no record is stored.
    /// </summary>
    protected string GetDefaultCoutryCode()
    {
        DB.OfflineVerificationData verificationData = DBManager.inst.DB_OfflineVerification.Get(PlayerData.inst.uid);
        if (verificationData != null)
        {
            return string.Format("+{0}", verificationData.csc);
        }
        else
        {
            return "+86";
        }
    }
    
    /// <summary>
    /// Requires one leading '+', ',' or digit, then 1–5 digits, one whitespace and 1–14 digits.
    /// Callers join code and number with one space, so "+44 12345" passes. "+ 12345" fails because
    /// no digit follows the '+', and so does a number with inner spaces.
    /// </summary>
    protected bool IsValidPhoneNumber(string phoneNumber)
    {
        Regex phoneNumberRegex = new Regex(@"^[\+,0-9][\d]{1,5}\s[\d]{1,14}$");
        return phoneNumberRegex.IsMatch(phoneNumber);
    }
    
    /// <summary>
    /// Only checks that the code is not empty.
    /// </summary>
    protected bool IsValidVerificationCode(string coutryCode)
    {
        return !string.IsNullOrEmpty(coutryCode);
    }
    
    public void OnButtonGetVerificationCodeClicked()
    {
        string phoneNumber = string.Format("{0} {1}", _inputCountryCode.value, _inputPhoneNumber.value);
        if (false == IsValidPhoneNumber(phoneNumber))
        {
            PlayErrorTip(ErrorType.InvalidPhoneNumber);  
            return;
        }
        
        // The cooldown starts when the request is sent; csc drops every '+', so "+44" is sent as
        // "44".
        _leftCdTime = _cdTime;
        Hashtable postData = new Hashtable();
        postData["tel"] = _inputPhoneNumber.value;
        postData["csc"] = _inputCountryCode.value.Replace("+", string.Empty);
        postData["uid"] = PlayerData.inst.uid;
        
        RequestManager.inst.SendRequest("suspect:sentCertCode", postData, null);
    }
    
    public void OnButtonVerificationClicked(int index)
    {
        string phoneNumber = string.Format("{0} {1}", _inputCountryCode.value, _inputPhoneNumber.value);
        if (false == IsValidPhoneNumber(phoneNumber))
        {
            PlayErrorTip(ErrorType.InvalidPhoneNumber);  
            return;
        }
        
        if (false == IsValidVerificationCode(_inputVerificationCode.value))
        {
            PlayErrorTip(ErrorType.InvalidCode);
            return;
        }
        
        Hashtable postData = new Hashtable();
        postData["tel"] = _inputPhoneNumber.value;
        postData["code"] = _inputVerificationCode.value;
        // The reply is handled by OnVerificationResponse through the port subscribed in OnShow.
        RequestManager.inst.SendRequest("suspect:checkOfflineAnswer", postData, null);
    }
    
    public void OnInputChanged()
    {
        // Each placeholder tip is visible only while its field is empty.
        _tipInputPhoneNumber.SetActive(_inputPhoneNumber.value.Length <= 0);
        _tipInputVerificationCode.SetActive(_inputVerificationCode.value.Length <= 0);
    }
    protected void OnVerificationResponse(object data)
    {
        // Clears the entered code on every reply, before status is checked.
        _inputVerificationCode.value = string.Empty;
        
        Hashtable ht = data as Hashtable;
                    
        if (ht != null)
        {
            long status = 0;
            DatabaseTools.UpdateData(ht, "status", ref status);
            // Status 1 closes the popup with a success toast and -2 shows the expired-code tip.
            // Any other value, including the starting 0, shows the invalid-code tip.
            if (status == 1)
            {
                UIManager.inst.toast.Show(ScriptLocalization.Get("toast_verification_success", true), null, 3f, true);
                UIManager.inst.ClosePopup(ID);
            }
            else if (status == -2)
            {
                PlayErrorTip(ErrorType.CodeOutOfTime);
            }
            else
            {
                PlayErrorTip(ErrorType.InvalidCode);
            }
        }
    }
    
    /// <summary>
    /// Hides all three labels, then turns the tip object off and on and plays VerificationTip so
    /// the animation restarts. Only the label for this error is shown.
    /// </summary>
    protected void PlayErrorTip(ErrorType errorType)
    {
        _lablePhoneNumberError.gameObject.SetActive(false);
        _labelCodeError.gameObject.SetActive(false);
        _labelCodeOutOfTime.gameObject.SetActive(false);
        
        NGUITools.SetActive(_errorTipAnimation.gameObject, false);
        NGUITools.SetActive(_errorTipAnimation.gameObject, true);
        _errorTipAnimation.Play("VerificationTip");
        
        switch (errorType)
        {
            case ErrorType.InvalidPhoneNumber:
                _lablePhoneNumberError.gameObject.SetActive(true);
                break;
            case ErrorType.InvalidCode:
                _labelCodeError.gameObject.SetActive(true);
                break;
            case ErrorType.CodeOutOfTime:
                _labelCodeOutOfTime.gameObject.SetActive(true);
                break;
            default:
                _labelCodeError.gameObject.SetActive(true);
                break;
        }
    }
}
