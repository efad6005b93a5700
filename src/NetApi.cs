/*
 * Holds the client's networking state as a singleton created on first use. It builds server and
 * CDN URLs, holds the manifest the server sends and the values read from it, and supplies request
 * headers and push-connection settings. The API base URL starts as a default, and
 * BuildFinalServerURL replaces it: it prefers a server IP saved in player prefs and otherwise
 * picks a domain from the system language. Once Manifest is set, most getters read it on demand,
 * and several keep their first non-empty result in a field; Dispose clears some of those. Asset
 * URLs pair the manifest's CDN list with a CDN index that NextCDN and ReBuildAssetUrl move forward
 * on failure.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NetApi
{
    /// <summary>
    /// The numbers matter because State casts a parsed integer straight to this enum. None (999)
    /// means "not read yet", and State only re-reads the manifest while the field still holds it.
    /// </summary>
    public enum AppVersioState
    {
        Normal = 1,
        Update = 0,
        NotSupported = -1,
        None = 999,
    }

    public enum OfficialUpdateState
    {
        Close = 0,
        Normal = 1,
        Open = 2,
    }

    public enum RTMSTATE
    {
        None = 0,
        InConnection = 1,
        DispatchError = 2,
        ConnectionSuccess = 3,
        ConnectionFail = 4,
        InAuth = 5,
        AuthFail = 6,
        Success = 7,
    }

    public const string DATA_RETURN_PARAM = "ret";

    public const string ServerUrlField = "ServerURL";
    public const string ServerToolUrlFiled = "ServerToolURL";

    public static string DefaultServerURL = "http://api-us.game.example/api/";
    public static string DefaultToolServerURL = "http://master.tools.example:8080/";

    /// <summary>
    /// PlayerPrefsEx key. Its value holds one or more addresses joined by '|', and Server_Ip reads
    /// it.
    /// </summary>
    public const string SERVER_IP = "server_ip";
    /// <summary>
    /// When true, RandomUrl adds a changing query key to every URL it returns.
    /// </summary>
    private bool UseRandomUrl;
    private string _token;
    private string _rtmToken;
    private string _assetform;
    //运营参数.
    private Hashtable _manifest;
    //headers and tables.
    private Dictionary<string, string> _headers;
    private Dictionary<string, string> _encryptHeaders;
    private Dictionary<string, string> _configHeaders;
    //client and server sequnce.
    private int _seqNum;
    //bandle info.
    private string _bundlesVersion;

    private string _bundlesVersionR;
    private string _bundlesVersionG;
    private string _configFilesVersion;
    private string _upgradeUrl;

    private static NetApi _instance;

    private bool _inited;

    //CDN 备份的url
    private string _rootUrl;
    /// <summary>
    /// Index into AssetsAddrs used for config and bundle URLs. It starts at 0, and NextCDN keeps it
    /// below the list's count.
    /// </summary>
    private int _cdnIndex;

    //APP VERSOIN status.
    private AppVersioState _state = AppVersioState.None;

    //Push System Status
    private RTMSTATE _RTM_Status;

    //apple store official status
    private OfficialUpdateState _needOfficialUpdate;
    private string _officialUpgradeUrl;
    private object _hotfixBundleContent;
    private object _hotfixAssetContent;
    //adjust.
    private string _adjustTracker = string.Empty;

    //csp 服务器地址
    private string _server_ip = null;

    /// <summary>
    /// These are exact, case-sensitive matches against the system language. MatchCN uses only this
    /// list, while MatchRU uses its list only for values without a hyphen.
    /// </summary>
    private List<string> CN_Languages = new List<string>() { "zh-CN", "zh-Hans", "zh-Hans-CN" };
    private List<string> RU_Languages = new List<string>() { "ru", "ru_RU", "RU", "ru-RU" };

    private string _rtmError = string.Empty;
    private string _rtmNodeHost = string.Empty;

    private string _PZTest = "0";

    /// <summary>
    /// Init only clears _inited. No manifest, token or URL is set here, so callers must fill those
    /// in before using members that read the manifest.
    /// </summary>
    public static NetApi inst
    {
        get
        {
            if (_instance == null)
            {
                _instance = new NetApi();
                _instance.Init();
            }
            return _instance;
        }
    }

    public string AdjustTracker
    {
        get
        {
            return _adjustTracker;
        }
        set
        {
            _adjustTracker = value;
        }
    }

    public void Init()
    {
        _inited = false;
    }

    /// <summary>
    /// Dispose this instance.
    /// </summary>
    public void Dispose()
    {
        // Clears the cached version strings, the app state and the picked server IP. The lazy
        // getters then read them again from the manifest, and Server_Ip picks an address again.
        // The manifest, tokens, headers, official URL and hotfix contents keep their values.
        _adjustTracker = string.Empty;
        _inited = false;
        _bundlesVersion = null;
        _bundlesVersionR = null;
        _bundlesVersionG = null;
        _configFilesVersion = null;
        _upgradeUrl = null;
        _state = AppVersioState.None;
        _RTM_Status = RTMSTATE.None;
        _server_ip = null;
        _PZTest = null;
    }

    /// <summary>
    /// Return current URL
    /// </summary>
    public static string GetCurrentUrl()
    {
        return DefaultServerURL;
    }

    public static string GetCurrentToolUrl()
    {
        return DefaultToolServerURL;
    }

    public string GetRootUrl()
    {
        return GetCurrentUrl();
    }

    /// <summary>
    /// The base comes from the static DefaultServerURL. URLs built before BuildFinalServerURL runs
    /// therefore point at the default server.
    /// </summary>
    public string BuildApiUrl(string uri = "")
    {
        string url = String.Format("{0}/{1}", GetRootUrl(), uri);

        return RandomUrl(url);
    }

    /// <summary>
    /// A null or empty domain falls back to GetServerDomain's language-based choice. Either way
    /// '/api/' is appended.
    /// </summary>
    public string BuildDefaultServerURL(string domain = null)
    {
        if (string.IsNullOrEmpty(domain))
        {
            return GetServerDomain() + "/api/";
        }
        else
        {
            return domain + "/api/";
        }
    }

    public void BuildFinalServerURL()
    {
        // Server_Ip's value is used exactly as stored, with nothing appended. For example, a
        // stored "a|b" makes the base "a" or "b". When it returns null, BuildDefaultServerURL
        // builds the base instead.
        DefaultServerURL = Server_Ip;
        if (DefaultServerURL == null)
        {
            DefaultServerURL = BuildDefaultServerURL();
        }
    }

    /// <summary>
    /// Gets the server domain.
    /// </summary>
    /// <returns>The server domain.</returns>
    private string GetServerDomain()
    {
        // The package check comes before any language check, so that package uses its own domain
        // whatever the system language is. After it, Chinese is checked before Russian, and the
        // last branch is the default.
        if (CustomDefine.IsTorlaZoPackage())
        {
            return "http://api-cn.game.example:8000";
        }
        else
        {
            if (MatchCN())
            {
                return "http://cn-gs.game.example";
            }
            else
            {
                if (MatchRU())
                {
                    // 俄语服务器
                    return "http://global-rus.game.example";
                }
                else
                {
                    return "http://api-us.game.example";
                }
            }
        }
    }

    /// <summary>
    /// 语言环境是zh-CN或者zh-Hans或者zh-Hans-CN
    /// </summary>
    /// <returns></returns>
    public bool MatchCN()
    {
        // Only exact entries match: "zh-Hans-CN" matches, while "zh" or "zh-Hans-HK" does not.
        string language = NativeManager.inst.SysLanguage;

        return CN_Languages.Contains(language);
    }

    /// <summary>
    /// 匹配俄罗斯语言
    /// </summary>
    /// <returns></returns>
    public bool MatchRU()
    {
        string language = NativeManager.inst.SysLanguage;

        // A hyphenated language matches when either its first or second part is "ru", ignoring
        // case. For example, "en-RU" splits into "en" and "RU", and the second part lowers to
        // "ru", giving true. A value without a hyphen, such as "ru_RU", falls through to the exact
        // list.
        if (!string.IsNullOrEmpty(language))
        {
            string[] splittedLanguages = null;
            splittedLanguages = language.Split(new char[] { '-' });
            if ((splittedLanguages != null) && (splittedLanguages.Length > 1))
            {
                string firstLanguage = splittedLanguages[0];
                firstLanguage = firstLanguage.ToLower();

                string secondLanguage = splittedLanguages[1];
                secondLanguage = secondLanguage.ToLower();

                if (secondLanguage == "ru")
                {
                    return true;
                }
                return (firstLanguage == "ru");
            }
            return RU_Languages.Contains(language);
        }
        return false;
    }

    public string BuildConfigUrl(string fileName)
    {
        // The result has the form cdn/assets/config/version/encoded name, with the CDN at the
        // current index. It needs a loaded manifest with a 'cdn' list, because indexing a null
        // AssetsAddrs throws.
        string url = string.Format("{0}/{1}/{2}/{3}/{4}", AssetsAddrs[Index], "assets", "config", ConfigFilesVersion, UrlEncode(fileName));

        return RandomUrl(url);
    }

    public string BuildAssetLocalServerUrl(string fileName)
    {
        // This uses the second CDN entry whatever _cdnIndex is, so the manifest's cdn list must
        // have at least two entries.
        string url = string.Format("{0}/{1}/{2}/{3}/{4}/{5}", AssetsAddrs[1], "assets", "bundle", BundlesVersion, AssetForm, UrlEncode(fileName));

        return RandomUrl(url);
    }

    private int Index { get { return _cdnIndex; } }

    /// <summary>
    /// The index wraps round: with three CDN entries it goes 0, 1, 2, 0. Without a manifest or cdn
    /// list nothing changes.
    /// </summary>
    public void NextCDN()
    {
        if (AssetsAddrs != null)
        {
            if ((_cdnIndex + 1) >= AssetsAddrs.Count)
            {
                _cdnIndex = 0;
            }
            else
            {
                _cdnIndex++;
            }
        }
    }

    public string BuildVerificationImageUrl(string fileName)
    {
        // This always uses the first CDN entry, so moving through the CDNs with NextCDN does not
        // change these URLs.
        string url = string.Format("{0}/{1}/{2}/{3}", AssetsAddrs[0], "assets", "questions", UrlEncode(fileName));
        return RandomUrl(url);
    }

    public string BuildLocalUrl(string fileName)
    {
        return String.Format("file:///{0}/{1}", AssetConfig.localPath, fileName);
    }

    public string BuildLocalPath(string fileName)
    {
        return String.Format("{0}/{1}", AssetConfig.localPath, fileName);
    }

    public string BuildLocalBundleUrl(string fileName)
    {
        return String.Format("file:///{0}/{1}", AssetConfig.BundleCacheDir, fileName);
    }

    public string BuildLocalBundlePath(string fileName)
    {
        return String.Format("{0}/{1}", AssetConfig.BundleCacheDir, fileName);
    }

    /// <summary>
    /// 构建streaming_assets路径
    /// 这个路径网络加载和File方式访问都不需要file:///
    /// </summary>
    public string BuildStreamingAssetsPath( string fileName)
    {
        return String.Format("{0}/{1}",  Application.streamingAssetsPath, fileName);
    }

    public string BuildStreamingAssetsCacheUrl( string fileName)
    {
        string Surl =null;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Surl = String.Format("{0}/{1}", BuildConfig.BUNDLE_CACHE_FOLDER, fileName);
        }
        else
        {
            Surl = String.Format("file:///{0}/{1}",  BuildConfig.BUNDLE_CACHE_FOLDER, fileName);
        }
        return Surl;
    }
    /// <summary>
    /// Follows the same platform rule as BuildStreamingAssetsCacheUrl, but for the config cache
    /// folder.
    /// </summary>
    public string BuildStreamingConfigCacheUrl( string fileName)
    {
        string Surl = null;
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Surl = String.Format("{0}/{1}", BuildConfig.CONFIG_CACHE_FOLDER, fileName);
        }
        else
        {
            Surl = String.Format("file:///{0}/{1}",  BuildConfig.CONFIG_CACHE_FOLDER, fileName);
        }
        return Surl;
    }

    public string BuildStreamingAssetsCachePath( string fileName)
    {
        string Surl = String.Format("{0}/{1}",  BuildConfig.BUNDLE_CACHE_FOLDER, fileName);
        return Surl;
    }

    public string BuildBundleUrlByVersion(string fileName, string bundleVersion)
    {
        string url = string.Format("{0}/{1}/{2}/{3}/{4}/{5}", AssetsAddrs[Index], "assets", "bundle", bundleVersion, AssetForm, UrlEncode(fileName));
        return RandomUrl(url);
    }

    public string BuildBundleUrl(string fileName)
    {
        // The version comes per file from VersionManager rather than from the global
        // BundlesVersion, so different bundles can come from different version folders.
        string BundleVersion = VersionManager.Instance.GetBundleVersionHead(fileName);

        string url = string.Format("{0}/{1}/{2}/{3}/{4}/{5}", AssetsAddrs[Index], "assets", "bundle", BundleVersion, AssetForm, UrlEncode(fileName));
        return RandomUrl(url);
    }

    public void Enqueue(string action, Hashtable ht = null, Action<Hashtable, Hashtable> callback = null)
    {
    }

    public string FacebookURL
    {
        get
        {
            return "https://www.facebook.com/example/";
        }
    }

    /// <summary>
    /// 构造新的url
    /// 通过修改网站路由构造
    /// Note: 
    /// Invoke this function only if the caller detects the url is network unreachable.
    /// </summary>
    ///<param name="count">failure count</param>
    public string ReBuildAssetUrl(string url, int count)
    {
        string newUrl = url;


        // Only URLs containing '/assets/' switch CDN. NextCDN moves the index on, and then the
        // text of the previous entry is replaced with the current one. With three entries and
        // index 2, NextCDN wraps to 0, prv becomes -1 and then 2, so entry 2 is swapped for entry
        // 0. If the URL was not built from the previous entry, Replace finds nothing and the URL
        // stays as it was.
        if (url.Contains("/assets/") && AssetsAddrs != null && AssetsAddrs.Count > 0)
        {
            NextCDN();
            newUrl = AssetsAddrs[Index].ToString();
            int prv = Index - 1;
            if (prv < 0)
            {
                prv = AssetsAddrs.Count - 1;
            }
            newUrl = url.Replace(AssetsAddrs[prv].ToString(), AssetsAddrs[Index].ToString());
        }

        return RandomUrl(newUrl);
    }

    public string ReBuildUrl(string url, int count)
    {
        // A count below 1 leaves the URL's host as it is.
        if (count < 1)
            return RandomUrl(url);

        //route addrs.
        int newIndex = 0;
        int oldIndex = 0;

        string newUrl = url;

        // The count picks the route by modulo. With three proxies, count 1 swaps entry 0 for entry
        // 1, and count 3 swaps entry 2 for entry 0, so the URL must have been built from entry
        // (count-1) mod n. API URLs are checked first. A URL with both path parts gets only its
        // proxy swapped unless there is no proxy list.
        if (url.Contains("/api/") && ProxyAddrs != null && ProxyAddrs.Count > 0)
        {
            oldIndex = (count - 1) % ProxyAddrs.Count;
            newIndex = count % ProxyAddrs.Count;
            newUrl = url.Replace(ProxyAddrs[oldIndex].ToString(), ProxyAddrs[newIndex].ToString());
            return RandomUrl(newUrl);
        }

        if (url.Contains("/assets/") && AssetsAddrs != null && AssetsAddrs.Count > 0)
        {
            oldIndex = (count - 1) % AssetsAddrs.Count;
            newIndex = count % AssetsAddrs.Count;
            newUrl = url.Replace(AssetsAddrs[oldIndex].ToString(), AssetsAddrs[newIndex].ToString());
            return RandomUrl(newUrl);
        }

        return RandomUrl(newUrl);
    }

    private string UrlEncode(string str)
    {
        // A null name stays null, and String.Format in the callers renders it as empty text.
        if (str == null) return null;
        return WWW.EscapeURL(str);
    }

    private string RandomUrl(string url)
    {
        //绕开代理.
        if (UseRandomUrl)
        {    // instead of using GetApiVersion.. server time + current time.
            // The key is the server update time followed by a random float. Two builds of the same
            // URL therefore almost never match.
            return string.Format("{0}?key={1}{2}", url, NetServerTime.inst.UpdateTime, UnityEngine.Random.value);
        }
        return url;
    }

    public string Token
    {
        get { return _token; }
        set { _token = value; }
    }

    public string RtmToken
    {
        get { return _rtmToken; }
        set { _rtmToken = value; }
    }

    //运营参数
    public Hashtable Manifest
    {
        get
        {
            return _manifest;
        }
        set
        {
            _manifest = value;
        }
    }

    public int SeqNum
    {
        get
        {
            return _seqNum;
        }
        set
        {
            _seqNum = value;
        }
    }

    public Hashtable MainVersion
    {
        get
        {
            // Returns the manifest's "build" entry. The result is null when that key is missing or
            // its value is not a Hashtable, because the Hashtable indexer gives null for a missing
            // key.
            if (_manifest != null)
                return _manifest["build"] as Hashtable;
            else
                return null;
        }
    }

    public Hashtable PushSystemInfo
    {
        get
        {
            if (_manifest != null && _manifest.ContainsKey("rtm"))
                return _manifest["rtm"] as Hashtable;
            else
                return null;
        }
    }

    /// <summary>
    /// Account Id 项目标识
    /// </summary>
    /// <value>The push system identifier.</value>
    public int PushSystemId
    {
        get
        {
            // project_id must be a string holding an integer. A missing key, a value of another
            // type or text that does not parse all give 10001.
            Hashtable h = PushSystemInfo;
            String val = null;
            if (h != null && h.ContainsKey("project_id"))
            {
                val = h["project_id"] as String;
                int ret;
                if (int.TryParse(val, out ret))
                    return ret;
            }
            return 10001;
        }
    }

    /// <summary>
    /// 主机列表
    /// </summary>
    /// <value>The client hosts.</value>
    public ArrayList PushSystemHosts
    {
        get
        {
            Hashtable h = PushSystemInfo;
            if (h != null && h.ContainsKey("client_hosts"))
                return h["client_hosts"] as ArrayList;
            else
                return null;
        }
    }


    /// <summary>
    /// 节点服务器
    /// </summary>
    /// <value>The client nodes.</value>
    public ArrayList PushSystemNodes
    {
        get
        {
            Hashtable h = PushSystemInfo;
            if (h != null && h.ContainsKey("client_nodes"))
                return h["client_nodes"] as ArrayList;
            else
                return null;
        }
    }

    public string RTM_URL { get; set; }

    public string RTMError { get { return _rtmError; } set { _rtmError = value; } }

    public RTMSTATE RTM_Status { get { return _RTM_Status; } set { _RTM_Status = value; } }

    public string RTMNodeHost { get { return _rtmNodeHost; } set { _rtmNodeHost = value; } }

    public void ResetRTM()
    {
        // Clears only the status and the error. RTM_URL, RTMNodeHost and RtmToken keep their
        // values.
        _RTM_Status = RTMSTATE.None;
        _rtmError = string.Empty;
    }


    public int ConnectTimout
    {
        get
        {
            Hashtable h = PushSystemInfo;
            int ret = 0;
            // A 'connect_timeout' string that parses wins. Otherwise the result is
            // PushSystemTimeout divided by 1000 using integer division. With no rtm settings that
            // is 30000 / 1000 = 30, and a "timeout" of "45500" gives 45.
            if (h != null && h.ContainsKey("connect_timeout") && int.TryParse(h["connect_timeout"] as string, out ret))
            {
                return ret;
            }
            else
            {
                ret = PushSystemTimeout / 1000;
            }
            return ret;
        }
    }

    public int PushSystemTimeout
    {
        get
        {
            Hashtable h = PushSystemInfo;
            int ret = 0;
            // The value must be stored as a string. A number stored as another type fails the 'as
            // string' cast, so 30000 is returned. PushSystemPingTimeout follows the same rule with
            // 25000.
            if (h != null && h.ContainsKey("timeout") && int.TryParse(h["timeout"] as string, out ret))
            {
                return ret;
            }
            else
            {
                return 30000;
            }
        }
    }

    public int PushSystemPingTimeout
    {
        get
        {
            Hashtable h = PushSystemInfo;
            int ret = 0;
            if (h != null && h.ContainsKey("ping") && int.TryParse(h["ping"] as string, out ret))
            {
                return ret;
            }
            else
            {
                return 25000;
            }
        }
    }

    /// <summary>
    /// INFO : _manifest
    /// </summary>
    public string BundlesVersion
    {
        get
        {
            // Read from the manifest's app_ver.bundle_version on first use and kept once it is
            // non-empty. Later manifest changes are not seen until Dispose clears the field.
            // Values that are not strings become text through ToString.
            if (string.IsNullOrEmpty(_bundlesVersion) && _manifest != null && _manifest.ContainsKey("app_ver"))
            {
                Hashtable ht = _manifest["app_ver"] as Hashtable;
                if ((ht != null) && ht.ContainsKey("bundle_version"))
                {
                    if (ht["bundle_version"] != null)
                        _bundlesVersion = ht["bundle_version"].ToString();
                }
            }
            return _bundlesVersion;
        }
    }

    public string BundlesVersionR
    {
        get
        {
            // Follows the same lazy, cached rule as BundlesVersion, but reads bundle_version_r.
            if (string.IsNullOrEmpty(_bundlesVersionR) && _manifest != null && _manifest.ContainsKey("app_ver"))
            {
                Hashtable ht = _manifest["app_ver"] as Hashtable;
                if (ht != null && ht.ContainsKey("bundle_version_r"))
                {
                    if (ht["bundle_version_r"] != null)
                        _bundlesVersionR = ht["bundle_version_r"].ToString();
                }
            }
            return _bundlesVersionR;
        }
    }

    public string BundlesVersionG
    {
        get
        {
            // Follows the same lazy, cached rule as BundlesVersion, but reads bundle_version_g.
            if (string.IsNullOrEmpty(_bundlesVersionG) && _manifest != null && _manifest.ContainsKey("app_ver"))
            {
                Hashtable ht = _manifest["app_ver"] as Hashtable;
                if (ht != null && ht.ContainsKey("bundle_version_g"))
                {
                    if (ht["bundle_version_g"] != null)
                        _bundlesVersionG = ht["bundle_version_g"].ToString();
                }
            }
            return _bundlesVersionG;
        }
    }

    /// <summary>
    /// INFO : _manifest
    /// </summary>
    public string ConfigFilesVersion
    {
        get
        {
            // Kept once it is non-empty, so BuildConfigUrl keeps one config version folder until
            // Dispose.
            if (string.IsNullOrEmpty(_configFilesVersion) && _manifest != null && _manifest.ContainsKey("app_ver"))
            {
                Hashtable ht = _manifest["app_ver"] as Hashtable;
                if ((ht != null) && ht.ContainsKey("config_version"))
                {
                    _configFilesVersion = ht["config_version"].ToString();
                }
            }
            return _configFilesVersion;
        }
    }

    public AppVersioState State
    {
        get
        {
            // Parsed only while the stored state is None, so the first read stays until Dispose.
            // DB.DatabaseTools.UpdateData turns the text into an int that starts at 0, and the int
            // is cast with no range check. For example, "1" gives Normal and "-1" gives
            // NotSupported.
            if (_state == AppVersioState.None && _manifest != null && _manifest.ContainsKey("app_ver"))
            {
                Hashtable ht = _manifest["app_ver"] as Hashtable;
                if (ht != null && ht.ContainsKey("state"))
                {
                    int state = 0;
                    DB.DatabaseTools.UpdateData(ht["state"].ToString(), ref state);
                    _state = (AppVersioState)state;
                }
            }
            return _state;
        }
    }

    public OfficialUpdateState NeedOfficialUpdate
    {
        get
        {
            // Unlike the cached getters, this reads "update" again on every call while the key
            // exists. Text that does not parse leaves 0, which is Close, and "2" gives Open.
            // Without the key the last stored value is returned, and before any read that is
            // Close.
            if (_manifest != null && _manifest.ContainsKey("update"))
            {
                int state = 0;
                string val = _manifest["update"].ToString();
                int.TryParse(val, out state);
                _needOfficialUpdate = (OfficialUpdateState)state;
            }
            return _needOfficialUpdate;
        }
    }

    public string OfficialUpdateURL
    {
        get
        {
            // Kept once it is non-empty, and Dispose does not clear it.
            if (string.IsNullOrEmpty(_officialUpgradeUrl) && _manifest != null && _manifest.ContainsKey("app_ver"))
            {
                Hashtable ht = _manifest["app_ver"] as Hashtable;
                if (ht != null && ht.ContainsKey("official_url"))
                {
                    if (ht["official_url"] != null)
                        _officialUpgradeUrl = ht["official_url"].ToString();
                }
            }
            return _officialUpgradeUrl;
        }
    }

    public object HotfixBundleContent
    {
        get
        {
            // Returns the raw manifest object without converting it, and keeps it once it is
            // non-null. The asset variant below does the same with "asset_dict".
            if (_hotfixBundleContent == null && _manifest != null && _manifest.ContainsKey("bundle_dict"))
            {
                _hotfixBundleContent = _manifest["bundle_dict"];
            }
            return _hotfixBundleContent;
        }
    }

    public object HotfixAssetContent
    {
        get
        {
            if (_hotfixAssetContent == null && _manifest != null && _manifest.ContainsKey("asset_dict"))
            {
                _hotfixAssetContent = _manifest["asset_dict"];
            }
            return _hotfixAssetContent;
        }
    }

    public string PZTest
    {
        get
        {
            return _PZTest;
        }

        set
        {
            _PZTest = value;
        }

    }

    /// <summary>
    /// INFO : _manifest
    /// </summary>
    public string UpdateURL
    {
        get
        {
            // Read from the SDK manager's UpdateUrl rather than from _manifest.
            return TorlaZoSdkManager.Instance.UpdateUrl;
        }
    }

    public ArrayList ProxyAddrs
    {
        get
        {
            // Nothing is cached here: each access looks the key up again, and the result is null
            // when the key is missing or the value is not an ArrayList. ReBuildUrl checks for that
            // null.
            if (_manifest != null)
                return _manifest["proxy_ip"] as ArrayList;
            else
                return null;
        }
    }

    public ArrayList AssetsAddrs
    {
        get
        {
            // Because the key is looked up on each access, assigning a new Manifest changes the
            // CDN list at once. _cdnIndex keeps its old value even if the new list is shorter.
            if (_manifest != null)
                return _manifest["cdn"] as ArrayList;
            else
                return null;
        }
    }

    public string ImType
    {
        get
        {
            if (_manifest != null)
                return _manifest["im"] as string;
            else
                return null;
        }
    }

    public bool Encrypted
    {
        get
        {
            if (_manifest != null && _manifest.ContainsKey("en"))
            {
                bool encrypted = false;
                // 'en' must hold a boxed bool. The direct cast throws for a value of any other
                // type.
                encrypted = (bool)_manifest["en"];
                return encrypted;
            }
            else
                return false;
        }
    }

    //请求http headers.
    //默认(所有都统一)
    public Dictionary<string, string> Headers
    {
        get
        {
            // Built once, and the same dictionary is returned every time. A change a caller makes
            // to it therefore applies to every later request that uses Headers.
            if (_headers == null)
            {
                _headers = new Dictionary<string, string>();
                _headers["Content-Type"] = "application/json";
                _headers["Accept-Encoding"] = "gzip";
                _headers["Pragma"] = "no-cache";
                _headers["Cache-Control"] = "no-cache";
                _headers["Expires"] = "0";
                _headers["Connection"] = "Keep-Alive";
                _headers["GDataVer"] = "v1";
            }
            return _headers;
        }
    }

    public Dictionary<string, string> EncryptHeaders
    {
        get
        {
            // Holds the same entries as Headers apart from the binary Content-Type, in a
            // dictionary of its own.
            if (_encryptHeaders == null)
            {
                _encryptHeaders = new Dictionary<string, string>();
                _encryptHeaders["Content-Type"] = "application/octet-stream";
                _encryptHeaders["Accept-Encoding"] = "gzip";
                _encryptHeaders["Pragma"] = "no-cache";
                _encryptHeaders["Cache-Control"] = "no-cache";
                _encryptHeaders["Expires"] = "0";
                _encryptHeaders["Connection"] = "Keep-Alive";
                _encryptHeaders["GDataVer"] = "v1";
            }

            return _encryptHeaders;
        }
    }

    public Dictionary<string, string> ConfigHeaders
    {
        get
        {
            // Holds only the content type and the gzip encoding, without the no-cache and
            // connection entries.
            if (_configHeaders == null)
            {
                _configHeaders = new Dictionary<string, string>();
                _configHeaders["Content-Type"] = "application/json";
                _configHeaders["Accept-Encoding"] = "gzip";
            }

            return _configHeaders;
        }
    }

    public string AssetForm
    {
        get
        {
            // The same value on every platform. It forms the folder after the bundle version in
            // bundle URLs.
            return "androidhd";
        }
    }

    public string Server_Ip
    {
        get
        {
            //如果没有服务器切换，就继续默认走正常流程
            if (!PlayerPrefsEx.HasKey(SERVER_IP) || MatchCN() || MatchRU())
            {
                return null;
            }

            //如果服务器切换后, 但是在一个周期内不再刷新该变量
            if (String.IsNullOrEmpty(_server_ip))
            {
                // Picks one address at random from the saved list. For example, "a|b|c" splits
                // into three, and Random.Range(0, 3) on ints returns 0, 1 or 2. The pick is kept
                // until Dispose, so each session stays on one address.
                string cachedServerIp = PlayerPrefsEx.GetString(SERVER_IP);
                string[] serverIps = cachedServerIp.Split('|');
                int randomIndex = UnityEngine.Random.Range(0, serverIps.Length);
                _server_ip = serverIps[randomIndex];
            }

            return (_server_ip);
        }
    }

    /// <summary>
    /// 此时此刻正在使用服务器切换的IP地址
    /// </summary>
    /// <returns></returns>
    public bool IsUseServerIP()
    {
        // True only after Server_Ip has picked an address and that address appears in
        // DefaultServerURL, as it does after BuildFinalServerURL has adopted it. A plain substring
        // check decides.
        if (_server_ip == null)
        {
            return false;
        }
        if (DefaultServerURL.Contains(_server_ip))
        {
            return true;
        }
        return false;
    }

    public static string GetServerToolUrl(string arg)
    {
        Debug.Log("GetServerToolUrl --------- " + arg);

        // Maps an environment key to a tool server base. Unknown keys get the same base as
        // SERVER_DW_DEV.
        switch (arg)
        {
            case "SERVER_DW_DEV": return "http://dev.tools.example:8080/";
            case "SERVER_DW_DEVTEST": return "http://release.tools.example:8080/";
            case "SERVER_DW_GLOBAL": return "http://master.tools.example:8080/";
            case "SERVER_DW_CHINA": return "http://master.tools.example:8080/";
            case "SERVER_DW_WONDER_WAR": return "http://wonder-war.tools.example:8080/";
            default: return "http://dev.tools.example:8080/";
        }
    }

    public static string GetServerConfigUrl(string arg)
    {
        Debug.Log("GetServerConfigUrl --------- " + arg);

        // Unknown keys get the same address as SERVER_DW_GLOBAL.
        switch (arg)
        {
            case "SERVER_DW_DEV": return "http://dev.tools.example:8080/data.php";
            case "SERVER_DW_DEVTEST": return "http://release.tools.example:8080/data.php";
            case "SERVER_DW_GLOBAL": return "http://gm.game.example:555/data_online.php";
            case "SERVER_DW_CHINA": return "http://gm.game.example:555/data_online.php";
            default: return "http://gm.game.example:555/data_online.php";
        }
    }

    public static string GetLanguageServerUrl(string arg)
    {
        Debug.Log("GetServerConfigUrl --------- " + arg);

        // Unknown keys get the same address as SERVER_DW_GLOBAL.
        switch (arg)
        {
            case "SERVER_DW_DEV": return "http://dev.tools.example/api/";
            case "SERVER_DW_DEVTEST": return "http://release.tools.example/api/";
            case "SERVER_DW_GLOBAL": return "http://master.tools.example/api/";
            case "SERVER_DW_CHINA": return "http://master.tools.example/api/";
            default: return "http://master.tools.example/api/";
        }
    }

    public string HostIp
    {
        get {
            // The value is kept only once GetIp returns non-empty text; an empty result is asked
            // for again on the next access.
            if (string.IsNullOrEmpty(_ip))
                _ip = GetIp();
            return _ip;            
        }
    }

    public string MacAddress {
        get {
            if (string.IsNullOrEmpty(_mac))
                _mac = GetMac();
            return _mac;            
        }
    }

    private string _ip = string.Empty;

    private string _mac = string.Empty;

    public string GetIp()
    {
        return string.Empty;
    }

    public string GetMac()
    {
        return string.Empty;
    }
}
