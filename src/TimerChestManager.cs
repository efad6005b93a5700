using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// The post's timer chest: a gift that gets ready every interval. Its state comes from
/// Gift:getTimerChestInfo ({"next_time", "interval", "gift_id", "gift_count"}); once collected
/// (TimerChestPopup, Gift:openTimerChest) the next one is due an interval later. The popup also
/// shows one promotion ("grab"): the month card while the player has none, else an available
/// store package, else the limited artifacts.
/// </summary>
public class TimerChestManager : MonoBehaviour
{
    const string POPUP = "TimerChestPopup";

    private long _nextTime;
    private long _interval = 3600;
    private long _giftId;
    private int _giftCount;

    /// <summary>The screen the popup opened from its promotion, and whether the popup is hidden behind it.</summary>
    public string openingDialog;
    public bool popupHiding;

    /// <summary>Seconds until the chest is ready (0 when it is).</summary>
    public long leftTime
    {
        get { return System.Math.Max(0L, _nextTime - NetServerTime.inst.ServerTimestamp); }
    }

    /// <summary>Whether a chest is waiting to be collected.</summary>
    public bool isPrepare
    {
        get { return _giftId > 0 && leftTime == 0; }
    }

    public void Init()
    {
        MessageHub.inst.GetPortByAction(PortType.GIFT_GET_TIMER_CHEST_INFO).SendRequest(Utils.Hash("uid", PlayerData.inst.uid), (ret, data) =>
        {
            Hashtable table = data as Hashtable;
            if (!ret || table == null)
                return;
            _nextTime = Utils.TryParseLong(table, "next_time");
            if (table.ContainsKey("interval"))
                _interval = Utils.TryParseLong(table, "interval");
            _giftId = Utils.TryParseLong(table, "gift_id");
            _giftCount = (int)Utils.TryParseLong(table, "gift_count");
        }, false);
    }

    /// <summary>The chest was collected: the next one is due an interval from now.</summary>
    public void resetRefreshTime()
    {
        _nextTime = NetServerTime.inst.ServerTimestamp + _interval;
    }

    public void OpenTimerChestPopup()
    {
        popupHiding = false;
        openingDialog = null;
        UIManager.inst.OpenPopup(POPUP, UpdateGrab());
    }

    /// <summary>The popup's data with the promotion to show now.</summary>
    public TimerChestPopup.Parameter UpdateGrab()
    {
        TimerChestPopup.Parameter param = new TimerChestPopup.Parameter();
        param.manager = this;
        param.giftId = _giftId;
        param.giftCount = _giftCount;
        MonthCardData monthCard = DBManager.inst.DB_MonthCard.Get(PlayerData.inst.uid);
        bool hasMonthCard = monthCard != null && NetServerTime.inst.UpdateTime <= monthCard.expiration_date;
        List<IAPStorePackage> packages = IAPStorePackagePayload.Instance.GetAvailablePackages();
        if (!hasMonthCard)
        {
            param.grabCode = "month_card";
        }
        else if (packages.Count > 0)
        {
            param.grabCode = "iap_package";
            param.packageGroup = packages[0].group;
        }
        else
        {
            param.grabCode = "artifact_limit";
        }
        return param;
    }
}
