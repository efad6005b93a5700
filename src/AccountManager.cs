using System;
using System.Collections;
using System.Collections.Generic;
using Funplus;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// The player's account: the device's guest account id (AccountId), the platform SDK session
/// (IxnelixID and SessionKey, through FunplusAccountAgent), the social accounts bound to the game
/// account as the server lists them ("account_name_N"/"account_type_N"), the kingdom to log into,
/// and the account prompts (bind, review, help desk). Bind, unbind and switch go through the SDK;
/// a switch to another game account restarts the game.
/// </summary>
public class AccountManager
{
    private const string GUEST_ID_KEY = "guest_account_id";
    private const string REVIEW_SHOWN_KEY = "recommend_review_level_";
    private const string TYPE_PREFIX = "FPAccountType";

    private class BoundAccount
    {
        public string name;
        public string type;
        public int mtime;
    }

    private static AccountManager _instance;

    private readonly FunplusAccountAgent _agent = new FunplusAccountAgent();
    private readonly List<BoundAccount> _accounts = new List<BoundAccount>();
    private readonly Hashtable _gifts = new Hashtable();
    private bool _replaceLock;
    private bool _certifyingRequired;
    private string _gmContact = string.Empty;

    /// <summary>
    /// Stronghold levels at which the game asks for a store review.
    /// </summary>
    public int[] recommendLevels = new int[] { 5, 10, 15 };

    public event Action OnBindAccountSuccess;
    public event Action OnUnBindAccountSuccess;
    public event Action OnGetFacebookDataSuccess;

    public static AccountManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new AccountManager();
            }
            return _instance;
        }
    }

    private AccountManager()
    {
        _agent.OnSwitchAccountSuccess += OnSdkAccountSwitched;
        _agent.OnBindAccountCallBack += OnSdkBindResult;
        _agent.OnUnbindAccountSuccessDelegate += OnSdkUnbound;
        _agent.OnBindAccountFail += OnSdkFailure;
        _agent.OnUnbindAccountFail += OnSdkFailure;
        _agent.OnLoginAccountFail += OnSdkFailure;
        FunplusAccount.Instance.SetDelegate(_agent);
    }

    /// <summary>
    /// The device's guest account id, made once from the device id and kept.
    /// </summary>
    public string AccountId
    {
        get
        {
            string id = PlayerPrefsEx.GetString(GUEST_ID_KEY);
            if (string.IsNullOrEmpty(id))
            {
                id = SystemInfo.deviceUniqueIdentifier;
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString("N");
                }
                PlayerPrefsEx.SetString(GUEST_ID_KEY, id);
                PlayerPrefsEx.Save();
            }
            return id;
        }
    }

    /// <summary>
    /// The platform account id of the signed-in SDK session; null before sign-in.
    /// </summary>
    public string IxnelixID
    {
        get { return _agent.FunplusID; }
    }

    public string FunplusID
    {
        get { return _agent.FunplusID; }
    }

    public string SessionKey
    {
        get { return _agent.SessionKey; }
    }

    /// <summary>
    /// The kingdom the player logs into; the server's world id once logged in.
    /// </summary>
    public long KingdomID { get; set; }

    /// <summary>
    /// Set when the help desk has an answer waiting for the player.
    /// </summary>
    public bool HelpShift { get; set; }

    /// <summary>
    /// While set, ShowBindPop waits (store screens are open); the screen calls it again on close.
    /// </summary>
    public bool DelayShowBind { get; set; }

    public bool NeedPathCheck { get; set; }

    public bool IsNotBindAccount
    {
        get { return _accounts.Count == 0; }
    }

    #region bound accounts

    public void ClearAccounts()
    {
        _accounts.Clear();
    }

    /// <summary>
    /// Records a bound account as the server lists it; one per type, the later one wins.
    /// </summary>
    public void AddAccount(string name, string type, int mtime)
    {
        string key = NormalizeType(type);
        _accounts.RemoveAll(a => a.type == key);
        _accounts.Add(new BoundAccount { name = name, type = key, mtime = mtime });
    }

    public bool HadBindInfo()
    {
        return _accounts.Count > 0;
    }

    public bool IsBind(FunplusAccountType type)
    {
        return Find(type) != null;
    }

    /// <summary>
    /// Whether type is the only account bound, which may not be unbound.
    /// </summary>
    public bool IsLastBind(FunplusAccountType type)
    {
        return _accounts.Count == 1 && IsBind(type);
    }

    public string GetAccountName(FunplusAccountType type)
    {
        BoundAccount account = Find(type);
        return account != null ? account.name : string.Empty;
    }

    public string GetIcon(FunplusAccountType type)
    {
        return "icon_account_" + TypeKey(type);
    }

    /// <summary>
    /// Asks the server for the bound accounts, replaces the local list with them and answers.
    /// </summary>
    public void SyncAccountBindData(Action<bool, object> callback)
    {
        Hashtable para = new Hashtable();
        para["fpid"] = string.IsNullOrEmpty(IxnelixID) ? AccountId : IxnelixID;
        MessageHub.inst.GetPortByAction("call:account").SendLoader(para, (bool ret, object data) =>
        {
            Hashtable result = data as Hashtable;
            if (ret && result != null)
            {
                ClearAccounts();
                for (int i = 1; i <= 5; i++)
                {
                    object name = result["account_name_" + i];
                    object type = result["account_type_" + i];
                    if (name == null || type == null)
                    {
                        continue;
                    }
                    int mtime = 0;
                    if (result["account_mtime_" + i] != null)
                    {
                        int.TryParse(result["account_mtime_" + i].ToString(), out mtime);
                    }
                    AddAccount(name.ToString(), type.ToString(), mtime);
                }
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        });
    }

    /// <summary>
    /// Brings the list in line with the SDK session after login: a social account the player
    /// signed in with counts as bound.
    /// </summary>
    public void CheckAccountType()
    {
        FunplusAccountType type = _agent.AccountType;
        if (type == FunplusAccountType.FPAccountTypeUnknown || type == FunplusAccountType.FPAccountTypeExpress)
        {
            return;
        }
        if (!IsBind(type))
        {
            string name = string.IsNullOrEmpty(_agent.SNSName) ? _agent.Email : _agent.SNSName;
            AddAccount(name, TypeKey(type), NetServerTime.inst.ServerTimestamp);
        }
    }

    #endregion

    #region platform login types

    public bool CanShowFacebook()
    {
        return !NetApi.inst.MatchCN();
    }

    public bool CanShowGoolgePlay()
    {
        return Application.platform == RuntimePlatform.Android;
    }

    public bool CanShowVK()
    {
        return NetApi.inst.MatchRU();
    }

    public bool CanShowWechat()
    {
        return NetApi.inst.MatchCN();
    }

    public bool CanShowHelpShift()
    {
        return !CustomDefine.IsTorlaZoPackage();
    }

    #endregion

    #region bind, unbind, switch

    public void BindAccount(FunplusAccountType type)
    {
        FunplusAccount.Instance.BindAccount(type);
    }

    public void UnBindAccount(FunplusAccountType type)
    {
        FunplusAccount.Instance.UnbindAccount(type);
    }

    /// <summary>
    /// Signs in with another account; a different game account restarts the game.
    /// </summary>
    public void SwitchAccount(FunplusAccountType type)
    {
        FunplusAccount.Instance.SwitchAccount(type);
    }

    /// <summary>
    /// Starts a new game: a fresh guest account with the SDK signed out, then a full restart.
    /// </summary>
    public void Signup()
    {
        FunplusAccount.Instance.Logout();
        PlayerPrefsEx.SetString(GUEST_ID_KEY, Guid.NewGuid().ToString("N"));
        PlayerPrefsEx.Save();
        ClearAccounts();
        if (GameEngine.Instance != null)
        {
            GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
        }
    }

    /// <summary>
    /// Set when the server does not allow replacing a bound account ("is_open_account_unbind").
    /// </summary>
    public bool ReplaceLock()
    {
        return _replaceLock;
    }

    public void LockReplaceAccount()
    {
        _replaceLock = true;
    }

    private void OnSdkBindResult(bool success)
    {
        if (!success)
        {
            return;
        }
        SyncAccountBindData((bool ret, object data) =>
        {
            if (OnBindAccountSuccess != null)
            {
                OnBindAccountSuccess();
            }
        });
    }

    private void OnSdkUnbound()
    {
        SyncAccountBindData((bool ret, object data) =>
        {
            if (OnUnBindAccountSuccess != null)
            {
                OnUnBindAccountSuccess();
            }
        });
    }

    private void OnSdkAccountSwitched()
    {
        if (GameEngine.Instance != null)
        {
            GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
        }
    }

    private void OnSdkFailure(string error)
    {
        if (!GameEngine.IsReady() || UIManager.inst == null)
        {
            D.error("[AccountManager] {0}", error);
            return;
        }
        UIManager.inst.toast.Show(error, null, 3f, true);
    }

    #endregion

    #region prompts

    /// <summary>
    /// Asks a player without a bound account to bind one, unless a store screen holds it back.
    /// </summary>
    public void ShowBindPop()
    {
        if (DelayShowBind || !IsNotBindAccount || !GameEngine.IsReady())
        {
            return;
        }
        string title = ScriptLocalization.Get("account_warning_title", true);
        string content = ScriptLocalization.Get("account_bind_tip_description", true);
        string later = ScriptLocalization.Get("id_uppercase_cancel", true);
        string bind = ScriptLocalization.Get("account_bind_button", true);
        UIManager.inst.ShowConfirmationBox(title, content, later, bind, ChooseConfirmationBox.ButtonState.CNACEL_AND_OK, null, () =>
        {
            UIManager.inst.OpenPopup("Account/AccountManagementPopup", null);
        }, null);
    }

    /// <summary>
    /// Asks for a store review once per review level, when the stronghold is at that level.
    /// </summary>
    public void ShowRecommendReview()
    {
        if (!GameEngine.IsReady() || !SwitchManager.Instance.GetSwitch("show_review_game"))
        {
            return;
        }
        int level = (int)PlayerData.inst.CityData.mStronghold.mLevel;
        if (Array.IndexOf(recommendLevels, level) < 0 || PlayerPrefsEx.GetIntByUid(REVIEW_SHOWN_KEY + level) != 0)
        {
            return;
        }
        PlayerPrefsEx.SetIntByUid(REVIEW_SHOWN_KEY + level, 1);
        RecommendV2PopUp.Parameter param = new RecommendV2PopUp.Parameter();
        param.level = level;
        param.auto = true;
        UIManager.inst.OpenPopup("PlatformRateEntarncePopup", param);
    }

    public void ShowFASQs()
    {
        Ixnelix.IxnelixHelpshift.Instance.ShowFAQs(true);
    }

    #endregion

    #region server flags

    public void SetGMContact(string contact)
    {
        _gmContact = contact ?? string.Empty;
    }

    public void SetCertifyingRequired(string value)
    {
        _certifyingRequired = value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whether the player has no identity verification left to do.
    /// </summary>
    public bool IsVerification()
    {
        return !_certifyingRequired;
    }

    /// <summary>
    /// A gift from an install campaign (key and value of its label), kept for the session.
    /// </summary>
    public void AddGift(string key, string value)
    {
        _gifts[key] = value;
    }

    /// <summary>
    /// Tells the platform SDK who the player is now: kingdom, uid, name, stronghold level, VIP
    /// level and whether the player has paid.
    /// </summary>
    public void LogUserInfo()
    {
        PlayerData player = PlayerData.inst;
        if (player == null || player.userData == null)
        {
            return;
        }
        Ixnelix.IxnelixSdk.Instance.LogUserInfoUpdate(
            player.userData.world_id.ToString(),
            player.uid.ToString(),
            player.userData.userName,
            player.CityData.mStronghold.mLevel.ToString(),
            player.hostPlayer.VIPLevel.ToString(),
            PaymentManager.Instance.IsPaidUser,
            string.Empty);
    }

    #endregion

    /// <summary>
    /// Ends the session's account data; the SDK session and the guest id stay.
    /// </summary>
    public void Dispose()
    {
        _accounts.Clear();
        _gifts.Clear();
        _replaceLock = false;
        _certifyingRequired = false;
        _gmContact = string.Empty;
        NeedPathCheck = false;
        DelayShowBind = false;
    }

    private BoundAccount Find(FunplusAccountType type)
    {
        string key = TypeKey(type);
        for (int i = 0; i < _accounts.Count; i++)
        {
            if (_accounts[i].type == key)
            {
                return _accounts[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The server's name of an account type: the enum name without its prefix, lower case
    /// ("facebook", "vk", ...).
    /// </summary>
    private static string TypeKey(FunplusAccountType type)
    {
        string name = type.ToString();
        if (name.StartsWith(TYPE_PREFIX))
        {
            name = name.Substring(TYPE_PREFIX.Length);
        }
        return name.ToLowerInvariant();
    }

    private static string NormalizeType(string type)
    {
        if (string.IsNullOrEmpty(type))
        {
            return string.Empty;
        }
        string key = type.Trim();
        if (key.StartsWith(TYPE_PREFIX))
        {
            key = key.Substring(TYPE_PREFIX.Length);
        }
        return key.ToLowerInvariant();
    }
}
