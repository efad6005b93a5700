/*
 * Sells products through Alipay on Android. StartHelper builds a CNY product list, either from
 * cached config files or from a built-in price table, and broadcasts it as JSON to a target
 * GameObject. Buy takes the app server id from the pipe-separated through cargo and posts an order
 * request to the payment server. On an ok reply, the server's signed order text goes to a Java
 * facade on the Android UI thread. The Java side messages the helper MonoBehaviour, which forwards
 * the result to the singleton, and after two seconds success or error is broadcast to the target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UI;
using Funplus;
using Funplus.Abstract;
using HSMiniJSON;


// Alipay 的 Funplus SDK 4.0 与 5.0 兼容的 Android 封装
public class AlipayAndroid : BasePaymentWrapper
{
    //通知Gameobject，获取商品信息成功
    private const string FUNC_PAYMENT_INITIALIZE_SUCCESS = "OnPaymentInitializeSuccess";

    //通知Gameobject，通知获取商品信息失败
    private const string FUNC_PAYMENT_INITIALIZE_ERROR = "OnPaymentInitializeError";

    //通知Gameobject,充值失败
    private const string FUNC_NAME_PURCHASE_ERROR = "OnPaymentPurchaseError";

    //通知Gameobject，充值成功
    private const string FUNC_NAME_PAYMENT_PURCHASE_SUCCESS = "OnPaymentPurchaseSuccess";

    /// <summary>
    /// Set by SetGameObject and resolved lazily by TargetGameObject, which caches the found object
    /// in _targetGameObject.
    /// </summary>
    private string _targetGameObjectName;
    private GameObject _targetGameObject;
    /// <summary>
    /// Created once by StartHelper and kept across scene loads. It runs the result coroutine, and
    /// its GameObject name is what the Java side messages back to, so StartHelper must run before
    /// any purchase.
    /// </summary>
    private AlipayAndroidMonoHelper _monoHelper;
    
    //商品列表（Funplus SDK 4.0）
    private List<Dictionary<string, object>> _allProductData = new List<Dictionary<string, object>>();

    private static AlipayAndroid _instance;
    /// <summary>
    /// Fixed payload broadcast whenever the Java pay result is missing, unparseable or not
    /// successful.
    /// </summary>
    const string ERROR_MESSAGE = "{errorCode:9999, errorMsg:\"\", errorLocalizedMsg:\"\"}";

    public AlipayAndroid()
    {
    }

    void Log(string log)
    {
        Debug.Log(log);
    }

    //获取内置商品数据
    Dictionary<string, object> GetProductData(string productId)
    {
        // Linear search comparing each entry's productId as a string. It returns the first match,
        // or null when the list is empty or nothing matches.
        foreach (Dictionary<string, object> item in _allProductData)
        {
            if (item.ContainsKey("productId") && item["productId"].ToString() == productId)
            {
                return item;
            }
        }

        return null;
    }

    // 恢复已购消费型支付
    public override void RestoreIAPCompletedTransactions()
    {
        
    }

    private static readonly object locker = new object();
    public static AlipayAndroid Instance
    {
        get
        {
            // Created on first access and reused afterward, so all callers share one product list
            // and one helper.
            if (_instance == null)
            {
                lock (locker)
                {
                    _instance = new AlipayAndroid();
                }
            }

            return _instance;
        }
    }

    private string ReceiptRequestServerUrl
    {
        get
        {
            // A payment URL configured on PaymentManager takes priority. Otherwise the SDK
            // environment picks the sandbox or production endpoint, and both end in the same
            // sign-data path.
            if (!string.IsNullOrEmpty(PaymentManager.Instance.PaymentUrl))
            {
                return PaymentManager.Instance.PaymentUrl + "/payment/alipay_sign_data/";
            }
            if (FunplusSdk.Instance.Environment == "sandbox")
            {
                return "http://payment-sandbox.example/payment/alipay_sign_data/";
            }
            return "https://payment.example/payment/alipay_sign_data/";
        }
    }

    private string AppId
    {
        get
        {
            //获取AppID
            if (!string.IsNullOrEmpty(PaymentManager.Instance.PaymentAppId))
            {
                // Same priority as the URL: the configured app id first, then a sandbox or
                // production default chosen by environment.
                return PaymentManager.Instance.PaymentAppId;
            }
            if (FunplusSdk.Instance.Environment == "sandbox")
            {
                return "YOUR_SANDBOX_APP_ID";
            }
            return "YOUR_APP_ID";
        }
    }

    private GameObject TargetGameObject
    {
        get
        {
            // Unity's bool test treats a destroyed GameObject as false, so after a scene change
            // the object is looked up again by name. Find returns null when nothing by that name
            // is active.
            if (!_targetGameObject)
            {
                _targetGameObject = GameObject.Find(_targetGameObjectName);
            }
            return _targetGameObject;
        }
    }

    // 除 StartHelper 外，其余所有函数接口在 Startup 之后调用
    // 设置支付成功后收到的 GameObject 消息目标
    public override void SetGameObject(string gameObjectName)
    {
        _targetGameObjectName = gameObjectName;
    }

    // 设置币种白名单
    public override void SetCurrencyWhitelist(string whitelist)
    {
    }

    // 是否允许进行 IAP 支付
    public override bool CanMakePurchases()
    {
        return true;
    }

    // 在 Unity 启动时轮询插件是否 Ready
    public override void StartHelper()
    {
        Log(string.Format("StartHelper"));
        // Guarded so repeat calls reuse the existing helper instead of creating a second one.
        if (!_monoHelper)
        {
            GameObject helperGob = new GameObject("Instance_AlipayAndroidMonoHelper");
            GameObject.DontDestroyOnLoad(helperGob);
            _monoHelper = helperGob.AddComponent<AlipayAndroidMonoHelper>();
        }
        //获取商品信息
        bool isSuccess = BuildProductListFromConfigFiles();

        //正常未获取到
        if (!isSuccess)
        {
            // Config files win when they yield at least one product. The built-in table is used
            // when either file is missing or every entry lacked a price.
            BuildProductListFromCode();
        }

        //回调实现OnPaymentInitializeSuccess函数
        string successJson = Json.Serialize(_allProductData);

        // Success is broadcast even when the fallback list was used, so the initialize-error
        // message is never sent from here.
        TargetGameObject.BroadcastMessage(FUNC_PAYMENT_INITIALIZE_SUCCESS,
            successJson);

        Log("alipay product list: " + successJson);
    }

    //通过读取本地文件获取后台配置的商品列表
    bool BuildProductListFromConfigFiles()
    {
        Log("BuildProductListFromConfigFiles");
        string configFilePath1 = NetApi.inst.BuildLocalPath("iap_platform.json");
        string pirceFilePath = NetApi.inst.BuildLocalPath("iap_price_default.json");

        // Both the product list and the price file must be cached locally; if either is absent the
        // method reports false without touching the current list.
        if (File.Exists(configFilePath1) //本地有缓存的商品列表配置
            && File.Exists(pirceFilePath)) //本地有缓存的商品价格配置
        {
            //清除缓存
            _allProductData = new List<Dictionary<string, object>>();

            //先加载商品列表配置，从价格配置中获取价格，并按照Funplus SDK 4.0的商品格式进行组装
            if (PaymentManager.Instance.IsOpenConfigMerge)
            {
                // With merged config, the product id for each entry is chosen by the current
                // project.
                List<IAPPlatformInfoNew> allIAPPlatformInfo = ConfigManager.inst.DB_IAPPlatform_New.GetAll();
                foreach (var iapItem in allIAPPlatformInfo)
                {
                    string project = PaymentManager.Instance.Project;
                    //Android平台的产品标识
                    string productId = iapItem.GetProductID(project);
                    var priceInfo = ConfigManager.inst.DB_IAPPrice.Get(productId);
                    if (priceInfo == null)
                    {
                        D.error(string.Format("cannot find product default price : {0}", productId));
                        // Entries without a default price are logged and skipped rather than added
                        // with no price.
                        continue;
                    }
                    double priceAmount = priceInfo.cny;
                    // Micros is the CNY amount times one million, truncated by the cast. For
                    // example, 6.0 gives 6000000 and 30.0 gives 30000000.
                    long priceAmountMicros = (long)(priceAmount * 1000000);
                    var productData = new Dictionary<string, object>()
                {
                    {"productId", productId},
                    {"title", string.Empty},
                    {"description", string.Empty},
                    {"price_currency_code", "CNY"},
                    {"price", string.Format("CNY {0}", priceAmount)},
                    {"price_amount", priceAmount.ToString()},
                    {"price_amount_micros", priceAmountMicros}
                };
                    _allProductData.Add(productData);
                }
            }
            else
            {
                // Without merged config, only rows for the alipay platform key are read, and their
                // product_id is used directly.
                List<IAPPlatformInfo> allIAPPlatformInfo =
                    ConfigManager.inst.DB_IAPPlatform.GetAll("alipay");

                foreach (var iapItem in allIAPPlatformInfo)
                {
                    //Android平台的产品标识
                    string productId = iapItem.product_id;
                    var priceInfo = ConfigManager.inst.DB_IAPPrice.Get(productId);
                    if (priceInfo == null)
                    {
                        D.error(string.Format("cannot find product default price : {0}", productId));
                        continue;
                    }
                    double priceAmount = priceInfo.cny;
                    long priceAmountMicros = (long) (priceAmount*1000000);
                    var productData = new Dictionary<string, object>()
                {
                    {"productId", productId},
                    {"title", string.Empty},
                    {"description", string.Empty},
                    {"price_currency_code", "CNY"},
                    {"price", string.Format("CNY {0}", priceAmount)},
                    {"price_amount", priceAmount.ToString()},
                    {"price_amount_micros", priceAmountMicros}
                };
                    _allProductData.Add(productData);
                }
            }
            // Returns false when the files exist but no product had a price, which lets
            // StartHelper fall back to the built-in table.
            return _allProductData.Count > 0;
        }

        return false;
    }

    //从本地读取内置的商品列表配置
    void BuildProductListFromCode()
    {
        Log("BuildProductListFromCode");
        // Replaces any partial list so only the built-in table remains.
        _allProductData = new List<Dictionary<string, object>>();
        Dictionary<string, double> priceDic = new Dictionary<string, double>()
        {
            {"com.funplus.koa.gold0", 6.0},
            {"com.funplus.koa.gold1", 30.0},
            {"com.funplus.koa.gold2", 68.0},
            {"com.funplus.koa.gold3", 128.0},
            {"com.funplus.koa.gold4", 328.0},
            {"com.funplus.koa.gold5", 648.0},
            {"com.funplus.koa.month0", 30.0},
            {"com.funplus.koa.month1", 68.0},
            {"com.funplus.koa.month2", 128.0},
            {"com.funplus.koa.dailyrecharge", 6.0},
            {"com.funplus.koa.dailyrecharge0", 30.0},
            {"com.funplus.koa.dailyrecharge1", 68.0},
            {"com.funplus.koa.dailyrecharge2", 128.0},
            {"com.funplus.koa.limitedspecial0", 68.0}
        };
        foreach (KeyValuePair<string, double> pair in priceDic)
        {
            // Same shape as the config-built entries. For 68.0 this gives price "CNY 68",
            // price_amount "68" and micros 68000000.
            var productData = new Dictionary<string, object>()
            {
                {"productId", pair.Key},
                {"title", string.Empty},
                {"description", string.Empty},
                {"price_currency_code", "CNY"},
                {"price", string.Format("CNY {0}", pair.Value)},
                {"price_amount", pair.Value.ToString()},
                {"price_amount_micros", (long)(1000000*pair.Value)}
            };
            _allProductData.Add(productData);
        }
    }

    // (Depricated) 以下是 Funplus SDK 4.0 的旧接口，为兼容保留，在 buy 实现中也无法使用

    // 金额直接决定是谁，调用者在 through_cargo 中备注
    public override void Buy(string productId, string throughCargo)
    {
        // This overload only logs an error; purchases go through the overload that takes a server
        // id.
        D.error("have not implement");
    }

    // 游戏自动决定是谁，仍需调用者在 through_cargo 中备注，会被游戏 server 拦截
    // 与对应平台不兼容（例如，把 Appstore 充值参数传给 Bilibili 充值函数）
    public override void Buy(string productId, string serverId, string throughCargo)
    {
        Log(string.Format("Buy {0} {1} {2}", productId, serverId, throughCargo));
        // The cargo is pipe separated, and its fourth field (index 3) is used as the app server
        // id; the serverId argument is only logged. With fewer than four fields an error is logged
        // and no request is sent.
        string[] cargoArray = throughCargo.Split('|');
        if(cargoArray.Length >= 4)
        {
            string funplusId = AccountManager.Instance.FunplusID;
            string appServerId = cargoArray[3];
            RequestReceiptDetail(funplusId, appServerId, productId, throughCargo);
        } else {
            D.error(string.Format("invalid throughcargo: {0}", throughCargo));
        }
    }


    //请求充值单
    private void RequestReceiptDetail(string uid, string appServerId, string productId, string throughCargo)
    {
        //显示Loading界面
        if (GameEngine.IsReady())
        {
            // The blocker is shown only when the engine is ready, and the callback hides it under
            // the same check.
            UIManager.inst.ShowSystemBlocker("FullScreenWait");
        }

        Log(string.Format("RequestReceiptDetail({0},{1},{2},{3})", uid, appServerId, productId, throughCargo));
        // A separate GameObject, kept across scene loads, hosts the HTTP post component for this
        // request.
        GameObject go = new GameObject();
        GameObject.DontDestroyOnLoad(go);
        HttpPostProcessor processor = go.AddComponent<HttpPostProcessor>();
        // The amount sent below is read from this entry's price_amount, so the product is looked
        // up in the list StartHelper built.
        Dictionary<string, object> productData = GetProductData(productId);


        //请求参数
        Hashtable kvs = new Hashtable()
        {
            {"uid", uid},
            {"appid", AppId},
            {"product_id", productId},
            {"through_cargo", throughCargo},
            {"amount", productData["price_amount"].ToString()}, //Whole units of the currency
            {"currency_code", "CNY"}, //三位数的国家货币代码ISO 4217，这里固定为CNY
            {"country_code", "CN"}, // 两个字母的ISO 3166-1代码，这里固定为CN
            {"appservid", appServerId},
        };
        // The same table is passed as both the form fields and the headers.
        Hashtable headers = kvs;
        // The userData from this post is serialized and round-tripped through the Java pay call.
        // The success path later reads product_id and through_cargo from it.
        processor.DoPost(ReceiptRequestServerUrl, kvs, headers, OnRequestReceiptDetailCallback);
    }

    //请求充值单的回调协议
    private void OnRequestReceiptDetailCallback(bool result, Hashtable data, Hashtable userData)
    {
        //隐藏Loading界面
        if (GameEngine.IsReady())
        {
            UIManager.inst.HideSystemBlocker("FullScreenWait");
        }
            
        Log(string.Format("OnRequestReceiptDetailCallback({0},{1},{2})", result, Utils.Object2Json(data), Utils.Object2Json(userData)));

        // Only a successful post with status "ok" proceeds. Any other reply just hides the
        // blocker, and no error is broadcast.
        if (result && data != null && data.ContainsKey("status") && data["status"].ToString() == "ok")
        {
            //Funplus Server透传给用户的订单详情
            string receiptDetail = data["data"].ToString();

            //调用封装了Alipay SDK的Android函数
            CallAlipayBuy(receiptDetail, Utils.Object2Json(userData));
        }
    }

    //支付宝充值成功后，通知游戏充值结果
    private void RequestProcessReceipt(string aliPayResult, Hashtable userData)
    {
        Log(string.Format("RequestProcessReceipt : {0}", aliPayResult));
        // Goes straight to the success callback with result true and no data.
        OnRequestProcessReceiptCallback(true, null, userData);
    }

    //alipay充值成功的回调
    private void OnRequestProcessReceiptCallback(bool result, Hashtable data, Hashtable userData)
    {
        if (result)
        {
            // 支付成功通知游戏结果
            Dictionary<string, object> successResult = new Dictionary<string, object>();
            // Both keys come from the userData that was round-tripped through the Java pay call.
            successResult.Add("product_id", userData["product_id"].ToString());
            successResult.Add("through_cargo", userData["through_cargo"].ToString());

            string successJson = Json.Serialize(successResult);

            TargetGameObject.BroadcastMessage(FUNC_NAME_PAYMENT_PURCHASE_SUCCESS, successJson);

            Log(string.Format("BroadcastMessage Success: {0}", successJson));
        }
    }

    //封装在jar中的接口，设置沙箱模式的接口
    void CallAlipaySetSandBox()
    {
        Log("CallAlipaySetSandBox");
        // Switches the Java facade to sandbox mode through a static call.
        AndroidJavaClass facadeCls = new AndroidJavaClass("com.funplus.kingofavalon.AlipayFacade");
        facadeCls.CallStatic("SetSandBoxMode");
    }

    //封装在jar中的接口，启动充值的接口
    void CallAlipayBuy(string detailSigned, string jsonUserData)
    {
        Log(string.Format("CallAlipayBuy({0},{1})", detailSigned, jsonUserData));
        AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject unityActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
        // Read on the Unity thread before posting, so the Java facade knows which GameObject to
        // message back. The helper must already exist from StartHelper.
        string gameObjectName = _monoHelper.gameObject.name;
        // The Java Pay call runs on the Android UI thread. The result arrives later as an
        // OnCallAlipayBuyCallback message on the helper object.
        unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaClass facadeCls = new AndroidJavaClass("com.funplus.kingofavalon.AlipayFacade");
            facadeCls.CallStatic("Pay", unityActivity, detailSigned, jsonUserData, gameObjectName, "OnCallAlipayBuyCallback");
        }));
    }

    // 判断用户订阅是否可以复购
    public override bool GetSubsRenewing(string productId)
    {
        return false;
    }

    // 是否检查订阅型支付
    public override bool CanCheckSubs()
    {
        return false;
    }

    //封装在jar中的接口，启动充值后的支付完成回调
    public void OnCallAlipayBuyCallback(string result)
    {
        Log(string.Format("OnCallAlipayBuyCallback({0})", result));
        // The coroutine runs on the helper object and waits two seconds before the result is
        // parsed and acted on.
        _monoHelper.StartCoroutine(DelayCall(2.0f,()=>
        {
            // 解析平台返回的参数，并且与预定格式比较
            Hashtable payResult = Utils.Json2Object(result,true) as Hashtable;
            // Only a status of "1" counts as success. A missing, unparseable or other status
            // broadcasts ERROR_MESSAGE to the target.
            if (payResult != null && payResult.ContainsKey("status") && payResult["status"].ToString() == "1")
            {
                 // 解析参数中的应用设置参数
                 Hashtable userData = Utils.Json2Object(payResult["user_data"].ToString(),true) as Hashtable;

                 // 支付完成，通知游戏充值结果
                 RequestProcessReceipt(Utils.Object2Json(payResult["alipay_result"]), userData);
            }
            else
            {
                 // 收到支付失败消息，支付失败
                 // {errorCode:9999, errorMsg:"", errorLocalizedMsg:""}
                 TargetGameObject.BroadcastMessage(FUNC_NAME_PURCHASE_ERROR, ERROR_MESSAGE);
                 Log("aplipay not success");

            }
        }));
      
    }
    /// <summary>
    /// Waits the given number of seconds, then invokes the callback if it is not null.
    /// </summary>
    IEnumerator DelayCall(float delayTime,Action callback)
    {
        yield return new WaitForSeconds(delayTime);
        if (callback!=null)
            callback();
      
    }

}


public class AlipayAndroidMonoHelper : MonoBehaviour
{
    /// <summary>
    /// Receives the Java facade's message by method name on this helper's GameObject and forwards
    /// it to the AlipayAndroid singleton.
    /// </summary>
    void OnCallAlipayBuyCallback(string result)
    {
        AlipayAndroid.Instance.OnCallAlipayBuyCallback(result);
    }
}
