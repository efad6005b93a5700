/*
 * Combines Alipay and WeChat Pay on Android behind one payment wrapper. Setup calls are forwarded
 * to both singletons, while Buy opens a popup where the player picks which wrapper handles the
 * purchase. Both wrappers receive the same target GameObject name, so their broadcasts reach one
 * receiver.
 */
using UnityEngine;
using UI;
using Funplus.Abstract;

public class AlipayWechatAndroid : BasePaymentWrapper
{
    //通知Gameobject，获取商品信息成功
    private const string FUNC_PAYMENT_INITIALIZE_SUCCESS = "OnPaymentInitializeSuccess";
	
    //通知Gameobject，通知获取商品信息失败
    private const string FUNC_PAYMENT_INITIALIZE_ERROR = "OnPaymentInitializeError";

    //通知Gameobject,充值失败
    private const string FUNC_NAME_PURCHASE_ERROR = "OnPaymentPurchaseError";
    
    //通知Gameobject，充值成功
    private const string FUNC_NAME_PAYMENT_PURCHASE_SUCCESS = "OnPaymentPurchaseSuccess";
    
    
    private static AlipayWechatAndroid _instance;
    private string _targetGameObjectName;
    private GameObject _targetGameObject;

    public AlipayWechatAndroid()
    {
    }

    private static readonly object locker = new object();
    public static AlipayWechatAndroid Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (locker)
                {
                    _instance = new AlipayWechatAndroid();
                }
            }

            return _instance;
        }
    }

    private GameObject TargetGameObject
    {
        get {
            // Unity's bool test treats a destroyed object as false, so the target is found again
            // by name after a scene change.
            if (!_targetGameObject) {
                _targetGameObject = GameObject.Find(_targetGameObjectName);
            }
            return _targetGameObject;
        }
    }
    
    // 设置支付成功后收到的 GameObject 消息目标
    public override void SetGameObject(string gameObjectName)
    {
        // Kept here for the None case in Buy, which broadcasts directly instead of through either
        // wrapper.
        _targetGameObjectName = gameObjectName;
        AlipayAndroid.Instance.SetGameObject(gameObjectName);
        WechatPayAndroid.Instance.SetGameObject(gameObjectName);
    }
    
    // 设置币种白名单
    public override void SetCurrencyWhitelist(string whitelist)
    {
       
    }
    // 判断用户订阅是否可以复购
    public override bool GetSubsRenewing(string productId)
    {
        return false;
    }

    // Android 弱化了订阅型支付以及复购概念，仅在 IOS 上服务端对此进行了处理
    public override bool CanCheckSubs()
    {
        return false;
    }
    // 恢复已购消费型支付
    public override void RestoreIAPCompletedTransactions()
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
        // Starts the Alipay wrapper first, then the WeChat one.
        AlipayAndroid.Instance.StartHelper();
        WechatPayAndroid.Instance.StartHelper();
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
        // The manual blocker is hidden while the popup waits for a choice. It is shown again as
        // soon as any mode is picked, including None.
        UIManager.inst.HideManualBlocker();
        IapPaymentModePopup.Parameter parameter = new IapPaymentModePopup.Parameter();
        parameter.Callback = (paymentMode) =>
        {
            UIManager.inst.ShowManualBlocker();
            switch (paymentMode)
            {
                case IapPaymentModePopup.PaymentMode.Alipay:
                    // The chosen wrapper receives the same arguments unchanged.
                    AlipayAndroid.Instance.Buy(productId, serverId, throughCargo);
                    break;
                case IapPaymentModePopup.PaymentMode.Wechat:
                    WechatPayAndroid.Instance.Buy(productId, serverId, throughCargo);
                    break;
                case IapPaymentModePopup.PaymentMode.None:
                    // Choosing None broadcasts a purchase error with an empty string as its
                    // payload.
                    TargetGameObject.BroadcastMessage(FUNC_NAME_PURCHASE_ERROR, string.Empty);
                    break;
            }
        };
        UIManager.inst.OpenPopup("IAP/IAPPaymentModePopup", parameter);
    }

}
