using System.Collections;

/// <summary>
/// Recharge rebate package event: loads the rebate package offer ("player:paymentPackage") at
/// start and, when the server opens a rebate event ("open_payment_return"), reloads it together
/// with the recharge rebate data.
/// </summary>
public class IapRebatePayload
{
    private static IapRebatePayload _instance;

    public static IapRebatePayload Instance
    {
        get
        {
            if (_instance == null)
                _instance = new IapRebatePayload();
            return _instance;
        }
    }

    private Hashtable _packageInfo;

    public Hashtable PackageInfo
    {
        get { return _packageInfo; }
    }

    public void Initialize()
    {
        RequestPackageInfo();
        MessageHub.inst.GetPortByAction("open_payment_return").AddEvent(OnRebateOpened);
    }

    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("open_payment_return").RemoveEvent(OnRebateOpened);
        _packageInfo = null;
    }

    private void RequestPackageInfo()
    {
        RequestManager.inst.SendLoader("player:paymentPackage", null, (ret, data) =>
        {
            if (ret)
                _packageInfo = data as Hashtable;
        }, true, false);
    }

    private void OnRebateOpened(object data)
    {
        RequestPackageInfo();
        RebateByRechargePayload.Instance.RequestServerData(null);
    }
}
