/*
 * Runs the user-data step of startup. Prepare calls Login, which builds an encrypted "call init"
 * request from device, account and SDK values and queues it. Login also starts loading base
 * bundles and city and UI prefabs in the background. When the batch finishes, OnAllFileFinish
 * decodes the reply and copies payload settings into many managers; on success it loads the player
 * database, starts caching city building assets and begins a LocalizationSynchro. An update
 * handler subscribed in Prepare moves the splash progress bar and calls Finish once that synchro
 * reports Finished. A failed or banned login stops at a dialog instead, and Retry rebuilds the
 * request from scratch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using Ixnelix;
using I2.Loc;
using QuadaNo;
using JWT;
using Debug = UnityEngine.Debug;
using UI;

public class InitUserDataState : LoadBaseState
{
    /// <summary>
    /// Created only on the success path of OnAllFileFinish. Until then it stays null, so
    /// UpdateEventHandler never calls Finish on a failed or banned login.
    /// </summary>
    private LocalizationSynchro _localizationSynchro;
    public InitUserDataState(int step) : base(step)
    {
    }
    /// <summary>
    /// Set to true at the start of every Login call, even one that aborts for a missing SDK
    /// account. Nothing in this class resets it.
    /// </summary>
    public static bool Visited = false;
    public override string Key
    {
        get
        {
            return "InitUserDataState";
        }
    }
    
    protected override SplashDataConfig.Phase CurrentPhase
    {
        get
        {
            return SplashDataConfig.Phase.LoadUserData;
        }
    }
    
    /// <summary>
    /// Login runs before the update handler is subscribed. If Login aborts early, the handler is
    /// still attached and keeps moving the progress bar.
    /// </summary>
    protected override void Prepare()
    {
        base.Prepare();
        Login();
        Oscillator.Instance.updateEvent += UpdateEventHandler;
    }
    
    private void UpdateEventHandler(double t)
    {
        // Target progress for the LoadUserData phase. The bar eases toward it and never jumps
        // straight to it.
        var tweenValue = SplashDataConfig.GetValue(CurrentPhase);
        // Moves 2% of the remaining gap per tick. For example, a current value of 0.5 with a
        // target of 0.7 becomes 0.5 + 0.2 × 0.02 = 0.504.
        GameEngine.Instance.iTweenValue = Mathf.Lerp(GameEngine.Instance.iTweenValue, tweenValue, 0.02f);
        RefreshProgress(GameEngine.Instance.iTweenValue);

        // Finish is driven only from here, by polling the synchro's Finished flag. Finish's own
        // IsDestroy guard and its unsubscribe stop repeated calls once the state is done.
        if (_localizationSynchro != null && _localizationSynchro.Finished)
        {
            Finish();
        }
    }
    
    protected override void OnDispose()
    {
        // The IsAvailable check keeps disposal from touching Oscillator.Instance when it is not
        // available. Removing a handler that Finish already removed is a no-op for a C# event.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.updateEvent -= UpdateEventHandler;
        }
    }
    
    /// <summary>
    /// Builds the init request, queues it, and starts background asset loading. The request is sent
    /// only when the SDK account check passes. Retry calls this again after ResetBatch, so
    /// everything here must tolerate a second run.
    /// </summary>
    private void Login()
    {
        Visited = true;
        PerformanceConfiguration.Instance.Initialize();
        Hashtable postData = new Hashtable();
        // The Hashtable mixes two ways of writing. Add throws on a duplicate key, while the
        // indexer overwrites, so keys written more than once below must use the indexer.
        postData.Add("app_version", AppSetting.AppVersion);
        postData.Add("fpid", AccountManager.Instance.AccountId);
        postData.Add("push_service", ThirdPartyPushManager.Instance.GetPushService());
        // The request language is fixed here and does not depend on the device. The device's own
        // language goes separately in sys_lang and device_lang.
        postData.Add("lang", "zh-CN");
        postData.Add("client_version", NativeManager.inst.AppMajorVersion);
        postData.Add("kingdom_id", AccountManager.Instance.KingdomID);
        postData.Add("cv", NetApi.inst.ConfigFilesVersion);
        postData["os"] = NativeManager.inst.GetOS();
        postData["os_version"] = IxnelixSdkUtils.Instance.GetOsVersion();

        if (!string.IsNullOrEmpty(NetApi.inst.AdjustTracker))
        {
            postData.Add("adjust_tracker", NetApi.inst.AdjustTracker);
        }

        string sever_channel = CustomDefine.GetSeverChannel();
        if( !string.IsNullOrEmpty(sever_channel) )
        {
            postData.Add("channel", sever_channel);
        }

        string imei = string.Empty;
        // The IMEI is read only on Android builds where CustomDefine.IsOfficialDefine() is true,
        // and it is sent only when non-empty.
        if (CustomDefine.IsOfficialDefine() && (Application.platform == RuntimePlatform.Android))
        {
            imei = IxnelixSdkUtils.Instance.GetAndroidIMEI();
            if (!string.IsNullOrEmpty(imei))
            {
                postData.Add("imei", imei);
            }
        }

        string language = NativeManager.inst.SysLanguage;
        // Falls back to "en_US" when the native layer reports no system language.
        postData.Add("sys_lang", string.IsNullOrEmpty(language) ? "en_US" : language);

        // When an IxnelixID exists, it replaces the AccountId sent as fpid, and the session key
        // goes with it.
        if (!string.IsNullOrEmpty(AccountManager.Instance.IxnelixID))
        {
            postData["fpid"] = AccountManager.Instance.IxnelixID;
            postData.Add("session_key", AccountManager.Instance.SessionKey);
        }

        // The SDK account must be ready, or login stops. On failure the request is not queued, no
        // bundles load and the prefab coroutine never starts.
        if (TorlaZoSdkManager.Instance.Cn37AccountReady())
        {
            postData.Add("token_37", TorlaZoSdkManager.Instance.Token);
            postData.Add("sub_channel", TorlaZoSdkManager.Instance.Refer);
            postData.Add("gid", TorlaZoSdkManager.Instance.GID);
            postData.Add("pid", TorlaZoSdkManager.Instance.PID);
        }
        else
        {
            string tip = ScriptLocalization.Get("network_error_title", true);
            string description = ScriptLocalization.Get("network_error_login_fail_description", true);

            // The RUM error report is sent only when a restart is not already pending, so one
            // failure is not reported twice.
            if (!NetWorkDetector.Instance.IsReadyRestart())
            {
                NetWorkDetector.Instance.Send37LoginError2RUM(string.Format("[InitUserDataState]Login token:{0},gid:{1},pid:{2},refer:{3}", TorlaZoSdkManager.Instance.Token, TorlaZoSdkManager.Instance.GID, TorlaZoSdkManager.Instance.PID, TorlaZoSdkManager.Instance.Refer));
            }

            NetWorkDetector.Instance.RestartOrQuitGame(description, tip, null);
            // Returning here leaves the batch empty. Control then rests with RestartOrQuitGame.
            return;
        }

        // social_id is always sent, always as an empty string.
        postData["social_id"] = string.Empty;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string idfa = IxnelixSdkUtils.Instance.GetIDFA();
            if (!string.IsNullOrEmpty(idfa))
            {
                postData["idfa"] = idfa;
            }
            idfa = IxnelixSdkUtils.Instance.GetIDFV();
            if (!string.IsNullOrEmpty(idfa))
            {
                postData["idfv"] = idfa;
            }
        }
        // The fields from here on use the indexer, so they are written the same way on every
        // platform. Missing device IDs simply leave their keys absent.
        postData["currency_code"] = PaymentManager.Instance.GetCurrencyCode();
        postData["time_zone"] = IxnelixSdkUtils.Instance.GetCurrentTimeZone();
        postData["device_lang"] = IxnelixSdkUtils.Instance.GetLanguage();
        if (Application.platform == RuntimePlatform.Android)
        {
            string android_id = IxnelixSdkUtils.Instance.GetAndroidID();
            if (!string.IsNullOrEmpty(android_id))
            {
                postData["android_id"] = android_id;
            }
        }

        // gaid is always present: it stays empty unless Android reports a non-empty value.
        postData["gaid"] = string.Empty;

        if (Application.platform == RuntimePlatform.Android)
        {
            var gaid = NativeManager.inst.GAID;
            if (!string.IsNullOrEmpty(gaid))
            {
                postData["gaid"] = gaid;
            }
        }

        // The server expects an envelope: class "call", method "init", and the collected fields
        // under "params".
        Hashtable httpPostData = new Hashtable();
        httpPostData["class"] = "call";
        httpPostData["method"] = "init";
        httpPostData["params"] = postData;

        // OnAllFileFinish looks this loader up by the name "call init". Its reply is forced
        // through encryption and decoded there by Encryptor.LoaderDecode.
        LoaderInfo loaderInfo = GetLoaderInfo("call init", NetApi.inst.BuildApiUrl(string.Empty));
        loaderInfo.PostData = httpPostData;
        loaderInfo.ForceEncrypt = true;

        // The request and the bundle loads below start together. Asset loading does not wait for
        // the server reply.
        batch.Add(loaderInfo);

        LoaderManager.inst.Add(batch);
        BundleManager.Instance.LoadBasicBundle("static+basic_common");
        BundleManager.Instance.LoadBasicBundle("static+basic_gui2");
        BundleManager.Instance.LoadBasicBundle("static+scene_ui");
        BundleManager.Instance.LoadBasicBundle("static+common_mat");
        BundleManager.Instance.LoadBasicBundle("static+citybase");
        BundleManager.Instance.LoadBasicBundle("static+citybuildings");
        BundleManager.Instance.LoadBasicBundle("static+walls");
        // The coroutine runs on CitadelSystem, so it keeps going whatever happens to this state.
        CitadelSystem.inst.StartCoroutine(InitBigPrefab());
    }
    
    /// <summary>
    /// Spreads prefab and dialog loads over several frames, with a short wait after each group. The
    /// waits do not wait for the async callbacks. The null checks keep a second Login from
    /// rebuilding the city background or map.
    /// </summary>
    public IEnumerator InitBigPrefab()
    {
        if (null == CitadelSystem.inst.citybggo)
        {
            AssetManager.Instance.LoadAsync("Prefab/City/CityBG", delegate(UnityEngine.Object bg, bool ret) {
                if(ret)
                {
                    // The instance's transform is reset and the instance is deactivated. The city
                    // camera is switched on, and the source asset is unloaded once its copy
                    // exists.
                    CitadelSystem.inst.citybggo = UnityEngine.Object.Instantiate(bg) as GameObject;
                    CitadelSystem.inst.citybggo.transform.localPosition = Vector3.zero;
                    CitadelSystem.inst.citybggo.transform.localScale = Vector3.one;
                    CitadelSystem.inst.citybggo.SetActive(false);
                    UIManager.inst.cityCamera.gameObject.SetActive(true);
                    AssetManager.Instance.UnLoadAsset("Prefab/City/CityBG", null, null);
                }
            });
        }
        yield return new WaitForSeconds(0.01f);

        if (null == CitadelSystem.inst.CMP)
        {
            AssetManager.Instance.LoadAsync("Prefab/City/CityMap", delegate(UnityEngine.Object obj, bool ret) {
                if(ret)
                {
                    // The map instance is kept only through its CityMapPrefabs component and
                    // renamed "CityMap".
                    CitadelSystem.inst.CMP = (UnityEngine.Object.Instantiate(obj) as GameObject).GetComponent<CityMapPrefabs>();
                    CitadelSystem.inst.CMP.name = "CityMap";
                    CitadelSystem.inst.CMP.gameObject.SetActive(false);
                    AssetManager.Instance.UnLoadAsset("Prefab/City/CityMap", null, null);
                }
            });
        }
        yield return new WaitForSeconds(0.01f);

        // These four loads have empty callbacks. Nothing from them is stored here.
        AssetManager.Instance.LoadAsync("Prefab/ParadeGround/InfantryParadeGround", delegate(UnityEngine.Object obj, bool ret) {
        }, null);
        AssetManager.Instance.LoadAsync("Prefab/ParadeGround/Ranged", delegate(UnityEngine.Object obj, bool ret) {
        }, null);
        AssetManager.Instance.LoadAsync("Prefab/ParadeGround/Cavalry", delegate(UnityEngine.Object obj, bool ret) {
        }, null);
        AssetManager.Instance.LoadAsync("Prefab/ParadeGround/ArtyFar", delegate(UnityEngine.Object obj, bool ret) {
        }, null);
        yield return new WaitForSeconds(0.01f);

        UIManager.inst._CreateDlgUIAsync("QuestDlg");
        yield return new WaitForSeconds(0.01f);
        
        UIManager.inst._CreateDlgUIAsync("BuildingConstruction");
        yield return new WaitForSeconds(0.01f);

        UIManager.inst._CreateDlgUIAsync("Construction/ConstructionSelectDlg");
        yield return new WaitForSeconds(0.01f);
        
        UIManager.inst._CreateDlgUIAsync("Barracks/TrainTroopDlg");
        yield return new WaitForSeconds(0.01f);

        // There is no null check on UIManager.inst.Cloud. Each run of this coroutine creates and
        // assigns a new cloud screen under the 2D overlay camera, inactive at first.
        AssetManager.Instance.LoadAsync("Prefab/UI/Common/CloudScreen", delegate(UnityEngine.Object obj, bool ret) {
            if(ret) {
                var go = UnityEngine.Object.Instantiate(obj) as GameObject;
                AssetManager.Instance.UnLoadAsset("Prefab/UI/Common/CloudScreen", null, null);
                go.transform.parent = UIManager.inst.ui2DOverlayCamera.transform;
                go.transform.localScale = Vector3.one;         
                go.SetActive(false);
                UIManager.inst.Cloud = go.GetComponent<CloudScreen>();
            }
        },typeof(GameObject));
        yield return new WaitForSeconds(0.01f);

        // Runs last, after all the staggered requests have been issued. Some of their callbacks
        // may still be pending.
        UIManager.inst.InitTimerHud();
    }

    /// <summary>
    /// Builds a smaller init request than Login. It takes the fpid as a parameter, the language
    /// comes from Language.Instance, and sys_lang comes from the SDK. The loader is named "call
    /// init" with the fpid appended.
    /// </summary>
    private void CallInit(int fpid)
    {
        Hashtable postData = new Hashtable();
        postData.Add("app_version", AppSetting.AppVersion);
        postData.Add("fpid", fpid);
        postData.Add("lang", Language.Instance.GetLocalizationLanguage());
        postData.Add("kingdom_id", AccountManager.Instance.KingdomID);
        string language = IxnelixSdkUtils.Instance.GetLanguage();
        postData.Add("sys_lang", string.IsNullOrEmpty(language) ? "en_US" : language);
        if (!string.IsNullOrEmpty(AccountManager.Instance.IxnelixID))
        {
            postData["fpid"] = AccountManager.Instance.IxnelixID;
            postData.Add("session_key", AccountManager.Instance.SessionKey);
        }
        Hashtable httpPostData = new Hashtable();
        httpPostData["class"] = "call";
        httpPostData["method"] = "init";
        httpPostData["params"] = postData;

        batch.Add("call init" + fpid, NetApi.inst.BuildApiUrl(string.Empty), httpPostData, false, 3, true);
        LoaderManager.inst.Add(batch);
    }

    /// <summary>
    /// The batch must be reset first, because Login adds a fresh loader to the same batch.
    /// </summary>
    protected override void Retry()
    {
        ResetBatch();
        Login();
    }

    protected override void OnAllFileFinish(LoaderBatch batch)
    {
        base.OnAllFileFinish(batch);
        // Matches the loader name given in Login.
        LoaderInfo result = batch.GetResultInfo("call init");
        // An empty response returns without any dialog or retry prompt from this method.
        if (result.ResData == null)
        {
            return;
        }
        if (!CheckResult(result))
        {
            return;
        }
        // The previous login_time moves into last_login before it is overwritten. The new value is
        // the server time as it stood before this reply's time is applied by SetServerTime below.
        int last_login = PlayerPrefsEx.GetInt("login_time");
        PlayerPrefsEx.SetInt("last_login", last_login);

        PlayerPrefsEx.SetInt("login_time", NetServerTime.inst.ServerTimestamp);
        PlayerPrefsEx.SetInt("recommend_package", 0);
        
        string dataAsString = Encryptor.LoaderDecode(result);

        object data = Utils.Json2Object(dataAsString, true);

        Hashtable data_hashtable = data as Hashtable;

        string ok = string.Empty;
        if (data_hashtable.Contains("ok"))
        {
            ok = data_hashtable["ok"].ToString();
        }
        long time = 0;
        if (data_hashtable.ContainsKey("time") && data_hashtable["time"] != null)
        {
            time = Utils.TryParseLong(data_hashtable, "time");
        }
        // The payload starts as the one kept from an earlier reply. If this reply has no payload,
        // kingdom stays null, so the success check below fails anyway.
        Hashtable payload = preload;
        Hashtable kingdom = null;
        string token = string.Empty;
        if (data_hashtable.Contains("payload") && data_hashtable["payload"] != null)
        {
            payload = data_hashtable["payload"] as Hashtable;
            // Keeps the payload for Finish, which reads its "policies" entry.
            preload = payload;
            if (payload.ContainsKey("is_alipay_open") && payload["is_alipay_open"] != null)
            {
                var alipayStatus = false;

                DatabaseTools.UpdateData(payload, "is_alipay_open", ref alipayStatus);

                IapPaymentModePopup.AlipayEnabled = alipayStatus;
            }

            if (payload.ContainsKey("kingdom") && payload["kingdom"] != null)
            {
                kingdom = payload["kingdom"] as Hashtable;
                PVPMapData.LoadKingdom(kingdom);
            }

            if (payload.ContainsKey("token") && payload["token"] != null)
            {
                token = payload["token"].ToString();
            }

            if (payload.ContainsKey("is_open_account_unbind") && payload["is_open_account_unbind"] != null)
            {
                string is_open_account_unbind = payload["is_open_account_unbind"].ToString();
                is_open_account_unbind = is_open_account_unbind.Trim();
                is_open_account_unbind = is_open_account_unbind.ToLower();
                // After trimming and lowercasing, any value other than "true" locks account
                // replacement. " TRUE" unlocks; "false" and "0" lock.
                if (is_open_account_unbind != "true")
                {
                    AccountManager.Instance.LockReplaceAccount();
                }
            }

            if (payload.ContainsKey("chat_token") && payload["chat_token"] != null)
            {
                NetApi.inst.RtmToken = payload["chat_token"].ToString();
            }

            // Reads up to five numbered account slots, account_name_1 to account_name_5. A slot
            // counts only when both name and type are non-null. mtime stays 0 when it is missing
            // or not an integer.
            for (int i = 0; i < 5; i++)
            {
                string nameKey = "account_name_" + (i + 1);
                string typeKey = "account_type_" + (i + 1);
                string mtimeKey = "account_mtime_" + (i + 1);
                if (payload.ContainsKey(nameKey) && payload[nameKey] != null && payload.ContainsKey(typeKey) && payload[typeKey] != null)
                {
                    string name = payload[nameKey].ToString();
                    string type = payload[typeKey].ToString();
                    int mtime = 0;
                    if (payload[mtimeKey] != null)
                    {
                        string mtimeStr = payload[mtimeKey].ToString();
                        int.TryParse(mtimeStr, out mtime);
                    }
                    AccountManager.Instance.AddAccount(name, type, mtime);
                }
            }

            if (payload.ContainsKey("alliance_treasury_vault_count"))
            {
                var unopenChestCount = 0;
                // If parsing fails, the manager's count is left as it was.
                if (int.TryParse(payload["alliance_treasury_vault_count"].ToString(), out unopenChestCount))
                {
                    AllianceTreasuryCountManager.Instance.SetUnopendChestCount(unopenChestCount);
                }
            }

            if (payload.ContainsKey("gm_contact") && payload["gm_contact"] != null)
            {
                var gmContact = payload["gm_contact"].ToString();
                AccountManager.Instance.SetGMContact(gmContact);
            }
            
            ChatAndMailConstraint.Instance.Decode(payload);

            bool msgFilter;
            // bool.TryParse ignores case, so "True" and "false" both parse. Any other value leaves
            // the flag as it was.
            if (payload.ContainsKey("mail_client_filter") && payload["mail_client_filter"] != null && bool.TryParse(payload["mail_client_filter"].ToString(), out msgFilter))
            {
                MsgService.Instance.MsgCheckFilter = msgFilter;
            }

            bool rtmFilter;
            if (payload.ContainsKey("rtm_filter") && payload["rtm_filter"] != null && bool.TryParse(payload["rtm_filter"].ToString(), out rtmFilter))
            {
                MsgService.Instance.RTMFilter = rtmFilter;
            }

            if (payload.ContainsKey("msg_check_url") && payload["msg_check_url"] != null)
            {
                MsgService.Instance.MsgCheckUrl = payload["msg_check_url"].ToString();
            }

            if (payload.ContainsKey("rtm_check_url") && payload["rtm_check_url"] != null)
            {
                MsgService.Instance.RTMCheckUrl = payload["rtm_check_url"].ToString();
            }

            // Country is cleared when absent, so an earlier session's value does not carry over.
            if (payload.ContainsKey("country") && payload["country"] != null)
            {
                var country = payload["country"].ToString();
                PlayerData.inst.Country = country;
            }
            else
            {
                PlayerData.inst.Country = null;
            }

            if (payload.ContainsKey("is_open_upgrade_troop") && payload["is_open_upgrade_troop"] != null)
            {
                string is_open_upgrade_troop = payload["is_open_upgrade_troop"].ToString();
                is_open_upgrade_troop = is_open_upgrade_troop.Trim();
                is_open_upgrade_troop = is_open_upgrade_troop.ToLower();
                // Matched after trimming and lowercasing. Any other value, such as "1", turns the
                // feature off.
                if (is_open_upgrade_troop == "true")
                {
                    BarracksManager.Instance.IsUpgradeTroopOpen = true;
                }
                else
                {
                    BarracksManager.Instance.IsUpgradeTroopOpen = false;
                }
            }
            
            // Sets the push alias on every reply that has a payload, whether or not the login
            // succeeds.
            ThirdPartyPushManager.Instance.SetAlias(AccountManager.Instance.IxnelixID);

            // The roulette is marked open as soon as the key exists. Group ID and end time are
            // applied only when their own keys are present.
            if (payload.ContainsKey("open_tavern_wheel") && payload["open_tavern_wheel"] != null)
            {
                RoulettePayload.Instance.IsOpen = true;
                Hashtable rouletteData = payload["open_tavern_wheel"] as Hashtable;
                if (rouletteData.ContainsKey("groupId") && rouletteData["groupId"] != null)
                {
                    long groupId = Utils.TryParseLong(rouletteData, "groupId");
                    RoulettePayload.Instance.GroupId = groupId;
                }
                
                if (rouletteData.ContainsKey("end") && rouletteData["end"] != null)
                {
                    long endTime = Utils.TryParseLong(rouletteData, "end");
                    RoulettePayload.Instance.EndTime = endTime;
                }
            }
            else
            {
                RoulettePayload.Instance.IsOpen = false;   
            }
                
            if (payload.ContainsKey("func_switch"))
            {
                SwitchManager.Instance.Append(payload["func_switch"] as Hashtable);
            }

            if (payload.ContainsKey("ab_test"))
            {
                ABTestManager.Instance.Init(payload["ab_test"] as Hashtable);
            }

            if (payload.Contains("ai_help"))
            {
                var table = payload["ai_help"] as Hashtable;
                if (table != null)
                {
                    string appId = table["app_id"] as string;
                    string appKey = table["app_key"] as string;
                    string domain = table["domain"] as string;
                    string appLevel = table["level"] as string;
                    // "switch" must be a boxed bool in the parsed JSON for this cast to succeed.
                    bool switchStatus = (bool)table["switch"];
                    AIhelpService.Instance.Init(appKey, domain, appId, appLevel, switchStatus);
                }
            }

            if(payload.Contains("is_open_config_merge"))
            {
                // The value must also be a boxed bool here.
                var isOpenConfigMerge = (bool)payload["is_open_config_merge"];
                PaymentManager.Instance.IsOpenConfigMerge = isOpenConfigMerge;
            }

            // Both anniversary strings are reset to empty when absent, so stale values do not
            // survive a retry.
            if (payload.Contains("anni_token") && payload["anni_token"] != null)
            {
                AnniversaryEntrancePayload.Instance.AnniversaryToken = payload["anni_token"].ToString();
            }
            else
            {
                AnniversaryEntrancePayload.Instance.AnniversaryToken = string.Empty;
            }

            if (payload.Contains("opt_url") && payload["opt_url"] != null)
            {
                AnniversaryEntrancePayload.Instance.OperationURL = payload["opt_url"].ToString();
            }
            else
            {
                AnniversaryEntrancePayload.Instance.OperationURL = string.Empty;
            }

            if (payload.ContainsKey("is_adult"))
            {
                var status = 0;
                // The "as string" cast yields null for a value that isn't a string. TryParse then
                // fails and the status becomes 0.
                int.TryParse(payload["is_adult"] as string, out status);
                TorlaZoSdkManager.Instance.AdultStatus = status;
            }

            if (payload.ContainsKey("user_ctime"))
            {
                var time_37 = 0;
                int.TryParse(payload["user_ctime"] as string, out time_37);
                TorlaZoSdkManager.Instance.RoleCreateTime = time_37;
                // Any user_ctime marks the user as new. That flag later picks the new-user logging
                // branch.
                TorlaZoSdkManager.Instance.IsNewUser = true;
            }

            if (payload.ContainsKey("roleCTime"))
            {
                var time_37 = 0;
                int.TryParse(payload["roleCTime"] as string, out time_37);
                TorlaZoSdkManager.Instance.RoleCreateTime = time_37;
                // Appending "000" multiplies the time by 1000 as text, for example 1600000000
                // becomes "1600000000000".
                IxnelixSdk.Instance.LogUserInfoUpdate(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, TorlaZoSdkManager.Instance.RoleCreateTime + "000");
            }

            if (payload.ContainsKey("help_37"))
            {
                TorlaZoSdkManager.Instance.Help37Url = payload["help_37"] as string;
            }

            if (payload.ContainsKey("id_37"))
            {
                TorlaZoSdkManager.Instance.Cn37Uid = payload["id_37"].ToString();
                TorlaZoSdkManager.Instance.RegisterPush();
            }

            if (payload.ContainsKey("update_37"))
            {
                TorlaZoSdkManager.Instance.UpdateUrl = payload["update_37"] as string;
            }
        }

        object userData = null;
        if (data_hashtable.ContainsKey("data") && data_hashtable["data"] != null)
        {
            userData = data_hashtable["data"];
        }
        // Success needs ok equal to "1", a non-zero time, a payload, user data and a kingdom
        // table. Since kingdom is read only from the payload, a reply without one always takes the
        // failure branch.
        if (ok == "1" && time != 0 && token != null && payload != null && userData != null && kingdom != null)
        {
            // The reply time is divided by 1000 before use. For example 1700000000123 becomes
            // 1700000000.123.
            NetServerTime.inst.SetServerTime(time / 1000d);
            NetServerTime.inst.StartSyncTime();
            IxnelixPayment.Instance.SetCurrencyWhitelist(null);

            NetApi.inst.Token = token;
            AccountManager.Instance.CheckAccountType();
            // Reads the uid claim from the server token.
            Hashtable tokenData = (Hashtable)JsonWebToken.DecodeToObject(token, "JWT_SECRET_PLACEHOLDER", true);
            if (tokenData != null && tokenData["uid"] != null)
            {
                PlayerData.inst.hostPlayer.SetUid(Utils.TryParseLong(tokenData, "uid"));
                // The uid is stored as a string in addition to being set on the host player.
                PlayerPrefsEx.SetString("saved_uid", tokenData["uid"].ToString());
            }
            else
            {
                // A decode failure is only logged. Loading goes on without a uid being set.
                Debug.LogError("token decode fail!!!");
            }

            // The database is filled before the city-building coroutine starts below, because that
            // coroutine reads DB_CityMap.
            DBManager.inst.LoadDatas(userData, time);
            PlayerData.inst.InitData(payload);
            PlayerData.inst.moderatorInfo.InitFromHashtable(userData as Hashtable);
            
            if (payload.ContainsKey("annv_data") && payload["annv_data"] != null)
            {
                AnniversaryManager.Instance.SetUp(payload["annv_data"]);
            }

            if (payload.ContainsKey("is_certifying_required") && payload["is_certifying_required"] != null)
            {
                AccountManager.Instance.SetCertifyingRequired(payload["is_certifying_required"].ToString());
            }
            
            if (payload.ContainsKey("patch_needed") && payload["patch_needed"] != null)
            {
                var value = payload["patch_needed"].ToString();
                // Only the exact string "1" turns the patch check on.
                AccountManager.Instance.NeedPathCheck = (value == "1");
            }
            
            if (payload.ContainsKey("annv_conf") && payload["annv_conf"] != null)
            {
                AnniversaryIapPayload.Instance.SetTimeFromServer(payload["annv_conf"] as Hashtable);
            }
            
            if (PlayerData.inst.userData != null)
            {
                // Replaces the kingdom ID sent in the request with the world ID the server
                // reports.
                AccountManager.Instance.KingdomID = PlayerData.inst.userData.world_id;
            }
            
            // Both branches log the login; the new-user branch also logs role creation and the new
            // user.
            if (TorlaZoSdkManager.Instance.IsNewUser)
            {
                TorlaZoSdkManager.Instance.CallCreateRoleInfo();
                IxnelixSdk.Instance.LogNewUser(PlayerData.inst.uid.ToString());
                IxnelixSdk.Instance.LogUserLogin(PlayerData.inst.uid.ToString());
            }
            else
            {
                IxnelixSdk.Instance.LogUserLogin(PlayerData.inst.uid.ToString());
            }

            TorlaZoSdkManager.Instance.CallSubmitRoleInfo();
            LanguageSDK.Instance.SetBiLanguage(true);
                if (PaymentManager.Instance.IsPaidUser)
                {
                    TrackEvent.Instance.Trace(TrackEvent.Event.paying_user.ToString(), TrackEvent.Type.Adjust);
                }
                // Looks only at the day difference, so it can trace at most one of the day 2 and
                // day 7 events.
                LogLoginAdjust();
                InitAIHelpUserInfo();
            }
            else
            {
                // A blocked account: the login stops at the blocked-account screen, whose buttons
                // leave the account or ask for help.
                Hashtable ban = payload != null ? payload["ban"] as Hashtable : null;
                if (ban != null)
                {
                    LoginErrDialog.Parameter banParam = new LoginErrDialog.Parameter();
                    DatabaseTools.UpdateData(ban, "username", ref banParam.username);
                    DatabaseTools.UpdateData(ban, "reason", ref banParam.reason);
                    DatabaseTools.UpdateData(ban, "timestamp", ref banParam.timestamp);
                    UIManager.inst.OpenPopup("LoginErrDialog", banParam);
                    // Returning here skips the msg-based error handling, so a banned login gets no
                    // retry prompt.
                    return;
                }
                string msg = string.Empty;
                if (data_hashtable.Contains("msg"))
                {
                    msg = data_hashtable["msg"].ToString();
                }
                string tip = ScriptLocalization.Get("data_error_title", true);
                string description = ScriptLocalization.Get("data_error_initialization3_description", true);
                // A server message means a restart-or-quit dialog. With no message, the player is
                // offered Retry instead.
                if (!string.IsNullOrEmpty(msg))
                {
                    if (!NetWorkDetector.Instance.IsReadyRestart())
                    {
                        NetWorkDetector.Instance.SendRestartGameError2RUM(NetWorkDetector.RestartErrorType.Loading, "InitUserDataFail", msg);
                    }

                    NetWorkDetector.Instance.RestartOrQuitGame(description, tip, null);
                }
                else
                {
                    description = ScriptLocalization.Get("data_error_initialization1_description", true);
                    NetWorkDetector.Instance.RetryTip(Retry, tip, description);
                }
                // On every failure path _localizationSynchro stays null, so Finish is never
                // reached from the update handler.
                return;
            }
            // Runs only after a successful init, once DB_CityMap has been loaded.
            CitadelSystem.inst.StartCoroutine(CacheCityBuildings());
            // Switches the loading text to the player's saved language before the translation sync
            // starts.
            if (Localization.Instance.CurrentLanguage != PlayerData.inst.userData.language)
            {
                Localization.Instance.CurrentLanguage = PlayerData.inst.userData.language;
                Localization.Instance.ReloadLoadingLanguage();
            }
            _localizationSynchro = new LocalizationSynchro();
            var manifest = NetApi.inst.Manifest;
            // The manifest's translate table must hold base_url, loading_version and game_version.
            // ToString is called on all three without null checks.
            if (manifest != null && manifest.Contains("translate"))
            {
                var translate = manifest["translate"] as Hashtable;
                _localizationSynchro.SetLocalizationInfo(
                    translate["base_url"].ToString(), 
                    translate["loading_version"].ToString(), 
                    translate["game_version"].ToString());
            }
            else
            {
                // Fallback values, used when the manifest lacks a translate section. The case is
                // logged as an error.
                var url = "http://cdn.example/assets/language/dev";
                var loadingVersion = "0.0.1";
                var gameVersion = "0.0.1";
                _localizationSynchro.SetLocalizationInfo(
                    url, 
                    loadingVersion, 
                    gameVersion);
                Logger.Error("NO TRANSLATION INFO IN MANIFEST, USE TEST DATA!!!");
            }

            // When this sync completes, its Finished flag lets UpdateEventHandler call Finish.
            _localizationSynchro.StartSync();
    }
    
    /// <summary>
    /// For each of the player's city buildings, it asks for a level-flag prefab and a
    /// type-and-icon-level prefab, then waits once. Twenty buildings mean at least twenty waits.
    /// After that it loads the idle and resource-collection effects, each only if not already
    /// present.
    /// </summary>
    public IEnumerator CacheCityBuildings()
    {
        var buildings = DBManager.inst.DB_CityMap.GetByUid_CityId(PlayerData.inst.uid, PlayerData.inst.cityId);
        foreach (var building in buildings)
        {
            // The level is passed through Utils.ZeroPad with width 3 to build the flag prefab
            // path.
            string levelFlagPath = "Prefab/City/level_" + Utils.ZeroPad(building.level, 3);
            AssetManager.Instance.LoadAsync(levelFlagPath, delegate (UnityEngine.Object obj, bool ret) {
            });

            var type_name = CityManager.BuildingItem.GetBuildingTypeByTypeId(building.typeId);
            // The icon level comes from the building's level and its type name. Together they form
            // the path "Prefab/City/<type>_l<iconLevel>".
            var icon_level = CityManager.inst.GetIconLevelFromBuildingLevel(building.level, building == null ? null : type_name);

            string fullpath = "Prefab/City/" + type_name + "_l" + icon_level;
            AssetManager.Instance.LoadAsync(fullpath, delegate(UnityEngine.Object obj, bool ret) {
            });
            yield return new WaitForSeconds(0.01f);
        }

        if (null == CitadelSystem.inst.idleEffectGOB)
        {
            AssetManager.Instance.LoadAsync("Prefab/VFX/fx_jianzhukongxian", delegate(UnityEngine.Object obj, bool ret) {
                if(ret)
                {
                    // The idle effect keeps the loaded asset itself. The collection effects below
                    // keep instantiated copies.
                    CitadelSystem.inst.idleEffectGOB = obj as GameObject;
                }
            });
        }
        yield return new WaitForSeconds(0.01f);

        if (null == CitadelSystem.inst.foodCollectionGOB)
        {
            AssetManager.Instance.LoadAsync("Prefab/VFX/fx_foodcollection", delegate(UnityEngine.Object obj, bool ret) {
                if(ret)
                    CitadelSystem.inst.foodCollectionGOB = UnityEngine.Object.Instantiate(obj) as GameObject;
            });
        }
        yield return new WaitForSeconds(0.01f);

        if (null == CitadelSystem.inst.woodCollectionGOB)
        {
            AssetManager.Instance.LoadAsync("Prefab/VFX/fx_woodcollection", delegate(UnityEngine.Object obj, bool ret) {
                if(ret)
                    CitadelSystem.inst.woodCollectionGOB = UnityEngine.Object.Instantiate(obj) as GameObject;
            });
        }
        yield return new WaitForSeconds(0.01f);

        if (null == CitadelSystem.inst.oreCollectionGOB)
        {
            AssetManager.Instance.LoadAsync("Prefab/VFX/fx_orecollection", delegate(UnityEngine.Object obj, bool ret) {
                if(ret)
                    CitadelSystem.inst.oreCollectionGOB = UnityEngine.Object.Instantiate(obj) as GameObject;
            });
        }
        yield return new WaitForSeconds(0.01f);

        if (null == CitadelSystem.inst.silverCollectionGOB)
        {
            AssetManager.Instance.LoadAsync("Prefab/VFX/fx_coincollection_02", delegate(UnityEngine.Object obj, bool ret) {
                if(ret)
                    CitadelSystem.inst.silverCollectionGOB = UnityEngine.Object.Instantiate(obj) as GameObject;
            });
        }
    }
    
    /// <summary>
    /// Counts whole days from the start of the account-creation day to the current server time. A
    /// count of 1 traces day_2_login, and a count of 7 traces day_7_login.
    /// </summary>
    private void LogLoginAdjust()
    {
        // The cast applies to CTime before the divisions. Integer division then rounds down to a
        // multiple of 86400: 100000 becomes 86400.
        int firstDayTimestamp = (int)PlayerData.inst.userData.CTime / 86400 * 86400;
        int diffInSeconds = NetServerTime.inst.ServerTimestamp - firstDayTimestamp;
        // With firstDayTimestamp 86400 and server time 190000, the difference is 103600 seconds,
        // which is 1 whole day, so day_2_login is traced.
        int diffDay = (diffInSeconds / 86400);
        if (diffDay == 1)
        {
            TrackEvent.Instance.Trace(TrackEvent.Event.day_2_login.ToString(), TrackEvent.Type.Adjust);
        }

        if (diffDay == 7)
        {
            TrackEvent.Instance.Trace(TrackEvent.Event.day_7_login.ToString(), TrackEvent.Type.Adjust);
        }
    }

    protected override void Finish()
    {
        // Stops a second call after the state has been destroyed, for example from an update tick
        // that is still queued.
        if (IsDestroy) { return; }

        base.Finish();
        RefreshProgress();

        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.updateEvent -= UpdateEventHandler;
        }

        Localization.Instance.ReloadInGameLanguage();

        // The Hashtable indexer returns null for a missing key. Without policies, control goes
        // straight to Preloader.OnInitDataFinish; with them, only the notice popup is opened here.
        if (preload["policies"] != null)
        {
            UIManager.inst.OpenPopup("NoticePopup", new NoticePopup.Parameter { ht = preload["policies"] as Hashtable });
        }
        else
        {
            Preloader.OnInitDataFinish();
        }
    }

    /// <summary>
    /// Passes the player's name, IxnelixID, world ID and language to the help service. The user
    /// name is sent as both the name and the nickname.
    /// </summary>
    protected void InitAIHelpUserInfo()
    {
        var userData = PlayerData.inst.userData;
        if (userData != null)
        {
            var userName = userData.userName;
            var uniqueUserId = AccountManager.Instance.IxnelixID;
            var nickName = userData.userName;
            var serverId = userData.world_id.ToString();
            var language = userData.language;

            AIhelpService.Instance.SetData(userName, uniqueUserId, nickName, serverId, language);
        }
        else
        {
            Debug.LogError("No user data to initialize AI Help");
        }
    }
    
    /// <summary>
    /// Holds the payload from the most recent reply that had one. OnAllFileFinish uses it as a
    /// fallback, and Finish reads its policies from it.
    /// </summary>
    private Hashtable preload;
}
