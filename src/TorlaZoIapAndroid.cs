/*
 * Builds a list of in-app products and forwards purchases to an external payment flow on Android.
 * StartHelper fills the shared product list, first from two local config files and otherwise from
 * a fixed table, and broadcasts it as JSON to a named target object. A purchase first posts to a
 * server for a transaction id. The reply callback then uses that id and the product's price to
 * call TorlaZoSdkManager.CallPay. The constructor registers this object's success and failure
 * handlers on the helper component that TorlaZoSdkManager creates, so the manager must exist
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RubyDLL;
using Ixnelix.Abstract;

public class TorlaZoIapAndroid : BasePaymentWrapper {

	const string FUNC_PAYMENT_INITIALIZE_SUCCESS = "OnPaymentInitializeSuccess";
	const string FUNC_PAYMENT_INITIALIZE_ERROR = "OnPaymentInitializeError";
	const string FUNC_NAME_PURCHASE_ERROR = "OnPaymentPurchaseError";
	const string FUNC_NAME_PAYMENT_PURCHASE_SUCCESS = "OnPaymentPurchaseSuccess";
    const string ERROR_MESSAGE = "{errorCode:9999, errorMsg:\"\", errorLocalizedMsg:\"\"}";
    const string PLUGIN_VERSION = "1.0";
    /// <summary>
    /// Fixed country code; it is sent with each transaction request and is also converted into the
    /// currency code.
    /// </summary>
    const string COUNTRY_CODE = "CN";
    private static TorlaZoIapAndroid _instance = null;
    private TorlaZoHelper _monoHelper;
    private string _targetGameObjectName;
    private GameObject _targetGameObject;

	/// <summary>
	/// This needs a "TorlaZoHelper" object already in the scene. TorlaZoSdkManager's constructor
	/// creates it, so that manager must be touched before this instance is built, or Find returns
	/// null and the next line throws.
	/// </summary>
	public TorlaZoIapAndroid()
	{
		GameObject torlaZoHelperObj = GameObject.Find("TorlaZoHelper");
        _monoHelper = torlaZoHelperObj.GetComponent<TorlaZoHelper>();
        _monoHelper.PaymentFailureHandler = OnPaymentFailure;
        _monoHelper.PaymentSuccessHandler = OnPaymentSuccess;
	}

    private static readonly object locker = new object();

	/// <summary>
	/// Builds the instance lazily on first read. Because the constructor looks up the helper
	/// object, the first read must come after TorlaZoSdkManager has been created.
	/// </summary>
	public static TorlaZoIapAndroid Instance
    {
        get
        {
            if (null == _instance)
            {
                lock (locker)
                {
                    _instance = new TorlaZoIapAndroid();
                }
                
            }
            return _instance;
        }
    }

	public override void RestoreIAPCompletedTransactions()
	{
	}
	
	public override bool GetSubsRenewing(string productId)
	{
		return false;
	}

	public override bool CanCheckSubs()
	{
		return false;
	}

    /// <summary>
    /// Caches the found object. The check uses Unity's object-to-bool conversion, so a destroyed
    /// target also triggers a fresh Find by name. SetGameObject does not clear the cache, so a new
    /// name only takes effect once the cached object is gone.
    /// </summary>
    public GameObject TargetGameObject
    {
        get
        {
            if(!_targetGameObject)
            {
                _targetGameObject = GameObject.Find(_targetGameObjectName);
            }
            return _targetGameObject;
        }
    }
	
	/// <summary>
	/// Supplies the name that TargetGameObject searches for. Set it before StartHelper, because
	/// both product-list builders broadcast to that object.
	/// </summary>
	public override void SetGameObject(string gameObjectName)
    {
        _targetGameObjectName = gameObjectName;
	}

    public override bool CanMakePurchases()
	{
        return true;
	}

    /// <summary>
    /// Product entries shared by the two builders and GetProductPrice. Each entry has productId,
    /// title, description, price_currency_code, price, price_amount and price_amount_micros.
    /// Purchases read the amount from here, so an unknown or not-yet-loaded product gives a price
    /// of 0.
    /// </summary>
    private List<Dictionary<string, object>> allProductData = new List<Dictionary<string, object>>();

	public override void StartHelper()
	{

        TorlaZoSdkManager.Log("StartHelper");

        // The fixed table is used when either config file is missing, or when the config path adds
        // no products. In the second case the target has already received one initialize-success
        // message, with an empty list, before the fixed list is broadcast.
        if (!BuildProductListFromConfigFiles())
        {
            BuildProductListFromCode();
        }
	}

    private void BuildProductListFromCode()
    {
        TorlaZoSdkManager.Log("BuildProductListFromCode");
        allProductData.Clear();

        // Prices are in whole currency units. Each becomes micros by multiplying by 1,000,000, so
        // 648 gives 648000000, well within a long.
        Dictionary<string, double> dataOffline = new Dictionary<string, double>()
        {
            {"com.ixnelix.koa.month0", 30d},
            {"com.ixnelix.koa.month1", 68d},
            {"com.ixnelix.koa.month2", 128d},
            {"com.ixnelix.koa.gold0", 6d},
            {"com.ixnelix.koa.gold1", 30d},
            {"com.ixnelix.koa.gold2", 68d},
            {"com.ixnelix.koa.gold3", 128d},
            {"com.ixnelix.koa.gold4", 328d},
            {"com.ixnelix.koa.gold5", 648d},
            {"com.ixnelix.koa.subscription0", 198d},
            {"com.ixnelix.koa.cn.dailyrecharge", 6d},
            {"com.ixnelix.koa.cn.dailyrecharge0", 30d},
            {"com.ixnelix.koa.cn.dailyrecharge1", 68d},
            {"com.ixnelix.koa.cn.dailyrecharge2", 128d}
        };

        foreach (var kvp in dataOffline)
        {
            double price = kvp.Value;
            Dictionary<string, object> productData = new Dictionary<string, object>()
            {
                {"productId", kvp.Key},
                {"title", string.Empty},
                {"description", string.Empty},
                {"price_currency_code", "¥"},
                {"price", string.Format("¥ {0}", price)},
                {"price_amount", price.ToString()},
                {"price_amount_micros", (long)(price * 1000000)},
            };

            allProductData.Add(productData);
        }

        // The whole list is serialized and broadcast once, after the loop, so listeners get every
        // product in a single message.
        string data = HSMiniJSON.Json.Serialize(allProductData);
        TargetGameObject.BroadcastMessage(FUNC_PAYMENT_INITIALIZE_SUCCESS, data);
        TorlaZoSdkManager.Log(string.Format("37wan product list(by code): {0}", data));
    }

    private bool BuildProductListFromConfigFiles()
    {
        TorlaZoSdkManager.Log("BuildProductListFromConfigFiles");
        string platformStoryPath = NetApi.inst.BuildLocalPath("iap_platform.json");
        string priceDefaultPath = NetApi.inst.BuildLocalPath("iap_price_default.json");
        // Both files must exist. Otherwise the list is left untouched and false sends StartHelper
        // to the fixed table.
        if(System.IO.File.Exists(platformStoryPath) && System.IO.File.Exists(priceDefaultPath))
        {
            // Clearing happens only after the file check, so a failed check keeps any earlier
            // list.
            allProductData.Clear();
            // The merge flag picks the source table. The new table builds each product id from the
            // current project. The old table returns entries filtered by the "cn37" key and
            // already holds the product id.
            if (PaymentManager.Instance.IsOpenConfigMerge)
            {
                List<IAPPlatformInfoNew> allIAPPlatfomInfo = ConfigManager.inst.DB_IAPPlatform_New.GetAll();
                TorlaZoSdkManager.Log("all 37wan platform info size: " + allIAPPlatfomInfo.Count);
                foreach (IAPPlatformInfoNew info in allIAPPlatfomInfo)
                {
                    ConfigIAPFakePriceInfo pd = ConfigManager.inst.DB_IAPPrice.Get(info.pay_id);
                    // A platform entry with no matching price row is logged and skipped, so the
                    // broadcast list can be shorter than the platform table.
                    if(null == pd)
                    {
                        TorlaZoSdkManager.Log(string.Format("cannot find product default price : {0}", info.pay_id));
                        continue;
                    }
                    double price = pd.cny;
                    // Micros keep the fractional part, while the displayed and amount fields use
                    // (int)price, which truncates. A price of 6.5 gives "¥ 6", "6" and 6500000.
                    long priceNumricNoWrap = (long)(price * 1e6);
                    string productId = info.GetProductID(PaymentManager.Instance.Project);
                    Dictionary<string, object> productData = new Dictionary<string, object>()
                    {
                        {"productId", productId},
                        {"title", string.Empty},
                        {"description", string.Empty},
                        {"price_currency_code", "¥"},
                        {"price", string.Format("¥ {0}", (int)price)},
                        {"price_amount", string.Format("{0}", (int)price)},
                        {"price_amount_micros", priceNumricNoWrap},
                    };
                    TorlaZoSdkManager.Log(string.Format("Add product data, curreny_code {0}, price {1}", productData["price_currency_code"].ToString(), productData["price"].ToString()));
                    allProductData.Add(productData);
                }
            }
            else
            {
                List<IAPPlatformInfo> allIAPPlatfomInfo = ConfigManager.inst.DB_IAPPlatform.GetAll("cn37");
                TorlaZoSdkManager.Log("all 37wan platform info size: " + allIAPPlatfomInfo.Count);
                foreach (IAPPlatformInfo info in allIAPPlatfomInfo)
                {
                    ConfigIAPFakePriceInfo pd = ConfigManager.inst.DB_IAPPrice.Get(info.pay_id);
                    if (null == pd)
                    {
                        TorlaZoSdkManager.Log(string.Format("cannot find product default price : {0}", info.pay_id));
                        continue;
                    }
                    double price = pd.cny;
                    long priceNumricNoWrap = (long)(price * 1e6);
                    Dictionary<string, object> productData = new Dictionary<string, object>()
                    {
                        {"productId", info.product_id},
                        {"title", string.Empty},
                        {"description", string.Empty},
                        {"price_currency_code", "¥"},
                        {"price", string.Format("¥ {0}", (int)price)},
                        {"price_amount", string.Format("{0}", (int)price)},
                        {"price_amount_micros", priceNumricNoWrap},
                    };
                    TorlaZoSdkManager.Log(string.Format("Add product data, curreny_code {0}, price {1}", productData["price_currency_code"].ToString(), productData["price"].ToString()));
                    allProductData.Add(productData);
                }
            }

            string data = HSMiniJSON.Json.Serialize(allProductData);
            TargetGameObject.BroadcastMessage(FUNC_PAYMENT_INITIALIZE_SUCCESS, data);
            TorlaZoSdkManager.Log(string.Format("37wan product list(by config): {0}", data));
            // Success means at least one product was added. Config files that exist but yield
            // nothing still count as failure.
            return allProductData.Count > 0;
        }
        return false;
    }

	public override void Buy(string productId, string throughCargo)
	{
        D.error("have not implement");
	}

    private string CurrecyCode
    {
        get
        {
            return GlobalizationCodeConverter.CountryCodeToCurrencyCode(COUNTRY_CODE);
        }
    }

    /// <summary>
    /// Linear search by productId; the first match wins. The stored price_amount string is
    /// converted to an int through UpdateData into a local that starts at 0. When no entry matches,
    /// the miss is logged and 0 is returned.
    /// </summary>
    private int GetProductPrice(string productId)
    {
        for (int i = 0, imax = allProductData.Count; i < imax; i++)
        {
            var dict = allProductData[i];
            if (dict["productId"].ToString() == productId)
            {
                int price = 0;
                DB.DatabaseTools.UpdateData(dict["price_amount"].ToString(),ref price);
                return price;
            }
        }
        TorlaZoSdkManager.Log(string.Format("The product id cannot find price, {0}", productId));
        return 0;
    }

    /// <summary>
    /// Display name for the payment call, built by placing the looked-up integer price into a fixed
    /// text pattern.
    /// </summary>
    private string GetProductName(string productId)
    {
        return string.Format("{0}元的商品", GetProductPrice(productId));
    }

    /// <summary>
    /// Starts a purchase by asking the server for a transaction id. Payment itself begins only in
    /// OnInitTidCallback, once that id arrives.
    /// </summary>
    public override void Buy(string productId, string serverId, string throughCargo)
	{
        TorlaZoSdkManager.Log(string.Format("Buy {0} {1} {2}", productId, serverId, throughCargo));
        RequestInitTid(productId, serverId, throughCargo);
    }

    private void RequestInitTid(string productId, string serverId, string throughCargo)
    {
        // The poster needs a host object. DontDestroyOnLoad keeps the request and its callback
        // alive if a scene loads while it is in flight.
        GameObject netWorkGO = new GameObject();
        UnityEngine.Object.DontDestroyOnLoad(netWorkGO);
        HttpPostProcessor post = netWorkGO.AddComponent<HttpPostProcessor>();
        Hashtable postData = new Hashtable();
        postData.Add("product_id", productId); //产品代码
        postData.Add("through_cargo", throughCargo); //记录发起充值时的数据，包括玩家ID、支付额度、充值物品
        postData.Add("appservid", serverId); //服务器的编号
        postData.Add("appid", AppId); //app 的 ID 
        postData["uid"] = PlayerData.inst.uid; //平台的UID 
        // The amount comes from the product list built by StartHelper. Until that runs, every
        // product posts an amount of 0.
        int price = GetProductPrice(productId);
        postData["amount"] = price; //充值金额数目，即后端看到的 total fee
        postData["country_code"] = COUNTRY_CODE; //国家编码 ISO 两位国家编码
        postData["currency_code"] = CurrecyCode; //货币编码
        postData["plugion_version"] = PLUGIN_VERSION; //版本号

        // postData is passed both as the request body and as user data, which lets the callback
        // read product_id back without any extra state.
        post.DoPost(InitTidUrl, postData, postData, OnInitTidCallback);
    }

    /// <summary>
    /// Continues the purchase only when the request succeeded, both tables are present and status
    /// is exactly "OK". Missing tid or product_id keys leave them as empty strings. A non-OK status
    /// only logs the reason.
    /// </summary>
    private void OnInitTidCallback(bool result, Hashtable data, Hashtable userData)
    {
        TorlaZoSdkManager.Log(
            string.Format("OnInitTidCallback {0} {1} {2}", result, data == null ? "null" : Utils.Object2Json(data), userData == null ? "null" : Utils.Object2Json(userData)));
        if (result && null != data && null != userData)
        {
            TorlaZoSdkManager.Log("OnInitTidCallback success");
            string status = string.Empty;
            if (data.ContainsKey("status"))
            {
                status = data["status"] as string;
            }

            if ("OK" == status)
            {
                string tid = string.Empty;
                if (data.ContainsKey("tid"))
                {
                    tid = data["tid"] as string;
                }
                TorlaZoSdkManager.Log("OnInitTidCallback status ok, tid: " + tid);

                string productId = string.Empty;
                if (userData.ContainsKey("product_id"))
                {
                    productId = userData["product_id"] as string;
                }

                // The tid becomes the order id. The price is looked up again from the product id
                // echoed back in user data. The world id is used as both server id and, inside a
                // label, server name. The stronghold level fills the role level.
                TorlaZoSdkManager.Instance.CallPay(tid, GetProductName(productId), "金币",
                    string.Format("{0}", PlayerData.inst.userData.world_id), string.Format("王国：{0}", PlayerData.inst.userData.world_id), string.Empty, 
                    string.Format("{0}", PlayerData.inst.uid), PlayerData.inst.userData.userName, CityManager.inst.mStronghold.mLevel, GetProductPrice(productId), 10);
            }
            else
            {
                string reason = string.Empty;
                if (data.ContainsKey("reason"))
                {
                    reason = data["reason"] as string;
                }
                TorlaZoSdkManager.Log("OnInitTidCallback status error, reason: " + reason);
            }
        }
        else
        {
            TorlaZoSdkManager.Log("OnInitTidCallback fail");
        }
    }

    private string Generate37OrderId()
    {
        return string.Format("{0}_{1}", PlayerData.inst.uid, NetServerTime.inst.LocalTimestamp);
    }

    /// <summary>
    /// Both handlers are assigned to the helper component in the constructor. Each one only logs
    /// and hides the manual UI blocker.
    /// </summary>
    public void OnPaymentSuccess()
    {
        TorlaZoSdkManager.Log("Pay success");
        UI.UIManager.inst.HideManualBlocker();
    }

    public void OnPaymentFailure()
    {
        TorlaZoSdkManager.Log("Pay failure");
        UI.UIManager.inst.HideManualBlocker();
    }
	
	public override void SetCurrencyWhitelist(string whitelist)
	{
	}
    
    /// <summary>
    /// Uses the app id configured on PaymentManager when one is set. Otherwise it picks one of two
    /// constants based on whether the SDK environment is "sandbox".
    /// </summary>
    private string AppId
    {
        get
        {
            return !string.IsNullOrEmpty(PaymentManager.Instance.PaymentAppId) ? PaymentManager.Instance.PaymentAppId : Ixnelix.IxnelixSdk.Instance.Environment == "sandbox" ? "YOUR_SANDBOX_APP_ID" : "YOUR_PROD_APP_ID";
        }
    }

    /// <summary>
    /// A configured base URL gets the fixed path appended, so a base "B" yields
    /// "B/payment/cn37_init_tid/". Without a configured base, a full URL is chosen by environment,
    /// as in AppId.
    /// </summary>
    private string InitTidUrl
    {
        get
        {
            return !string.IsNullOrEmpty(PaymentManager.Instance.PaymentUrl) ? string.Format("{0}{1}", PaymentManager.Instance.PaymentUrl, "/payment/cn37_init_tid/") : Ixnelix.IxnelixSdk.Instance.Environment == "sandbox" ? "https://payment-sandbox.example/payment/cn37_init_tid/" : "https://payment-cn.example/payment/cn37_init_tid/";
        }
    }
}
