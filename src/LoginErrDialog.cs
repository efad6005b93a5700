/*
 * Explains why a login was refused. OnOpen stores the Parameter, and Init writes the text
 * GetDescription builds from it. The text is picked by ban reason and by the sign of the
 * timestamp, and filled with the username and the ban end date and time. The buttons log out of
 * the SDK or open the FAQ pages.
 */
using System;
using System.Collections;
using UI;
using UnityEngine;

public class LoginErrDialog : Popup {
    public const int BAN_REASON_NORMAL = 1;        // 永久封禁 一般类封禁
    public const int BAN_REASON_ROBOT = 2;         // 永久封禁 软件类封禁
    public const int BAN_REASON_REFUNDS = 3;       // 永久封禁 获利类封禁
    public const int BAN_REASON_BUY_RESOURCES = 4; // 永久封禁 购买资源
    public const int BAN_REASON_OTHER_PAY = 5;     // 永久封禁 非法交易
    public const int BAN_REASON_IVALID_WORDS = 6;  // 非法文字
    public const int BAN_REASON_OFFLINE_SUSPECT = 7;//离线挂机可疑
    public const int BAN_REASON_OFFLINE_CHEAT = 8;  //离线挂机作弊
    public const int BAN_REASON_SELL_RESOURCES = 98;// 永久封禁 售卖资源
    public const int BAN_REASON_AUTO_BAN = 99;     // 离线后登陆游戏

    /// <summary>
    /// Declared new, so this type hides the base popup's Parameter; OnOpen expects this one.
    /// </summary>
    public new class Parameter : PopupParameter {
        public string username = null;  // username
        public long reason;             // Reason type
        public long timestamp;          // >=0 temporary ; <0 permanent
    }

    public UILabel _description;

    private Parameter param;

    // call binding info request
    private bool isCalledBindingInfo = false;

    private void RequestUserBindingInfo(Action action)
    {
        if (isCalledBindingInfo)
        {
            action();
        }
        else
        {
            isCalledBindingInfo = true;
            // Build the request data
            Hashtable para = new Hashtable();
            // The account id is the default, and a non-empty IxnelixID replaces it under the same
            // key.
            para.Add("fpid", AccountManager.Instance.AccountId);
            if (!string.IsNullOrEmpty(AccountManager.Instance.IxnelixID))
            {
                para["fpid"] = AccountManager.Instance.IxnelixID;
            }

            MessageHub.inst.GetPortByAction("call:account").SendLoader(para, (bool ret, object orgData) =>
            {
                if (ret)
                {
                    AccountManager.Instance.ClearAccounts();
                    Hashtable result = orgData as Hashtable;
                    for (int i = 0; i < 5; ++i)
                    {
                        string nameKey = "account_name_" + (i + 1).ToString();
                        string typeKey = "account_type_" + (i + 1).ToString();
                        string mtimeKey = "account_mtime_" + (i + 1).ToString();
                        if (result.ContainsKey(nameKey) && result[nameKey] != null &&
                            result.ContainsKey(typeKey) && result[typeKey] != null)
                        {
                            var name = result[nameKey].ToString();
                            var type = result[typeKey].ToString();
                            var mtime = 0;
                            if (result[mtimeKey] != null)
                            {
                                var time_string = result[mtimeKey].ToString();
                                int.TryParse(time_string, out mtime);
                            }
                            AccountManager.Instance.AddAccount(name, type, mtime);
                        }
                    }
                    action();
                }
            });
        }
    }

    /// <summary>
    /// Starting a new game and switching account both only log out of the SDK.
    /// </summary>
    public void OnStartNewGamePressed()
    {
        TorlaZoSdkManager.Instance.Logout();
    }
    private void AgainConfirm()
    {
        String reset_desc = I2.Loc.ScriptLocalization.Get("account_warning_not_bound_reset_description", true);

        Utils.ShowWarning(reset_desc, ChooseConfirmationBox.ButtonState.OKCANCEL_BUTTON, ConfirmSignupGame);
    }

    private void ConfirmSignupGame()
    {
        AccountManager.Instance.Signup();
        CloseSelf();
    }

    public void OnSwitchAccountPressed()
    {
        TorlaZoSdkManager.Instance.Logout();
    }

    public void OnContactServiePressed()
    {
        TorlaZoSdkManager.Instance.ShowFAQs();
    }

    private void CloseSelf()
    {
        UIManager.inst.ClosePopup(ID, null);
    } 

    public void Init()
    {
        LoginErrLog("Init");
        _description.text = GetDescription(param);
    }

    private string GetDescription(Parameter p)
    {
        // Checks the field, not p; Init passes the field itself, so both are the same object. A
        // missing parameter gives an empty description.
        if (param == null)
        {
            return string.Empty;
        }

        string key;
        // Converted before the switch, so the date is computed even for permanent bans and for
        // reasons 7 and 8, which do not use it.
        DateTime temp = Utils.ServerTime2DateTime(p.timestamp);
        switch (p.reason)
        {
            // Each ban text gets parameter "0" for the username, "1" for the year, "2" for the
            // month, "3" for the day and "4" for hour and minute padded to two digits, so 9:05
            // becomes "09:05". A negative timestamp picks the permanent key, any other the
            // temporary one.
            case BAN_REASON_NORMAL:
                key = p.timestamp < 0 ? "account_banned_permanent_abnormal_description" : "account_banned_temporary_activity_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
                
            case BAN_REASON_ROBOT:
                key = p.timestamp < 0 ? "account_banned_permanent_software_description" : "account_banned_temporary_software_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
                
            case BAN_REASON_REFUNDS:
                key = p.timestamp < 0 ? "account_banned_permanent_gains_description" : "account_banned_temporary_gains_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
                
            case BAN_REASON_BUY_RESOURCES:
                key = p.timestamp < 0 ? "account_banned_permanent_resource_buying_description" : "account_banned_temporary_resource_buying_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
                
            case BAN_REASON_OTHER_PAY:
                key = p.timestamp < 0 ? "account_banned_permanent_puppet_description" : "account_banned_temporary_puppet_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
                
            case BAN_REASON_IVALID_WORDS:
                key = p.timestamp < 0 ? "account_banned_permanent_speech_description" : "account_banned_permanent_speech_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
                
            case BAN_REASON_SELL_RESOURCES:// 永久封禁 售卖资源
                key = p.timestamp < 0 ? "account_banned_permanent_resource_selling_description" : "account_banned_temporary_resource_selling_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
                
            // Reason 99 reuses the keys of reason 1.
            case BAN_REASON_AUTO_BAN:
                key = p.timestamp < 0 ? "account_banned_permanent_abnormal_description" : "account_banned_temporary_activity_description";
                return Utils.XLAT(key, "0", p.username, "1", temp.Year.ToString(), "2", temp.Month.ToString(), "3", temp.Day.ToString(), "4", string.Format("{0:00}:{1:00}", temp.Hour, temp.Minute));
            // Reasons 7 and 8 share one text with no parameters; any reason not listed, such as
            // 42, falls through to an empty string.
            case BAN_REASON_OFFLINE_SUSPECT:
                 return Utils.XLAT("account_verification_failed_ban_description");

            case BAN_REASON_OFFLINE_CHEAT:
                return Utils.XLAT("account_verification_failed_ban_description");
        }
        return string.Empty;
    }

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        // A parameter of another type becomes null here, and Init then shows an empty description.
        param = orgParam as Parameter;
        Init();
    }

    public static void LoginErrLog(string msg)
    {
    }
}
