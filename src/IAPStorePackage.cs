/*
 * Holds one package as sent by the server, together with the config records it refers to, and
 * derives purchase counts, saleability and remaining time from them. Decode fills the server
 * fields, then looks up the package, group, price and payment level from ConfigManager. The
 * derived properties read these lookups, so Decode must have run before they are used. Time checks
 * compare against NetServerTime.inst.ServerTimestamp.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// 集合了活动礼包的具体信息
/// </summary>
public class IAPStorePackage
{
    /// <summary>
    /// 礼包基本属性值
    /// 与礼包活动有关的三个值
    /// </summary>
    public string               id = string.Empty;              // 礼包ID
    public string               group_id = string.Empty;        // 礼包组ID
    public long                 startTime;                      // 活动开始时间
    public long                 endTime;                        // 活动结束时间
    public long                 quantity;                       // 已购买次数
    public long                 max_quantity;                   // 最大购买次数
    public long                 pay_quantity;                   // 显示购买次数
    public bool                 isSpecialOffer      = false;    // 是否活动礼包

    /// <summary>
    /// config_iap_package_info.json
    /// </summary>
    public IAPPackageInfo       package;

    /// <summary>
    /// config_iap_package_group_info.json
    /// </summary>
    public IAPPackageGroupInfo  group;

    /// <summary>
    /// config_iap_price.json
    /// </summary>
    
    public ConfigIAPFakePriceInfo priceInfo;
    public int paymentLevel;

    /// <summary>
    /// 下一个礼包ID
    /// </summary>
    public long NextPackageId
    {
        get
        {
            // Position of this package inside its group; the next id is the one at the following
            // position.
            int vIndex = group.GetPackagePosition(package.internalId);
            return group.GetPackageIdByPosition(vIndex + 1);
        }
    }

    /// <summary>
    /// 已购买次数
    /// </summary>
    public long PurchaseCount
    {
        get { return quantity; }
    }

    /// <summary>
    /// 最大购买次数
    /// </summary>
    public long MaxPurchaseCount
    {
        get { return max_quantity; }
    }

    /// <summary>
    /// 剩余购买次数
    /// </summary>
    public long LeftPurchaseCount
    {
        // For example, max_quantity 3 and quantity 1 give 2 purchases left; CanPurchase needs this
        // to be above 0.
        get { return max_quantity - quantity; }
    }

    /// <summary>
    /// 可否购买
    /// 售卖时间
    /// </summary>
    public bool CanPurchase
    {
        get
        {
            // The group must be on sale (IsSale 1), and for packages with an alliance reward group
            // the player must be in an alliance.
            if(group.IsSale != 1)
            {
                return false;
            }

            // need alliance
            if(package.alliance_reward_group != 0 && PlayerData.inst.allianceId == 0)
            {
                return false;
            }

            int nNetServerTime = NetServerTime.inst.ServerTimestamp;
            // A group StartDate or EndDate of 0 leaves that side open, while the package's own
            // startTime and endTime always apply, both bounds inclusive. For example, at server
            // time 1000 with start 900, end 1100, EndDate 0 and 2 purchases left, the result is
            // true.
            return
               LeftPurchaseCount > 0
               && (group.StartDate == 0 || group.StartDate <= nNetServerTime)
                   && (group.EndDate == 0 || nNetServerTime <= group.EndDate)
               && startTime <= nNetServerTime
               && nNetServerTime <= endTime;
        }
    }

    /// <summary>
    /// 从服务端数据解析礼包
    /// </summary>
    /// <param name="data"></param>
    public void Decode(Hashtable data)
    {
        // parse promotion package
        DB.DatabaseTools.UpdateData(data, "id", ref id);
        DB.DatabaseTools.UpdateData(data, "group_id", ref group_id);
        DB.DatabaseTools.UpdateData(data, "start_time", ref startTime);
        DB.DatabaseTools.UpdateData(data, "end_time", ref endTime);
        DB.DatabaseTools.UpdateData(data, "quantity", ref quantity);
        DB.DatabaseTools.UpdateData(data, "max_quantity", ref max_quantity);
        DB.DatabaseTools.UpdateData(data, "pay_quantity", ref pay_quantity);
        package = ConfigManager.inst.DB_IAPPackage.Get(id);
        group = ConfigManager.inst.DB_IAPPackageGroup.Get(group_id);
        priceInfo = ConfigManager.inst.DB_IAPPrice.Get(package.pay_id);
        paymentLevel = ConfigManager.inst.DB_IAPPaymentLevel.GetLevel(package.pay_id);
    }

    /// <summary>
    /// 时间转为秒
    /// </summary>
    /// <param name="date"></param>
    /// <returns></returns>
    public long ParsetTimeToLong(string date)
    {
        // Null or empty input gives -1.
        if (String.IsNullOrEmpty(date))
            return -1;

        // The epoch is shifted to local time, so the date is read as local time; a date one day
        // after local midnight on 1 Jan 1970 returns 86400. DateTime.Parse throws on text it
        // cannot parse.
        DateTime TimestampRef = TimeZone.CurrentTimeZone.ToLocalTime(DateTime.Parse("01/01/1970 00:00:00"));
        return (long)(DateTime.Parse(date) - TimestampRef).TotalSeconds;
    }

    /// <summary>
    /// 剩余时间
    /// </summary>
    public long LeftTime
    {
        get
        {
            int nNetServerTime = NetServerTime.inst.ServerTimestamp;
            // For example, endTime 5000, group EndDate 4000 and server time 3500 give realEndTime
            // 4000 and 500 seconds left; before startTime or after realEndTime the result is -1.
            long realEndTime = group.EndDate == 0 ? endTime : (endTime <= group.EndDate ? endTime : group.EndDate);
            if (startTime <= nNetServerTime && nNetServerTime <= realEndTime)
            {
                return (realEndTime - nNetServerTime);
            }
            return -1;
        }
    }

    /// <summary>
    /// 计算优先级
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public int CalculatePriority(int type)
    {
        // Maps a type code to a rank; for example, 7 gives 4, 0 to 2 give 1, and unlisted codes
        // give 0.
        switch (type)
        {
            case 5:
                return 5;
            case 7:
                return 4;
            case 3:
                return 3;
            case 4:
                return 2;
            case 0:
            case 1:
            case 2:
                return 1;
            default:
                return 0;
        }
    }
}
