/*
 * Popup that sends a typed gift code to the server and limits failed attempts using counters
 * stored through PlayerPrefsEx. Before posting, CanCodeExchange enforces the cooldown and requires
 * the code to be letters and digits. On success the stored failure state is cleared and the popup
 * closes. The listed error numbers increase the failure count, and at the limit the current server
 * time is stored as the start of the cooldown.
 */
using UnityEngine;
using System.Collections;
using UI;
using System.Text.RegularExpressions;

public class GiftExchangePopup : Popup
{
    const string CODE_EXCHANGE_COOLDOWN_TIME = "code_exchange_cooldown_time";
    const string CODE_EXCHANGE_ERROR_TIMES = "code_exchange_error_times";
    const int CODE_EXCHANGE_ERROR_LIMIT_TIMES = 5;
    /// <summary>
    /// 60 * 120 = 7200, compared against differences between ServerTimestamp values.
    /// </summary>
    const int CODE_EXCHANGE_LIMIT_TIME = 60 * 120;

    public UIInput inputExchangeCode;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
    }
    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnExchangeBtnPressed()
    {
        var code = inputExchangeCode.value;
        // A code with characters other than ASCII letters and digits also fails here, and shows
        // the same too-many-attempts toast.
        if (!CanCodeExchange())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_gift_codes_too_many_attempts"), null, 3, true);
            return;
        }
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("code", code);
        postData.Add("package_type", GetPackageType());
        MessageHub.inst.GetPortByAction("player:exchangeCode").SendRequest(postData, (ret, result) =>
        {
            string errno = string.Empty;
            var hashtable = result as Hashtable;
            // Success needs a true result and an absent or empty errno; a result that is not a
            // Hashtable counts as having no errno.
            if (hashtable != null)
                errno = hashtable["errno"] as string;
            if (ret && string.IsNullOrEmpty(errno))
            {                                                   
                UIManager.inst.toast.Show(Utils.XLAT("toast_gift_codes_success"), null, 3, false);
                ResetErrorStatus();
                OnCloseBtnPressed();
            }
            else
                HandleExchangeError(errno);
        }, true);
    }

    string GetPackageType()
    {
        return PaymentManager.Instance.GetPackageType();
    }

    /// <summary>
    /// Only the four listed error numbers count as failed attempts. Any other errno is ignored,
    /// including one that does not parse, which TryParse leaves as 0.
    /// </summary>
    void HandleExchangeError(string errno)
    {
        int errorTimes = PlayerPrefsEx.GetInt(CODE_EXCHANGE_ERROR_TIMES, 0);
        if (!string.IsNullOrEmpty(errno))
        {
            int errnoInt = 0;
            int.TryParse(errno, out errnoInt);
            switch (errnoInt)
            {
                case 1100030:
                case 1100040:
                case 1100050:
                case 1100060:
                    PlayerPrefsEx.SetInt(CODE_EXCHANGE_ERROR_TIMES, ++errorTimes);
                    if (errorTimes >= CODE_EXCHANGE_ERROR_LIMIT_TIMES)
                        PlayerPrefsEx.SetInt(CODE_EXCHANGE_COOLDOWN_TIME, NetServerTime.inst.ServerTimestamp);
                    break;
            }
        }
    }

    bool CanCodeExchange()
    {
        // With no stored start, the default is the current time, so passTime is 0. With 5 failures
        // and a start 7000 earlier, 7000 <= 7200 blocks the exchange; past 7200 the counter is
        // reset.
        int passTime = NetServerTime.inst.ServerTimestamp - PlayerPrefsEx.GetInt(CODE_EXCHANGE_COOLDOWN_TIME, NetServerTime.inst.ServerTimestamp);
        if (PlayerPrefsEx.GetInt(CODE_EXCHANGE_ERROR_TIMES, 0) >= CODE_EXCHANGE_ERROR_LIMIT_TIMES && passTime <= CODE_EXCHANGE_LIMIT_TIME)
            return false;
        else if (passTime >= CODE_EXCHANGE_LIMIT_TIME)
            ResetErrorStatus();
        // The pattern also matches an empty string, so an empty code passes this check.
        Regex r = new Regex(@"^[A-Za-z0-9]*$");
        var exchangeCode = inputExchangeCode.value;
        Match mc = r.Match(exchangeCode);
        if (!mc.Success)
            return false;
        return true;
    }

    void ResetErrorStatus()
    {
        PlayerPrefsEx.SetInt(CODE_EXCHANGE_ERROR_TIMES, 0);
        PlayerPrefsEx.DeleteKey(CODE_EXCHANGE_COOLDOWN_TIME);
    }
}
