/********************************************************************
 * SettingReader
 * 游戏设置文件
 * 
/********************************************************************/

using UnityEngine;
using System.Collections;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
using Facebook.Unity;
using Ixnelix.Internal;
/// <summary>
/// Parses the settings JSON given to SetData and answers lookups from it; one shared reader is
/// created on first use of Instance. Until SetData succeeds, _isReady is false and the getters
/// return null, empty strings or empty collections instead of touching _settings.
/// </summary>
public class SettingReader
{
    /// <summary>
    /// Stays null until SetData deserializes content; a later successful SetData replaces it whole.
    /// </summary>
    private SettingConfigs _settings;
    /// <summary>
    /// 是否init
    /// </summary>
    private bool _isReady = false;
    public bool IsReady
    {
        get
        {
            return _isReady;
        }
    }

    /// <summary>
    /// Once ready, this reads runtime.reYun without checking runtime, so the JSON is expected to
    /// contain runtime; before SetData it returns null. Adjust below follows the same rule.
    /// </summary>
    public ReYunSettingData ReYun
    {
        get
        {
            if (_isReady)
            {
                return _settings.runtime.reYun;
            }
            return null;
        }
    }

    public AdjustInfo Adjust
    {
        get
        {
            if (_isReady)
            {
                return _settings.runtime.adjust;
            }
            return null;
        }
    }

    /// <summary>
    /// True only when settings are loaded, runtime.adjust exists and its isEnable flag is set.
    /// GetAdjustAndroidEvents and GetAdjustiOSEvents check this first, so a disabled adjust block
    /// counts as having no events.
    /// </summary>
    public bool AdjustEnable()
    {
        if (IsReady && _settings.runtime != null && _settings.runtime.adjust != null)
        {
            return _settings.runtime.adjust.isEnable;
        }
        return false;
    }

    /// <summary>
    /// Returns the whole comma-separated icon list from compileTime as one string, or an empty
    /// string when it is missing.
    /// </summary>
    public string GetIcons()
    {
        if(IsReady && _settings.compileTime != null && _settings.compileTime.icons != null)
        {
            return _settings.compileTime.icons;
        }
       
        return string.Empty;
    }

    /// <summary>
    /// 获取游戏启动图片
    /// </summary>
    /// <returns></returns>
    public string GetLoadingImage()
    {
        // Once runtime exists, loadingImage is returned as stored, which may itself be empty.
        if(IsReady && _settings.runtime != null)
        {
            if (!string.IsNullOrEmpty(_settings.runtime.loadingImage))
            {
                
            }
            return _settings.runtime.loadingImage;
        }
        return string.Empty;
    }
    #region Android Event

    /// <summary>
    /// When Adjust is disabled or has no Android event map, this logs an error and returns a new
    /// empty dictionary. The iOS variant below returns the same fallback without logging.
    /// </summary>
    public Dictionary<string, string> GetAdjustAndroidEvents()
    {
        if(this.AdjustEnable() && this._settings.runtime.adjust.events != null && this._settings.runtime.adjust.events.android != null)
        {
            return this._settings.runtime.adjust.events.android;
        }
        D.error("adjust events is empty~~");
        return new Dictionary<string, string>();
    }
    #endregion

    #region iOS Event

    public Dictionary<string, string> GetAdjustiOSEvents()
    {
        if(this.AdjustEnable() && this._settings.runtime.adjust.events != null && this._settings.runtime.adjust.events.ios != null)
        {
            return this._settings.runtime.adjust.events.ios;
        }
        return new Dictionary<string, string>();
    }
    #endregion

    /// <summary>
    /// Holds the Java helper created by the latest raw-file read.
    /// </summary>
    private AndroidJavaObject _reader;
    public void Start()
    {
    }


    /// <summary>
    /// Reads the flag from compileTime, not runtime, and returns false when that block is missing.
    /// </summary>
    public bool IsWechatEnable()
    {
        if( _isReady && _settings.compileTime != null && _settings.compileTime.wechat != null)
        {
            return _settings.compileTime.wechat.isEnable;
        }
        return false;
    }
    #region android


    /// <summary>
    /// Each Android getter below returns its compileTime.android member only when every link in the
    /// chain exists. GetDependModules, GetInsertBeforCodes, GetInsertCodes, GetDependLibs and
    /// GetRemoveLibs otherwise return null. GetReplaceItems, GetInsertItems and GetReplaceCodes
    /// otherwise return a new empty dictionary, so callers must handle both kinds of fallback.
    /// </summary>
    public List<string> GetDependModules()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android != null && _settings.compileTime.android.modules != null)
        {
            return _settings.compileTime.android.modules;
        }
        return null;
    }

    public Dictionary<string, string> GetReplaceItems()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android != null && _settings.compileTime.android.replaceItems != null)
        {
            return _settings.compileTime.android.replaceItems;
        }
        return new Dictionary<string, string>();
    }

    public Dictionary<string, string> GetInsertItems()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android != null && _settings.compileTime.android.insertItems != null)
        {
            return _settings.compileTime.android.insertItems;
        }
        return new Dictionary<string, string>();
    }

    public Dictionary<string, string> GetReplaceCodes()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android != null && _settings.compileTime.android.replaceCodes != null)
        {
            return _settings.compileTime.android.replaceCodes;
        }
        return new Dictionary<string, string>();
    }

    public Dictionary<string, string> GetInsertBeforCodes()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android != null && _settings.compileTime.android.insertBeforCodes != null)
        {
            return _settings.compileTime.android.insertBeforCodes;
        }
        return null;
    }
    public Dictionary<string, string> GetInsertCodes()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android!= null && _settings.compileTime.android.insertCodes != null)
        {
            return _settings.compileTime.android.insertCodes;
        }
        return null;
    }

    public List<string> GetDependLibs()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android != null && _settings.compileTime.android.dependLibs != null)
        {
            return _settings.compileTime.android.dependLibs;
        }
        return null;
    }

    public List<string> GetRemoveLibs()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.android != null && _settings.compileTime.android.removeLibs != null)
        {
            return _settings.compileTime.android.removeLibs;
        }
        return null;
    }
    /// <summary>
    /// 设置内容
    /// </summary>
    /// <param name="content"></param>
    public void SetData(string content)
    {
        // Null or empty content leaves the earlier state untouched. On a successful parse,
        // _isReady is set before SetUp because SetUp checks it. The Facebook fields are then
        // copied into FacebookSettings and IxnelixSettings, which needs baseData.facebookSettings
        // to be present in the JSON.
        if (!string.IsNullOrEmpty(content))
        {
            _settings = JsonReader.Deserialize<SettingConfigs>(content);
            if (_settings != null)
            {
                _isReady = true;
                SetUp();
                FacebookSettings.SelectedAppIndex = _settings.baseData.facebookSettings.selectedAppIndex;
                IxnelixSettings.FacebookAppId = _settings.baseData.facebookSettings.appId;
                IxnelixSettings.FacebookAppName = _settings.baseData.facebookSettings.appName;
                IxnelixSettings.FacebookEnabled = _settings.baseData.facebookSettings.isEnable;
            }
        }
    }
    #endregion

    /// <summary>
    /// Serializes the in-memory copy, so changes made by SetEnvironment or ResetBundleId show up in
    /// the output.
    /// </summary>
    public string GetJsonContent()
    {
        if (_isReady)
        {
            return Utils.Object2Json(_settings);
        }
        return string.Empty;
    }

    /// <summary>
    /// Changes only the in-memory copy, which IsProduction and GetSDKSetting read.
    /// IxnelixSettings.Environment keeps the value SetUp gave it.
    /// </summary>
    public void SetEnvironment(string evn)
    {
        if (_isReady)
        {
            _settings.runtime.environment = evn;
        }
    }

    /// <summary>
    /// Once ready, this assumes compileTime is present, as GetURLScheme below also does.
    /// </summary>
    public string GetDisplayName()
    {
        if (_isReady)
        {
            return _settings.compileTime.displayName;
        }
        return string.Empty;
    }
    public string GetEnvironment()
    {
        if (_isReady)
        {
            return _settings.runtime.environment;
        }
        return string.Empty;
    }

    /// <summary>
    /// 是否定义了一个值
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public bool HasDefine(string key)
    {
        // The channel name is the only define tested: the result is true only when the channel is
        // non-empty and equals key exactly, so channel "ab" matches "ab" but not "AB".
        if(IsReady)
        {
            if (!string.IsNullOrEmpty(_settings.baseData.channel))
                return _settings.baseData.channel == key;
        }
        return false;
    }

    public string GetURLScheme()
    {
        if(IsReady)
        {
            return _settings.compileTime.urlscheme;
        }
        return string.Empty;
    }
    /// <summary>
    /// Before settings are ready this returns the fixed literal; afterwards it returns the stored
    /// bundleID, which ResetBundleId may have replaced.
    /// </summary>
    public string GetBundleID()
    {
        if(IsReady)
        {
            return _settings.baseData.bundleID;
        }
        return "com.milalin.kingofavalon";
    }

	/// <summary>
	/// Gets the product identifier. cdndetail
	/// </summary>
	/// <returns>The product identifier.</returns>
	public string GetProductID()
	{
		// Returns the same literal whether or not settings are loaded, unlike GetBundleID, which
		// uses it only before SetData.
		return "com.milalin.kingofavalon";
	}

    /// <summary>
    /// Ignored before settings are ready; afterwards it changes only the in-memory bundleID that
    /// GetBundleID returns and GetJsonContent writes out.
    /// </summary>
    public void ResetBundleId(string bundleId)
    {
        if(IsReady)
        {
            _settings.baseData.bundleID = bundleId;
        }
    }

    /// <summary>
    /// Copies the Facebook fields as SetData does. Then, when Facebook is enabled, it calls
    /// FB.ActivateApp at once if the SDK is initialized, or else from the FB.Init completion
    /// callback.
    /// </summary>
    private void SetFB()
    {
        if (_isReady)
        {
            FacebookSettings.SelectedAppIndex = _settings.baseData.facebookSettings.selectedAppIndex;
            IxnelixSettings.FacebookAppId = _settings.baseData.facebookSettings.appId;
            IxnelixSettings.FacebookAppName = _settings.baseData.facebookSettings.appName;
            IxnelixSettings.FacebookEnabled = _settings.baseData.facebookSettings.isEnable;
        }

        if (_settings.baseData.facebookSettings.isEnable)
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(delegate ()
                {
                    FB.ActivateApp();
                });
            }
        }
    }

    /// <summary>
    /// Once ready, copies the game id, key and environment from runtime into IxnelixSettings as
    /// they are, even when empty; only the keystore values are filtered, as the comment below says.
    /// </summary>
    private void SetUp()
    {
        if(_isReady)
        {
            IxnelixSettings.IxnelixGameId = _settings.runtime.gameId;
            IxnelixSettings.IxnelixGameKey = _settings.runtime.gameKey;
            IxnelixSettings.Environment = _settings.runtime.environment;
            // A keystore value replaces the IxnelixSettings value only when it is non-empty. An
            // empty or missing JSON string keeps what IxnelixSettings already holds.
            if(_settings.compileTime != null && _settings.compileTime.android != null && !string.IsNullOrEmpty(_settings.compileTime.android.androidKeystorePath))
            {
                IxnelixSettings.AndroidKeystorePath = _settings.compileTime.android.androidKeystorePath;
            }

            if (_settings.compileTime != null && _settings.compileTime.android != null && !string.IsNullOrEmpty(_settings.compileTime.android.androidKeystoreAlias))
            {
                IxnelixSettings.AndroidKeystoreAlias = _settings.compileTime.android.androidKeystoreAlias;
            }

            if (_settings.compileTime != null && _settings.compileTime.android != null && !string.IsNullOrEmpty(_settings.compileTime.android.androidKeystorePassword))
            {
                IxnelixSettings.AndroidKeystorePassword = _settings.compileTime.android.androidKeystorePassword;
            }

            if (_settings.compileTime != null && _settings.compileTime.android != null && !string.IsNullOrEmpty(_settings.compileTime.android.androidKeystoreAliasPassword))
            {
                IxnelixSettings.AndroidKeystoreAliasPassword = _settings.compileTime.android.androidKeystoreAliasPassword;
            }
        }

    }

    public string GetRumTag()
    {
        if(_isReady)
        {
            return _settings.runtime.rumTag;
        }
        return string.Empty;
    }

    public string GetVersionFlag()
    {
        if(_isReady)
        {
            return _settings.runtime.versionFlag;
        }
        return string.Empty;
    }

    /// <summary>
    /// This is the same channel string that HasDefine compares against.
    /// </summary>
    public string GetChannel()
    {
        if(_isReady)
        {
            return _settings.baseData.channel;
        }
        return string.Empty;
    }

    /// <summary>
    /// Uses the Android entry when running on Android and the iOS entry on every other platform,
    /// the editor included. GetServerChannel splits the same way. Both expect the channel block to
    /// be present once ready.
    /// </summary>
    public string GetIAPChannel()
    {
        if(_isReady)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return _settings.runtime.iapChannel.android;
            }
            return _settings.runtime.iapChannel.ios;

        }
        return string.Empty;
    }

    public string GetServerChannel()
    {
        if(_isReady)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return _settings.runtime.severChannel.android;
            }
            return _settings.runtime.severChannel.ios;

        }
        return string.Empty;
    }

    public string GetSDKSetting()
    {
        // Runs only when resetSdkConfig is set. It reads the "ixnelix" raw file, Base64-decodes
        // it, parses the JSON, and returns the "sdk" child named by the current environment,
        // re-serialized. For example, environment "sandbox" returns sdk.sandbox as JSON. If any
        // step yields nothing, the result is empty.
        if(_isReady && _settings.runtime.resetSdkConfig)
        {
            string settings = string.Empty;
            string rawSettings = GetRawSettingFile("ixnelix");
            if(!string.IsNullOrEmpty(rawSettings))
            {
                Debug.Log("Raw Config Setting loaded");
                rawSettings = Utils.Base64Decode(rawSettings);
                Debug.Log("Decode Config Setting done");
                Hashtable _ret = Utils.Json2Object(rawSettings, true) as Hashtable;
                if (_ret != null && _ret.ContainsKey("sdk"))
                {
                    Hashtable nodes = _ret["sdk"] as Hashtable;
                    if (nodes != null)
                    {
                        string _env = this.GetEnvironment();

                        Debug.Log(" Environment :" + _env);
                        if (nodes.ContainsKey(_env) && nodes[_env] != null)
                        {
                            return Utils.Object2Json(nodes[_env]);
                        }
                    }
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// In the editor this returns an empty string, so GetSDKSetting yields nothing there. Elsewhere
    /// the text comes from the Java helper, read by the name given, which defaults to
    /// "game_settings".
    /// </summary>
    public string GetRawSettingFile(string fileName = "game_settings")
    {
        if (Application.isEditor)
        {
            return string.Empty;
        }
        string _settingContent = string.Empty;

        _settingContent = _androideGtRawSettingFile(fileName);
        return _settingContent;
    }

    private string _androideGtRawSettingFile(string fileName)
    {
        // Each read creates a new Java object and stores it in _reader, then passes the bare file
        // name to getRawTextFile.
        _reader = new AndroidJavaObject("com.ixnelix.game.settings.SettingReader");

        return _reader.Call<string>("getRawTextFile", fileName);
    }


    /// <summary>
    /// A non-empty PaymentAppId from PaymentManager overrides the settings. Otherwise vne is looked
    /// up in payment.appIds, and any miss, including settings not being ready, returns the fixed
    /// literal at the end.
    /// </summary>
    public string GetAppId(string vne)
    {
        if (!string.IsNullOrEmpty(PaymentManager.Instance.PaymentAppId))
        {
            return PaymentManager.Instance.PaymentAppId;
        }
        if (_isReady && _settings.runtime != null && _settings.runtime.payment != null && _settings.runtime.payment.appIds != null)
        {
            if (_settings.runtime.payment.appIds.ContainsKey(vne))
                return _settings.runtime.payment.appIds[vne];
        }
        return "YOUR_PAYMENT_APP_ID";
    }

    /// <summary>
    /// Any environment other than the exact string "sandbox" counts as production, so "production",
    /// "Sandbox" or an empty string all pick the production URLs below. Before settings are ready
    /// it returns false.
    /// </summary>
    private bool IsProduction()
    {
        if (_isReady && _settings.runtime != null)
        {
            // 非 sandbox 环境
            return _settings.runtime.environment != "sandbox";

        }
        return false;
    }

    /// <summary>
    /// A non-empty PaymentUrl wins, so base B gives B + "/payment/wechat_sign_data/". Otherwise
    /// IsProduction picks the production or sandbox URL from payment.wechat, which must then be
    /// present. GetAlipayURL follows the same order with its own path.
    /// </summary>
    public string GetWechatURL()
    {
        if (!string.IsNullOrEmpty(PaymentManager.Instance.PaymentUrl))
        {
            string _r = PaymentManager.Instance.PaymentUrl + "/payment/wechat_sign_data/";
            return _r;
        }
        
        if (_isReady && _settings.runtime != null && _settings.runtime.payment != null)
        {
            if (IsProduction())
            {
                return _settings.runtime.payment.wechat.production;
            }
            else
            {
                return _settings.runtime.payment.wechat.sandbox;
            }

        }

        return string.Empty;
    }

    public string GetAlipayURL()
    {
        if (!string.IsNullOrEmpty(PaymentManager.Instance.PaymentUrl))
        {
            string _r = PaymentManager.Instance.PaymentUrl + "/payment/alipay_sign_data/";
            return _r;
        }
        if (_isReady && _settings.runtime != null && _settings.runtime.payment != null)
        {
            if(IsProduction())
            {
                return _settings.runtime.payment.alipay.production;
            }
            else{
                return _settings.runtime.payment.alipay.sandbox;
            }
        }
        return string.Empty;
    }

    public string GetWechatAppId()
    {
        if (_isReady && _settings.compileTime != null && _settings.compileTime.wechat != null)
        {
            return _settings.compileTime.wechat.appId;
        }
        return string.Empty;
    }

    #region u8 设置
    /// <summary>
    /// Returns the server of the channel keyed by channelId, or an empty string when any link or
    /// the key is missing.
    /// </summary>
    public string GetU8Server(string channelId)
    {
        if(_isReady && _settings.runtime!= null && _settings.runtime.u8 != null && _settings.runtime.u8.channels != null && _settings.runtime.u8.channels.ContainsKey(channelId))
        {
            return _settings.runtime.u8.channels[channelId].server;
        }
        return string.Empty;
    }

    /// <summary>
    /// The app id is taken from PaymentManager's PaymentAppId first, then from appIds[evn] under
    /// the u8 channel, then from GetAppId(evn). Before settings are ready it returns an empty
    /// string instead of GetAppId's literal.
    /// </summary>
    public string GetU8PaymentAppId(string channelId, string evn)
    {
        if (!string.IsNullOrEmpty(PaymentManager.Instance.PaymentAppId))
        {
            return PaymentManager.Instance.PaymentAppId;
        }
        if (_isReady )
        {
            if (_settings.runtime != null && _settings.runtime.u8 != null && _settings.runtime.u8.channels != null && _settings.runtime.u8.channels.ContainsKey(channelId) && _settings.runtime.u8.channels[channelId].appIds != null && _settings.runtime.u8.channels[channelId].appIds.ContainsKey(evn))
            {
                return _settings.runtime.u8.channels[channelId].appIds[evn];
            }
            else
            {
                return this.GetAppId(evn);
            }

        }
        return string.Empty;
    }
    #endregion

    #region SINAURL



    private static SettingReader _instance = null;
    /// <summary>
    /// This is a plain class, not a component, so Unity never calls its Start; it lives as long as
    /// this static reference.
    /// </summary>
    public static SettingReader Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SettingReader();
            }
            return _instance;
        }
    }
    #endregion

}
