// Stand-in for the WeChat Pay Android bridge (WechatPayAndroid), same wrapper shape as the game's
// AlipayAndroid. WeChat Pay is not on this machine: it adds no products, and a purchase is never paid:
// it answers OnPaymentPurchaseError to the payment object named by SetGameObject.
using UnityEngine;

public class WechatPayAndroid
{
    private const string PurchaseErrorMessage = "OnPaymentPurchaseError";
    private const string PurchaseErrorJson = "{\"errorCode\":9999,\"errorMsg\":\"WeChat Pay is not available\",\"errorLocalizedMsg\":\"\"}";

    private static readonly WechatPayAndroid _instance = new WechatPayAndroid();
    private string _targetGameObjectName;

    public static WechatPayAndroid Instance
    {
        get { return _instance; }
    }

    public void SetGameObject(string gameObjectName)
    {
        _targetGameObjectName = gameObjectName;
    }

    public void StartHelper()
    {
    }

    public void Buy(string productId, string serverId, string throughCargo)
    {
        GameObject target = string.IsNullOrEmpty(_targetGameObjectName) ? null : GameObject.Find(_targetGameObjectName);
        if (target != null)
        {
            target.BroadcastMessage(PurchaseErrorMessage, PurchaseErrorJson, SendMessageOptions.DontRequireReceiver);
        }
    }
}
