/*
 * Bridges the game to a Java-side SDK facade through Unity's JNI wrappers and holds the account
 * and session state that other code reads and writes. One eager singleton is built when the type
 * is first used. Its constructor captures the current Android activity, loads the facade class and
 * creates the persistent callback object with its helper component. Most public methods log and
 * then forward one static call to the facade. The role-info methods first gather server, role,
 * currency, alliance and VIP data from game state.
 */
using UnityEngine;
using System;
using RubyDLL;

/// <summary>
/// Singleton bridge to the Java TorlaZoFacade. Every call is forwarded through static JNI methods,
/// with callbacks routed to the "TorlaZoHelper" object by name.
/// </summary>
public class TorlaZoSdkManager
{
    /// <summary>
    /// Reason labels only; CallLoginRetry includes the given one in its error report and does not
    /// otherwise branch on it.
    /// </summary>
    public enum LoginRetry
    {
        Unknow,
        EmptyToken,
        LoginFail,
    }

	/// <summary>
	/// The Java side sends its callbacks to this object name. TorlaZoIapAndroid also finds the helper
	/// by this name, so the two must match.
	/// </summary>
	private const string CallbackTargetGO = "TorlaZoHelper";
    AndroidJavaClass unityPlayerClass;
    /// <summary>
    /// Read once from UnityPlayer.currentActivity. It is passed to registerContext and init37sdk
    /// together with the callback object name.
    /// </summary>
    AndroidJavaObject unityActivity;

    AndroidJavaClass sqwFacade;

    /// <summary>
    /// Static initialization runs the constructor on first use of the type. That constructor makes
    /// JNI calls and creates a GameObject, so the first access must happen on an Android player.
    /// </summary>
    private static readonly TorlaZoSdkManager _instance = new TorlaZoSdkManager();
    TorlaZoHelper _monoHelper;
    /// <summary>
    /// CallLoginRetry compares the caller's count against this. A count of 4 still calls login,
    /// while 5 shows the restart-or-quit dialog instead.
    /// </summary>
    private const int MaxRetry = 5;

    private TorlaZoSdkManager()
    {
        unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        unityActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

        sqwFacade = new AndroidJavaClass("com.ixnelix.kingofavalon.TorlaZoFacade");

        // Creating the callback object here is what lets TorlaZoIapAndroid find it later.
        // DontDestroyOnLoad keeps callbacks working across scene loads.
        GameObject torlaZoHelperObj = new GameObject(CallbackTargetGO);
        UnityEngine.Object.DontDestroyOnLoad(torlaZoHelperObj);
        _monoHelper = torlaZoHelperObj.AddComponent<TorlaZoHelper>();
        // Session flags start false. Logout sets IsLogout; IsLoggedInGame is set by other code.
        IsLogout = false;
        IsLoggedInGame = false;
    }

    /// <summary>
    /// Account values are assigned from outside. Clear37AccountCache resets them, and
    /// Cn37AccountReady checks four of them.
    /// </summary>
    public string Token
    {
        set;
        get;
    }

    public string GID
    {
        set;
        get;
    }

    public string PID
    {
        set;
        get;
    }

    public string Refer
    {
        set;
        get;
    }

    public string Cn37Uid
    {
        set;
        get;
    }

    public bool IsLogout
    {
        set;
        get;
    }

    public bool IsLoggedInGame
    {
        set;
        get;
    }

    public int AdultStatus
    {
        set;
        get;
    }

    public bool Inited
    {
        set;
        get;
    }

    public bool IsNewUser
    {
        set;
        get;
    }

    public int RoleCreateTime
    {
        set;
        get;
    }

    public string Help37Url
    {
        set;
        get;

    }

    public string Service37Url
    {
        set;
        get;
    }

    public string UpdateUrl
    {
        set;
        get;
    }

    /// <summary>
    /// Clears only the account values. IsLogout, IsLoggedInGame, Inited, AdultStatus,
    /// RoleCreateTime and the URLs keep their values.
    /// </summary>
    public void Reset()
    {
        Clear37AccountCache();
    }

    /// <summary>
    /// The push alias is Cn37Uid, so call this after the uid is set. UnregisterPush needs the same
    /// uid, so it must run before Reset empties it.
    /// </summary>
    public void RegisterPush()
    {
        ThirdPartyPushManager.Instance.SetAlias(Cn37Uid);
    }

    public void UnregisterPush()
    {
        ThirdPartyPushManager.Instance.UnsetAlias(Cn37Uid);
    }

    private void Clear37AccountCache()
    {
        Token = string.Empty;
        Cn37Uid = string.Empty;
        GID = string.Empty;
        PID = string.Empty;
        Refer = string.Empty;
        IsNewUser = false;
    }

    /// <summary>
    /// All four values must be non-empty. Cn37Uid is not part of this check.
    /// </summary>
    public bool Cn37AccountReady()
    {
        return !string.IsNullOrEmpty(Token) 
            && !string.IsNullOrEmpty(GID) 
            && !string.IsNullOrEmpty(PID)
            && !string.IsNullOrEmpty(Refer);
    }

    public static TorlaZoSdkManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public void RegisterListeners()
    {
        CallSetSwitchAccountListener();
        CallSetBackToGameLoginListener();
    }

    /// <summary>
    /// Order matters here. The flag is set first, then the server is asked to stop pushes, then the
    /// push alias is removed while Cn37Uid is still set, and finally a deep restart is marked.
    /// </summary>
    public void Logout()
    {
        IsLogout = true;

        // 退游戏到sdk登录界面之前，先通知后端停止向该设备推送消息（退出游戏操作）
        RequestManager.inst.SendRequest("player:unSubTopics", null, null, true);

        // 退出登录之前，先取消远程推送
        UnregisterPush();
        GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Deep);
    }
	
	public void ShowFAQs()
	{
		Application.OpenURL(Service37Url);
	}

    /// <summary>
    /// Both handlers are stored on the helper component created in the constructor, replacing any
    /// earlier handler.
    /// </summary>
    public void SetLoginSuccessHandler(Action onSuccess)
    {
        _monoHelper.LoginSuccessHandler = onSuccess;
    }

    public void SetLoginFailureHandler(Action onFailure)
    {
        _monoHelper.LoginFailureHandler = onFailure;
    }

    public void CallRegisterContext()
    {
        Log("CallRegisterContext");
        sqwFacade.CallStatic("registerContext", unityActivity, CallbackTargetGO);
    }

    public void CallInit()
    {
        Log("CallInit");
        sqwFacade.CallStatic("init37sdk",unityActivity, CallbackTargetGO);
    }

    public void CallSetSwitchAccountListener()
    {
        Log("SetSwitchAccountListener");
        sqwFacade.CallStatic("setSwitchAccountListener");
    }

    public void CallSetBackToGameLoginListener()
    {
        Log("SetBackToGameLoginListener");
        sqwFacade.CallStatic("setBackToGameLoginListener");
    }

    public void CallLogin()
    {
        Log("Login");
        sqwFacade.CallStatic("login");
    }

    /// <summary>
    /// The count is not incremented here, so the caller must track and pass it. Below MaxRetry this
    /// simply calls login again.
    /// </summary>
    public void CallLoginRetry(int retryTime, LoginRetry reason)
    {
        if (retryTime >= MaxRetry)
        {
            retryTime = 0;
            string titleLoc = I2.Loc.ScriptLocalization.Get("network_error_title");
            string contentLoc = I2.Loc.ScriptLocalization.Get("network_error_login_fail_description");
            // The error report is sent only when the network detector is not already ready to
            // restart. The restart-or-quit dialog is shown either way.
            if (!NetWorkDetector.Instance.IsReadyRestart())
                NetWorkDetector.Instance.Send37LoginError2RUM(string.Format("[TorlaZoSdkManager]CallLoginRetry Reason {0}, retry times {1}", reason, retryTime));
            NetWorkDetector.Instance.RestartOrQuitGame(contentLoc, titleLoc);
            return;
        }
        sqwFacade.CallStatic("login");
    }

    public void CallChangeAccount()
    {
        Log("ChangeAccount");
        sqwFacade.CallStatic("changeAccount");
    }

    public void CallPay(string doid, string dpt, string dcn, string dsid, string dsname, string dext, string drid, string drname, long drlevel, int dmoney, int dradio)
    {
        Log(string.Format("Pay doid:{0}, dpt:{1}, dcn:{2}, dsid:{3}, dsname:{4}, dext:{5}, drid:{6}, drname:{7}, drlevel:{8}, dmoney:{9}, dradio:{10}"
            , doid, dpt, dcn, dsid, dsname, dext, drid, drname, drlevel, dmoney, dradio));
        // drlevel is narrowed from long to int for the Java call; all other arguments pass through
        // unchanged.
        sqwFacade.CallStatic("pay", doid, dpt, dcn, dsid, dsname, dext, drid, drname, (int)drlevel, dmoney, dradio);
    }

    /// <summary>
    /// Collects the same ten string fields as the submit and upgrade variants. The role level falls
    /// back to 0 when the hero table has no entry for the uid. The VIP level comes from points
    /// narrowed to int. Create and submit send "-1" as the level-change time.
    /// </summary>
    public void CallCreateRoleInfo()
    {
        Log("CallCreateRoleInfo");
        string serverId = PlayerData.inst.userData.world_id.ToString();
        string serverName = string.Format("王国: {0}", PlayerData.inst.userData.world_id);
        string roleId = PlayerData.inst.uid.ToString();
        string roleName = PlayerData.inst.userData.userName;
        string roleLevel = (DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid) == null ? 0L : DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid).level).ToString();
        string gold = PlayerData.inst.userData.currency.gold.ToString();
        var alliance = PlayerData.inst.allianceData;
        string allianceName = alliance != null ? alliance.allianceName : string.Empty;
        var vip_info = ConfigManager.inst.DB_VIP_Level.VIPInfoForPoints((int)PlayerData.inst.userData.vipPoint);
        string vipLevel = vip_info.Level.ToString();
        string roleCTime = RoleCreateTime.ToString();
        string roleLevelMTime = "-1";
        Log(string.Format("CreateRoleInfo detail, serverId:{0}, serverName:{1}, roleId:{2}, roleName:{3}, roleLevel:{4}, gold:{5}, allianceName:{6}, vipLevel:{7}, roleCTime:{8}, roleLevelMTime:{9}",
            serverId, serverName, roleId, roleName, roleLevel, gold, allianceName, vipLevel, roleCTime, roleLevelMTime));
        sqwFacade.CallStatic("createRoleInfo", serverId, serverName, roleId, roleName, roleLevel, gold, allianceName, vipLevel, roleCTime, roleLevelMTime);
    }

    public void CallSubmitRoleInfo()
    {
        Log("CallSubmitRoleInfo");
        string serverId = PlayerData.inst.userData.world_id.ToString();
        string serverName = string.Format("王国: {0}", PlayerData.inst.userData.world_id);
        string roleId = PlayerData.inst.uid.ToString();
        string roleName = PlayerData.inst.userData.userName;
        string roleLevel = (DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid) == null ? 0L : DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid).level).ToString();
        string gold = PlayerData.inst.userData.currency.gold.ToString();
        var alliance = PlayerData.inst.allianceData;
        string allianceName = alliance != null ? alliance.allianceName : string.Empty;
        var vip_info = ConfigManager.inst.DB_VIP_Level.VIPInfoForPoints((int)PlayerData.inst.userData.vipPoint);
        string vipLevel = vip_info.Level.ToString();
        string roleCTime = RoleCreateTime.ToString();
        string roleLevelMTime = "-1";

        Log(string.Format("SubmitRoleInfo detail, serverId:{0}, serverName:{1}, roleId:{2}, roleName:{3}, roleLevel:{4}, gold:{5}, allianceName:{6}, vipLevel:{7}, roleCTime:{8}, roleLevelMTime:{9}",
            serverId, serverName, roleId, roleName, roleLevel, gold, allianceName, vipLevel, roleCTime, roleLevelMTime));
        sqwFacade.CallStatic("submitRoleInfo", serverId, serverName, roleId, roleName, roleLevel, gold, allianceName, vipLevel, roleCTime, roleLevelMTime);
    }

    public void CallUpgradeRoleInfo()
    {
        Log("CallUpgradeRoleInfo");
        string serverId = PlayerData.inst.userData.world_id.ToString();
        string serverName = string.Format("王国: {0}", PlayerData.inst.userData.world_id);
        string roleId = PlayerData.inst.uid.ToString();
        string roleName = PlayerData.inst.userData.userName;
        string roleLevel = (DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid) == null ? 0L : DB.DBManager.inst.DB_hero.Get(PlayerData.inst.uid).level).ToString();
        string gold = PlayerData.inst.userData.currency.gold.ToString();
        var alliance = PlayerData.inst.allianceData;
        string allianceName = alliance != null ? alliance.allianceName : string.Empty;
        var vip_info = ConfigManager.inst.DB_VIP_Level.VIPInfoForPoints((int)PlayerData.inst.userData.vipPoint);
        string vipLevel = vip_info.Level.ToString();
        string roleCTime = RoleCreateTime.ToString();
        // Only the upgrade variant sends a real level-change time, the current server timestamp,
        // in place of "-1".
        string roleLevelMTime = NetServerTime.inst.ServerTimestamp.ToString();

        Log(string.Format("UpgradeRoleInfo detail, serverId:{0}, serverName:{1}, roleId:{2}, roleName:{3}, roleLevel:{4}, gold:{5}, allianceName:{6}, vipLevel:{7}, roleCTime:{8}, roleLevelMTime:{9}",
            serverId, serverName, roleId, roleName, roleLevel, gold, allianceName, vipLevel, roleCTime, roleLevelMTime));
        sqwFacade.CallStatic("upgradeRoleInfo", serverId, serverName, roleId, roleName, roleLevel, gold, allianceName, vipLevel, roleCTime, roleLevelMTime);
    }

    public void CallShowExitDialog()
    {
        Log("ShowExitDialog");
        sqwFacade.CallStatic("showExitDialog");
    }

    public void CallSubmitStatisticInfo(string key, string value)
    {
        Log("SubmitStatisticInfo");
        sqwFacade.CallStatic("submitStatisticInfo", key, value);
    }

    public void CallGetAppConfig()
    {
        Log("GetAppConfig");
        sqwFacade.CallStatic("getAppConfig");
    }

	public void CallShowSQPersonalDialog()
	{
		Log("ShowSQPersonalDialog");
		sqwFacade.CallStatic("showSQPersonalDialog");
	}

	/// <summary>
	/// Every message gets a fixed prefix, so all bridge logs can be filtered together.
	/// </summary>
	public static void Log(string msg)
    {
        Debug.Log(string.Format("37WanSDK: {0}", msg));
    }
}
