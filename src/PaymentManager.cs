using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Funplus;

/// <summary>
/// Provides all the methods to use Payment Component.
/// </summary>
public class PaymentManager
{
    private FunplusPaymentAgent payment;

    /// <summary>
    /// Indicates whether the payment manager is initialized.
    /// </summary>
    private bool init;

    public const float PURCHASE_LOCK_TIME = 1;

    /// <summary>
    /// Stores the infos on current purchase.
    /// </summary>
    private Dictionary<string, System.Action<bool>> infos = new Dictionary<string, System.Action<bool>>();

    private System.Action<bool> callBack; //e.g., check whether the buy is success.

    /// <summary>
    /// Stores the product ID of the current purchase.
    /// </summary>
    private string productId = string.Empty;

    /// <summary>
    /// store paramters for facebook event.
    /// </summary>
    private Dictionary<string, object> fbParam = new Dictionary<string, object>();

    /// <summary>
    /// for payment pop.
    /// </summary>
    private bool _needFetchProductList = false;
    private List<string> _permitlist = new List<string>();

    /// <summary>
    /// Transfer sdk information.
    /// </summary>
    private List<string> _backPlatform = new List<string>();

    private bool _needUpdateClient = false;

    private Stack<PurchaseRecord> _records = new Stack<PurchaseRecord>();

    /// <summary>
    /// Provides Singelton pattern.
    /// </summary>
    private PaymentManager() {
        
    }

    /// <summary>
    /// Provides Singleton pattern.
    /// </summary>
    /// <returns>PaymentManager.</returns>
    private static PaymentManager _instance = null;
    public static PaymentManager Instance {
        get {
            if (_instance == null) {
                _instance = new PaymentManager();
            }            
            return _instance;
        }
    }

    public bool HasWhiteList
    {
        get;
        set;
    }

    public void SetPlatformlist(object org)
    {
        _backPlatform.Clear();
        ArrayList list = org as ArrayList;
        if (list != null)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i] != null)
                {
                    string platform = list[i].ToString();
                    if (!_backPlatform.Contains(platform))
                    {
                        _backPlatform.Add(platform);
                    }
                }
            }
        }
    }
           
    public void SetPermitlist(object org)
    {
        _permitlist.Clear();
        ArrayList list = org as ArrayList;
        if (list != null)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                if (list[i] != null)
                {
                    if (true == Instance.IsOpenConfigMerge)
                    {
                        string id = list[i].ToString();
                        string productId = ConfigManager.inst.DB_IAPPlatform_New.GetProductID(id);
                        if (!string.IsNullOrEmpty(productId) && !_permitlist.Contains(productId))
                        {
                            _permitlist.Add(productId);
                        }
                    }
                    else
                    {
                        string channel = list[i].ToString();
                        IAPPlatformInfo iapInfo = ConfigManager.inst.DB_IAPPlatform.Get(Application.platform, channel);
                        if (iapInfo != null && !_permitlist.Contains(iapInfo.product_id))
                        {
                            _permitlist.Add(iapInfo.product_id);
                        }
                    }                    
                }
            }
        }
    }

    /// <summary>
    /// The special id for each payment server.
    /// </summary>
    private string paymentServerId = string.Empty;
    public string PaymentServerId {
        get {
            return paymentServerId;
        } 
        set {
            paymentServerId = value; 
        }
    }
    /// <summary>
    /// Only use when manual pop webview for myCard.
    /// </summary>
    public void ShowMyCard()
    {
        if (Application.isEditor)
        {
            return;
        }
        if (CustomDefine.IsMyCardDefine())
        {
            Funplus.FunplusThirdPartyPayment.Instance.Show(string.Empty);
        }
    }
    private void OnTriggerBuyCallback()
    {
        TriggerBuy();
    }

    public void TriggerBuy()
    {
        string content = "TriggerBuy";
        if (payment != null)
        {
            content = "TriggerBuy:" + payment.ProductId;
        }

        if (payment != null && !string.IsNullOrEmpty(payment.ProductId) && GameEngine.IsReady())
        {
            //Check IAP purchase available
            IAPStorePackage package = IAPStorePackagePayload.Instance.GetAvailablePackage(payment.ProductId);
            if (package != null)
            {
                IAPStorePackagePayload.Instance.BuyProduct(package.package.productId, package.id, package.group_id, null);
                content = "Trigger Call SDK Buy:" + payment.ProductId;
                payment.ProductId = string.Empty;
            }
        }
    }


    /// <summary>
    /// Initializes the Payment delegate and FunplusPayment instance.
    /// </summary>
    public void Initialize()
    {
        if (!init)
        {
            init = true;
            payment = new FunplusPaymentAgent();
            payment.OnBuyCallBack += OnBuyCallback;
            payment.OnTriggerBuy += OnTriggerBuyCallback;
        }

        FunplusPayment.Instance.SetDelegate(payment);
        
        

        if(CustomDefine.IsMyCardDefine())
        {
            Funplus.FunplusThirdPartyPayment.Instance.SetDelegate(payment);
        }
              
        GetProductList();
    }

    /// <summary>
    /// Fetch white list
    /// </summary>
    public void GetPayStatus()
    {        
        //send request to check...
        RequestManager.inst.SendLoader("player:checkShieldingPay", Utils.Hash("uid", PlayerData.inst.uid, "currency_code", GetCurrencyCode()), OnWhiteListCallBack, true, false);        
    }

    /// <summary>
    /// On get white list returned.
    /// </summary>
    /// <param name="success"></param>
    /// <param name="result"></param>
    private void OnWhiteListCallBack(bool success, object result)
    {
        if (success)
        {            
            Hashtable inData = result as Hashtable;

            HasWhiteList = false;
            _needFetchProductList = false;
            _needUpdateClient = false;

            if(inData != null && inData.ContainsKey("status") && inData["status"] != null)
            {
                string b1 = inData["status"].ToString();
                b1 = b1.Trim();
                HasWhiteList = (b1 == "1");
            }

            if (inData != null && inData.ContainsKey("refresh_product_list") && inData["refresh_product_list"] != null)
            {
                string b = inData["refresh_product_list"].ToString();
                b = b.Trim();
                _needFetchProductList = (b == "1");
            }

            if (inData != null && inData.ContainsKey("permitlist") && inData["permitlist"] != null)
            {
                SetPermitlist(inData["permitlist"]);
            }

            if(inData != null && inData.ContainsKey("forbidden_platform") && inData["forbidden_platform"] != null)
            {
                SetPlatformlist(inData["forbidden_platform"]);
            }

            //recharge_limit 
            if (inData != null && inData.ContainsKey("recharge_limit") && inData["recharge_limit"] != null)
            {
                string b = inData["recharge_limit"].ToString();
                b = b.Trim();
                _needUpdateClient = (b == "0");
            }            
        }
    }

    /// <summary>
    /// Need fetch product list to open iap setting to re-buy this merchant information.
    /// </summary>
    public void GetProductList()
    {
        //fetch payments
        FunplusPayment.Instance.StartHelper();
    }

    /// <summary>
    /// Fetch productlist and buy it.
    /// </summary>
    private void FetchProductList()
    {
        payment.OnFetchProductListFinish += OnFetchFinish;

        GetProductList();
    }

    /// <summary>
    /// Last step before all id ready.
    /// </summary>
    private void OnFetchFinish()
    {
        payment.OnFetchProductListFinish -= OnFetchFinish;
        if (!GameEngine.IsReady())
        {
            return;
        }

        RequestManager.inst.SendRequest("player:checkShieldingPay", Utils.Hash("uid", PlayerData.inst.uid, "currency_code", GetCurrencyCode()), OnWhiteListRequestCallBack, true);
    }

    /// <summary>
    /// Only pop bi when request success.
    /// </summary>
    /// <param name="success"></param>
    /// <param name="result"></param>
    private void OnWhiteListRequestCallBack(bool success, object result)
    {
        OnWhiteListCallBack(success, result);

        if(_records.Count > 0)
        {
            PurchaseRecord record = _records.Pop(); 

            string content = string.Empty;
            if(IsForbiddenBuy(record.ProductId, out content))
            {
                string title = I2.Loc.ScriptLocalization.Get("iap_payment_3rdparty_cancel_title");
                content = "iap_payment_3rdparty_violation_description";
                string message = I2.Loc.ScriptLocalization.Get(content);

                Funplus.FunplusSdkUtils.Instance.ShowAlert(title, message, "OK");

                if (callBack != null)
                    callBack(false);
                callBack = null;
                return;
            }

            FunplusPayment.Instance.Buy(record.ProductId, record.ServerId, record.ThroughCargo);
            //clear all backup, whatever empty callback
            _records.Clear();
        }
    }
    /// <summary>
    /// PurchaseRecord.
    /// </summary>
    private class PurchaseRecord
    {
        private string _productId = string.Empty;
        private string _serverId = string.Empty;
        private string _throughCargo = string.Empty;

        public PurchaseRecord(string productId, string serverId, string throughCargo)
        {
            _productId = productId;
            _serverId = serverId;
            _throughCargo = throughCargo;
        }

        public string ProductId
        {
            get
            {
                return _productId;
            }
        }

        public string ServerId
        {
            get
            {
                return _serverId;
            }
        }

        public string ThroughCargo
        {
		    get
		    {
    			return _throughCargo;
    		}
		}
    }
                
    private void OnBuyCallback(bool success)
    {
        if (!success && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string title = I2.Loc.ScriptLocalization.Get("iap_payment_3rdparty_cancel_title");
            string content = "account_apple_payment_failed_description";
            string message = I2.Loc.ScriptLocalization.Get(content);
            Funplus.FunplusSdkUtils.Instance.ShowAlert(title, message, "OK");
        }

        if (callBack != null)
        {
            callBack(success);

            //when success.
            if (success)
            {
                TrackEvent.Instance.Trace("purchase", TrackEvent.Type.Adjust);

                //2016-12-12 new facebook v4.19.1 for ad.
                double value = GetRealPrice(productId, string.Empty);
                string currencyCode = GetCurrencyCode(productId, string.Empty);

                TrackEvent.Instance.TracePurchaseToFB((float)value, currencyCode, fbParam);
            }
        }
    }

    /// <summary>
    /// Gets the currency code in human-readable text corresponding to the developer's desired charge domain.
    /// </summary>
    /// <param name="productId">The product id.</param>
    public string GetCurrencyCode(string productId, string payId)
    {
        FunplusProduct product = PaymentManager.Instance.GetProduct(productId);

        if (product != null)
        {
            return product.PriceCurrencyCode;
        }
        return "$"; //currency symbol
    }

    /// <summary>
    /// Gets the product Price in the actual charge domain.
    /// </summary>
    /// <param name="productId"></param>
    /// <returns></returns>
    public double GetRealPrice(string productId, string payId)
    {
        FunplusProduct product = PaymentManager.Instance.GetProduct(productId);

        if (product != null)
        {
            return product.Price / 1000000.0;
        }
        else
        {
            ConfigIAPFakePriceInfo res = ConfigManager.inst.DB_IAPPrice.Get(payId);
            if (res != null)
            {
                return res.price;
            }
        }

        return 0;
    }

    public string GetFormattedPrice(string productId, string payId)
    {
        FunplusProduct product = PaymentManager.Instance.GetProduct(productId);

        if (product != null)
        {
            if(product.GetPriceCurrencyCode() == "AED")
            {
                return "AED" + (product.Price / 1000000.0).ToString("f2");
            }
            return product.GetFormattedPrice();
        }
        else
        {
            ConfigIAPFakePriceInfo res = ConfigManager.inst.DB_IAPPrice.Get(payId);
            if (res != null)
            {
                return "$" + res.price.ToString("f2");
            }
        }

        return "N/A";
    }
    /// <summary>
    /// Determines whether the payment manager is ready.
    /// </summary>
    /// <returns><c>true</c> if this instance is ready; otherwise, <c>false</c>.</returns>
    public bool IsReady
    {
        get
        {
            return payment.Products != null;
        }
    }

    /// <summary>
    /// Gets the all purchasable product(s) that match against the list of productIds.
    /// </summary>
    public List<FunplusProduct> ProductList
    {
        get
        {
            if (payment != null)
            {
                return payment.Products;
            }
            else
            {
                return null;
            }
        }
    }

    public string GetCurrencyCode()
    {
        List<FunplusProduct> list = ProductList;
        if (list != null)
        {
            for (int i = 0; i < list.Count; ++i)
            {
                return list[i].PriceCurrencyCode;                
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Gets the product specified by product id.
    /// </summary>
    /// <returns>The product.</returns>
    /// <param name="id">Identifier.</param>
    public FunplusProduct GetProduct(string id)
    {
        List<FunplusProduct> list = ProductList;
        if (list != null)
        {
            FunplusProduct prod;
            for (int i = 0; i < list.Count; ++i)
            {
                prod = list[i];
                if (prod.GetProductId() == id)
                {
                    return prod;
                }
            }
        }
        return null;
    }


    /// <summary>
    /// is a paid user or not.
    /// </summary>
    public bool IsPaidUser
    {
        get
        {
            DB.StatsData statData = DB.DBManager.inst.DB_Stats.Get("pay_count");
            if (statData != null && statData.count > 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Push BI when start buy.
    /// </summary>
    /// <param name="product"></param>
    protected void PushBI(string pruductId, string productName)
    {
        if (Funplus.FunplusSdk.Instance.IsSdkInstalled())
        {
            BIStep productID = new BIStep();
            productID.value = pruductId;
            productID.key = "product_id";

            BIStep pName = new BIStep();
            pName.value = productName;
            pName.key = "product_name";

            BIStep categoryName = new BIStep();
            categoryName.value = UI.UIManager.inst.ExistAutoOpened ? "1" : "0";
            categoryName.key = "is_active";
                        
            BIDataFormat data = new BIDataFormat();
            data.d_c1 = productID;
            data.d_c2 = pName;
            data.d_c3 = categoryName;
            
            string content = Utils.Object2Json(data);
            Funplus.FunplusBi.Instance.TraceEvent("payment_start", content);
        }
    }

    /// <summary>
    /// Blocks buy product.
    /// </summary>
    /// <param name="productId">Product identifier.</param>
    /// <param name="callback">Callback.</param>
    Coroutine m_Coroutine = null;
    System.Action OnPurchaseFinished = null;
    public void BlockBuyProduct(string productId, string packageName, string groupName, System.Action<bool> callback, System.Action finish = null)
    {
        OnPurchaseFinished = finish;

        //locker
        StartCoroutine();

        UI.UIManager.inst.ShowManualBlocker();
        MessageHub.inst.GetPortByAction("payment_success").AddEvent(OnPushPaymentSuccess);
        Instance.BuyProduct(productId, packageName, groupName, string.Empty, success =>
        {
            //兜底保护
            if (false == success)
            {
                OnPushPaymentSuccess(null);
            }

            if (callback != null)
                callback(success);
        });
    }

    private void OnPushPaymentSuccess(object result)
    {
        MessageHub.inst.GetPortByAction("payment_success").RemoveEvent(OnPushPaymentSuccess);
        UI.UIManager.inst.HideManualBlocker();
        StopCoroutine();

        if (OnPurchaseFinished != null)
        {
            OnPurchaseFinished();
        }
    }
    private void StartCoroutine()
    {
        StopCoroutine();
        m_Coroutine = Utils.ExecuteInSecs(10f, () => 
        {
            OnPushPaymentSuccess(null);
        });
    }

    private void StopCoroutine()
    {
        if (null != m_Coroutine)
        {
            Utils.StopCoroutine(m_Coroutine);
            m_Coroutine = null;
        }
    }

    private string GetNoLoginDesc()
    {
        string key = "account_googleplay_no_login_error";
        switch (CustomDefine.Channel)
        {
            case CustomDefine.ChannelEnum.Amazon:
                key = "account_amazon_no_login_error";
                break;
            case CustomDefine.ChannelEnum.Onestore:
                if (OneStorePayAndroid.Instance.NoProductListErrorMessage != string.Empty)
                {
                    key = OneStorePayAndroid.Instance.NoProductListErrorMessage;
                }
                else
                {
                    key = I2.Loc.ScriptLocalization.Get("account_onestore_no_login_error");
                }
                break;
            case CustomDefine.ChannelEnum.Samsung:
                key = "account_samsung_no_login_error";
                break;
        }

        return I2.Loc.ScriptLocalization.Get(key);
    }

    /// <summary>
    /// Buies the product.
    /// </summary>
    /// <param name="productId">Product identifier.</param>
    /// <param name="throughCargo">Through cargo.</param>
    /// <param name="callback">Callback.</param>
    public void BuyProduct(string productId, string packageName = "", string groupName = "", string orderId = "", Action<bool> callBack = null)
    {
        if (ProductList == null || (ProductList != null && ProductList.Count == 0))
        {
            if (callBack != null)
            {
                callBack(false);
            }

            //No user login.
            if (Application.platform == RuntimePlatform.Android)
            {
                string content = GetNoLoginDesc();
                string title = I2.Loc.ScriptLocalization.Get("account_warning_title");
                string okay = I2.Loc.ScriptLocalization.Get("id_uppercase_okay");
                string cancel = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
                UI.UIManager.inst.ShowConfirmationBox(title, content, okay, cancel, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);
            }
            return;
        }
        try {
            if (_needUpdateClient)
            {
                NeedUpdateHandler();
                if (callBack != null)
                {
                    callBack(false);
                }
                return;
            }
            fbParam.Clear();

            //2016-1-19
            this.callBack = callBack;
            
            string throughCargo = PlayerData.inst.uid.ToString() + "|" + packageName + "|" + groupName + "|" + paymentServerId + "|" + orderId;

            //Push BI
            PushBI(productId, groupName + ":" + packageName);

            //facebook delegate events info.
            fbParam.Add("fb_content_id", productId);
            fbParam.Add("Package Name", packageName);
            fbParam.Add("Group Name", groupName);
            fbParam.Add("Payment Server", paymentServerId);

            this.productId = productId;  

            PushWhiteListBI(productId, packageName, throughCargo);

            string contentKey = string.Empty;
            if (IsForbiddenBuy(productId ,out contentKey))
            {
                string title = I2.Loc.ScriptLocalization.Get("iap_payment_3rdparty_cancel_title");
                contentKey = "iap_payment_3rdparty_violation_description";
                string message = I2.Loc.ScriptLocalization.Get(contentKey);
                Funplus.FunplusSdkUtils.Instance.ShowAlert(title, message, "OK");
                if (callBack != null)
                    callBack(false);
                this.callBack = null;
                return;
            }
                        
            Buy(productId, paymentServerId, throughCargo);
        }catch{}
    }
    
    private void NeedUpdateHandler()
    {
        string content = I2.Loc.ScriptLocalization.Get("account_temporary_unable_topup_update_description");
        string title = I2.Loc.ScriptLocalization.Get("account_temporary_unable_topup_title");
        string okay = I2.Loc.ScriptLocalization.Get("id_uppercase_update");
        UI.UIManager.inst.ShowConfirmationBox(title, content, okay, okay, ChooseConfirmationBox.ButtonState.OK_CENTER, HandleUpdateBtnClick, HandleUpdateBtnClick, HandleUpdateBtnClick);
    }

    private void HandleUpdateBtnClick()
    {        
        if (!string.IsNullOrEmpty(NetApi.inst.UpdateURL))
        {
            Application.OpenURL(NetApi.inst.UpdateURL);
        }
    }

    /// <summary>
    /// Buy the specified productId, serverId and params(cargo or others).
    /// </summary>
    /// <param name="productId">product id.</param>
    /// <param name="serverId">payment serverId.</param>
    /// <param name="param">developer cargo or other param by self defined.</param>
    private void Buy(string productId, string serverId, string param)
    {
        if (_needFetchProductList)
        {
            PurchaseRecord record = new PurchaseRecord(productId, paymentServerId, param);
            _records.Push(record);
            FetchProductList();            
        }
        else
        {
            FunplusPayment.Instance.Buy(productId, paymentServerId, param);
        }
    }

    /// <summary>
    /// Buies the iap product.
    /// </summary>
    /// <param name="productId">IAP new payment product id</param>
    /// <param name="iapId">IAP Group Id; iap group 1 ~ 10 corresponding #productId1 ~ #productId10</param>
    /// <param name="packageName"></param>
    /// <param name="groupName"></param>
    /// <param name="callBack"></param>
    public void BuyIapProduct(string productId, string iapId, string packageName = "", string groupName = "", Action<bool> callBack = null)
    {
        if (ProductList == null || (ProductList != null && ProductList.Count == 0))
        {
            if (callBack != null)
            {
                callBack(false);
            }

            //No user login.
            if (Application.platform == RuntimePlatform.Android)
            {
                string content = GetNoLoginDesc();
                string title = I2.Loc.ScriptLocalization.Get("account_warning_title");
                string okay = I2.Loc.ScriptLocalization.Get("id_uppercase_okay");
                string cancel = I2.Loc.ScriptLocalization.Get("id_uppercase_cancel");
                UI.UIManager.inst.ShowConfirmationBox(title, content, okay, cancel, ChooseConfirmationBox.ButtonState.OK_CENTER, null, null, null);
            }
            return;
        }
        try
        {
            if (_needUpdateClient)
            {
                NeedUpdateHandler();
                return;
            }
            fbParam.Clear();

            //2016-1-19
            this.callBack = callBack;
            
            string throughCargo = PlayerData.inst.uid.ToString() + "|" + iapId + "|" + groupName + "|" + paymentServerId;

            //Push BI
            PushBI(productId, groupName + ":" + packageName);

            //facebook delegate events info.
            fbParam.Add("fb_content_id", productId);
            fbParam.Add("Package Name", packageName);
            fbParam.Add("Group Name", groupName);
            fbParam.Add("Payment Server", paymentServerId);

            this.productId = productId;

            PushWhiteListBI(productId, packageName, throughCargo);

            string contentKey = string.Empty;
            if (IsForbiddenBuy(productId, out contentKey))
            {
                string title = I2.Loc.ScriptLocalization.Get("iap_payment_3rdparty_cancel_title");
                contentKey = "iap_payment_3rdparty_violation_description";
                string message = I2.Loc.ScriptLocalization.Get(contentKey);
                Funplus.FunplusSdkUtils.Instance.ShowAlert(title, message, "OK");
                if (callBack != null)
                    callBack(false);
                this.callBack = null;
                return;
            }

            Buy(productId, paymentServerId, throughCargo);
        }
        catch { }
    }

    private bool IsForbiddenBuy(string productId, out string contentKey)
    {
        contentKey = string.Empty;
        string channel = CustomDefine.GetIAPChannel();

        if (_backPlatform.Contains(channel))
        {
            contentKey = "account_channel_payment_error";
            return true;
        }

        if (HasWhiteList)
        {
            if (!_permitlist.Contains(productId))
            {
                contentKey = "account_sdk_payment_error";
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// push white list bi.
    /// </summary>
    /// <param name="content"></param>
    private void PushWhiteListBI(string productId, string packageName, string throughCargo)
    {
        string channel = CustomDefine.GetChannel();
        if (HasWhiteList || _backPlatform.Contains(channel))
        {
            BIStep rn = new BIStep();
            rn.value = productId;
            rn.key = "product_id";

            BIStep money = new BIStep();
            money.value = GetCurrencyCode();
            money.key = "currency_code";

            BIStep act = new BIStep();
            act.value = throughCargo;
            act.key = "through_cargo";
            
            BIDataFormat data = new BIDataFormat();
            data.d_c1 = rn;
            data.d_c2 = money;
            data.d_c3 = act;
            string content = Utils.Object2Json(data);
            string eventName = "payment_forbidden";
            if (_backPlatform.Contains(channel))
            {
                eventName = "payment_platform_forbidden";
            }
            Funplus.FunplusBi.Instance.TraceEvent(eventName, content);
        }
    }

    public string GetPackageType()
    {
        string packageType = string.Empty;
#if UNITY_EDITOR || UNITY_IOS
        packageType = NativeManager.inst.GetOS();
#else
        switch (CustomDefine.Channel)
        {
            case CustomDefine.ChannelEnum.Amazon:
                {
                    packageType = "amazon";
                }
                break;
            case CustomDefine.ChannelEnum.Samsung:
                {
                    packageType = "samsung";
                }
                break;
			case CustomDefine.ChannelEnum.Onestore:
			{
				packageType = "onestore";
			}
			break;
            case CustomDefine.ChannelEnum.TORLAZO:
                {
                    packageType = "cn37";
                }
                break;
            case CustomDefine.ChannelEnum.Mycard:
            case CustomDefine.ChannelEnum.ALIPAY:
            case CustomDefine.ChannelEnum.WECHAT:
            case CustomDefine.ChannelEnum.OFFICIAL:
                packageType = "official";
                break;
            default:
                packageType = NativeManager.inst.GetOS();
                break;
        }
#endif
        return packageType;
    }
    /// <summary>
    /// 一次性转账APP ID
    /// </summary>
    private string _paymentAppId = string.Empty;
    public string PaymentAppId
    {
        get
        {
            return _paymentAppId;
        }
        set
        {
            _paymentAppId = value;
        }
    }

    /// <summary>
    /// Payment URL
    /// </summary>
    private string _paymentURL = string.Empty;
    public string PaymentUrl
    {
        get
        {
            return "https://" + _paymentURL;
        }

        set
        {
            _paymentURL = value;
        }
    }

    /// <summary>
    /// Payment Project.
    /// </summary>
    public string Project { get; set; }


    /// <summary>
    /// new config manager for se
    /// 是否打开config list merge配置。
    /// </summary>
    private bool _isOpenConfigMerge = true;
    public bool IsOpenConfigMerge
    {
        get
        {
            return true;
        }
        set
        {
            _isOpenConfigMerge = value;
        }
    }

    /// <summary>
    /// bi pay structor define.
    /// </summary>
    public class BIStep
    {
        public string key;
        public string value;
    }

    public class BIDataFormat
    {
        public BIStep d_c1;
        public BIStep d_c2;
        public BIStep d_c3;
    }
}
