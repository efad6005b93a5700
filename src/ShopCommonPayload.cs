/*
 * Caches per-item purchase status for shops defined in the common_shop config tables, plus the
 * highest Merlin tower layer, behind a lazily created single instance. UpdateShopItemStatus clears
 * the cache, requests item:getCommonShopStatus from the server and passes the reply to
 * DecodeShopItemStatus. That method rebuilds entries keyed by shop main id and raises
 * OnShopItemStatusChanged. SecondCheckShopStatus rolls expired entries forward against server
 * time, and the getters combine the cache with config rows to report remaining purchases, refresh
 * times and what each shop charges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
/// <summary>
/// 各种基于common_shop表的商店的数据
/// </summary>
public class ShopCommonPayload
{
    public class ShopItemStatus
    {
        public long boughtCount;//已购买的次数
        public long expiresTime;//限购商品刷新时间的时间戳
    }
    #region 静态接口
    private static ShopCommonPayload _instance;
    public static ShopCommonPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ShopCommonPayload();
            }

            return _instance;
        }
    }
    #endregion

    #region 公共数据/接口
    /// <summary>
    /// 商品的状态信息 -- numInStockDic
    /// </summary>
    private Dictionary<long, ShopItemStatus> _shopItemStatusDict = new Dictionary<long, ShopItemStatus>();
    public Dictionary<long, ShopItemStatus> ShopItemStatusDict { get { return _shopItemStatusDict; } }
    /// <summary>
    /// 获得商店--分类的列表
    /// </summary>
    private Dictionary<string, string> _shopTitleKeyDict = null;
    /// <summary>
    /// Built from the group config on first read and reused while it is non-empty, so an empty
    /// result is rebuilt on the next read. When group ids repeat, the first name is kept.
    /// </summary>
    public Dictionary<string, string> ShopTitleKeyDict
    {
        get
        {
            if (_shopTitleKeyDict != null && _shopTitleKeyDict.Count>0)
            {
                return _shopTitleKeyDict;
            }
            _shopTitleKeyDict = new Dictionary<string, string>();
            List<ShopCommonGroup> groupList = ConfigManager.inst.DB_ShopCommonGroup.GetInfoList();
            if (groupList!=null)
            {
                for (int i=0; i<groupList.Count; i++)
                {
                    if (!_shopTitleKeyDict.ContainsKey(groupList[i].id))
                    {
                        _shopTitleKeyDict.Add(groupList[i].id, groupList[i].name);
                    }
                }
            }
            return _shopTitleKeyDict;
        }
    }
    /// <summary>
    /// Filled from magic_tower_layer in the status reply.
    /// </summary>
    private int _maxMerlinTowerLevel = 0;
    public int MaxMerlinTowerLevel { get { return _maxMerlinTowerLevel; } }
    /// <summary>
    /// 商店物品状态改变时回调。
    /// </summary>
    public Action OnShopItemStatusChanged = null;
    /// <summary>
    /// 读取通用商店的所有物品的状态
    /// </summary>
    public void UpdateShopItemStatus(Action<bool, object> callback = null)
    {
        // Cleared before the request goes out. Until the reply arrives, GetShopItemLeftCount
        // returns -1 and refresh times fall back to config.
        ClearShopItemStatus();
        MessageHub.inst.GetPortByAction("item:getCommonShopStatus").SendRequest(null,
            (bool ret, object data) =>
            {
                // Decoded whatever ret is; a reply that is not a Hashtable stops at the null check
                // without raising OnShopItemStatusChanged.
                DecodeShopItemStatus(data as Hashtable);
                if (callback!=null)
                {
                    callback(ret, data);
                }
            }, true);
    }
    /// <summary>
    /// 获得所需道具名字
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public string GetCostItemName(long groupId)
    {
        // Only the group's first row is consulted. The item's ID field is returned, or an empty
        // string when the group has no rows or the item is unknown.
        List<ShopCommonMain> dataList = ConfigManager.inst.DB_ShopCommonMain.GetShopData(groupId);
        if (dataList != null && dataList.Count > 0)
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(dataList[0].req_item_id);
            if (item != null)
            {
                return item.ID;
            }
        }
        return string.Empty;
    }
    /// <summary>
    /// 获得所花费货币的名字
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public string GetCostCoinName(long groupId)
    {
        List<ShopCommonMain> dataList = ConfigManager.inst.DB_ShopCommonMain.GetShopData(groupId);
        if (dataList != null && dataList.Count > 0)
        {
            return dataList[0].cost_coin;
        }
        return string.Empty;
    }
    /// <summary>
    /// 获得所花费道具的数量
    /// </summary>
    /// <param name="shopInfo"></param>
    /// <returns></returns>
    public long GetCostCount(ShopCommonMain shopInfo)
    {
        // Defaults to the bag count of the required item; the Merlin trials shop reports the
        // player's MerlinCoin balance instead.
        long count = ItemBag.Instance.GetItemCount(shopInfo.req_item_id);
        ShopCommonGroup groupInfo = ConfigManager.inst.DB_ShopCommonGroup.Get(shopInfo.group_id);
        if (groupInfo != null)
        {
            switch (groupInfo.id)
            {
                case "merlin_trials_shop":
                    count = PlayerData.inst.userData.MerlinCoin;
                    break;
            }
        }
        return count;
    }
    /// <summary>
    /// 获得所花费道具的数量
    /// </summary>
    /// <param name="groupId"></param>
    public long GetCostCount(long groupId)
    {
        // Returns zero when the group has no rows; otherwise the first row decides the count.
        List<ShopCommonMain> dataList = ConfigManager.inst.DB_ShopCommonMain.GetShopData(groupId);
        if (dataList != null && dataList.Count > 0)
        {
            return GetCostCount(dataList[0]);
        }
        return 0;
    }
    /// <summary>
    /// Uses the item's localized name when an item id above zero is required. Otherwise only the
    /// Merlin trials shop maps to a currency name, and other groups give an empty string.
    /// </summary>
    public string GetCostPropName(ShopCommonMain shopInfo)
    {
        string propName = string.Empty;
        if (shopInfo.req_item_id > 0)
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(shopInfo.req_item_id);
            if (item != null)
            {
                propName = item.LocName;
            }
        }
        else
        {
            ShopCommonGroup groupInfo = ConfigManager.inst.DB_ShopCommonGroup.Get(shopInfo.group_id);
            if (groupInfo != null)
            {
                switch (groupInfo.id)
                {
                    case "merlin_trials_shop":
                        propName = MerlinTrialsPayload.Instance.MerlinCoinName;
                        break;
                }
            }
        }
        return propName;
    }
    public string GetCostPropImagePath(string groupId)
    {
        switch (groupId)
        {
            case "merlin_trials_shop":
                return MerlinTrialsPayload.Instance.MerlinCoinImagePath;
            default:
                return string.Empty;
        }
    }
    /// <summary>
    /// A server expiry above zero takes precedence; otherwise the config refresh_time is returned,
    /// or -1 when the id is not in config.
    /// </summary>
    public long GetShopItemRefreshTime(long shopMainId)
    {
        if (_shopItemStatusDict.ContainsKey(shopMainId)
            && _shopItemStatusDict[shopMainId].expiresTime > 0)
        {
            return _shopItemStatusDict[shopMainId].expiresTime;
        }

        ShopCommonMain shopEntry = ConfigManager.inst.DB_ShopCommonMain.Get(shopMainId);
        if (shopEntry != null)
        {
            return shopEntry.refresh_time;
        }
        return -1;
    }
    /// <summary>
    /// Returns -1 when there is no server status or no config row, and passes a negative
    /// refresh_num through unchanged. Otherwise it returns the limit minus purchases; for example,
    /// a refresh_num of 5 with 2 bought gives 3.
    /// </summary>
    public long GetShopItemLeftCount(long shopMainId)
    {
        long leftCount = -1;
        if (_shopItemStatusDict.ContainsKey(shopMainId))
        {
            ShopCommonMain shopEntry = ConfigManager.inst.DB_ShopCommonMain.Get(shopMainId);
            if (shopEntry != null && _shopItemStatusDict.ContainsKey(shopMainId))
            {
                if (shopEntry.refresh_num < 0)
                {
                    leftCount = shopEntry.refresh_num;
                }
                else
                {
                    leftCount = shopEntry.refresh_num - _shopItemStatusDict[shopMainId].boughtCount;
                }
            }
        }
        return leftCount;
    }
    #endregion

    #region 私有接口
    /// <summary>
    /// Each entry whose expiry has reached server time moves forward by one refresh_time and has
    /// its purchases reset; for example, expires 1000 with refresh_time 3600 at time 1005 gives
    /// 4600. Only fields of the stored objects change, so enumerating Keys stays valid. The event
    /// fires once for each expired entry, including entries whose config has no positive
    /// refresh_time.
    /// </summary>
    public void SecondCheckShopStatus()
    {
        foreach (var key in _shopItemStatusDict.Keys)
        {
            if (_shopItemStatusDict[key].expiresTime > 0
                && _shopItemStatusDict[key].expiresTime <= NetServerTime.inst.ServerTimestamp)
            {
                ShopCommonMain shopEntry = ConfigManager.inst.DB_ShopCommonMain.Get(key);
                if (shopEntry != null && shopEntry.refresh_time > 0)
                {
                    _shopItemStatusDict[key].expiresTime += shopEntry.refresh_time;
                    _shopItemStatusDict[key].boughtCount = 0;
                }
                if (OnShopItemStatusChanged != null)
                {
                    OnShopItemStatusChanged();
                }
            }
        }
    }

    /// <summary>
    /// 清除商品状态数据
    /// </summary>
    public void ClearShopItemStatus()
    {
        _shopItemStatusDict.Clear();
    }
    /// <summary>
    /// 解析商品的状态信息
    /// </summary>
    /// <param name="data"></param>
    public void DecodeShopItemStatus(Hashtable data)
    {
        if (data == null)
        {
            return;
        }
        if (data.ContainsKey("items"))
        {
            Hashtable itemsDataList = data["items"] as Hashtable;//common_shop表main的id
            if (itemsDataList != null)
            {
                foreach (var key in itemsDataList.Keys)
                {
                    long shopId = 0L;
                    // A key that does not parse leaves shopId at 0 and is skipped along with other
                    // non-positive ids.
                    long.TryParse(key.ToString(), out shopId);
                    if (shopId > 0)
                    {
                        // Looked up by the key's string form, matching keys that are stored as
                        // strings.
                        Hashtable itemStatusData = itemsDataList[key.ToString()] as Hashtable;
                        if (itemStatusData != null)
                        {
                            long boughtCount = 0L;
                            long expiresTime = 0L;
                            DatabaseTools.UpdateData(itemStatusData, "bought", ref boughtCount);//已购买数（累计剩余时间则为剩余次数)
                            DatabaseTools.UpdateData(itemStatusData, "expires", ref expiresTime);//时间
                            ShopItemStatus statusInfo = new ShopItemStatus();
                            statusInfo.boughtCount = boughtCount;
                            statusInfo.expiresTime = expiresTime;
                            // Remove followed by Add replaces any existing entry for the id.
                            // Entries absent from this reply are kept, since the dictionary is not
                            // cleared here.
                            _shopItemStatusDict.Remove(shopId);
                            _shopItemStatusDict.Add(shopId, statusInfo);
                        }
                    }
                }
            }
        }
        if (data.ContainsKey("magic_tower_layer"))//梅林试炼最大层
        {
            // int.TryParse writes 0 on failure, so an unreadable value resets the level to 0.
            int.TryParse(data["magic_tower_layer"].ToString(), out _maxMerlinTowerLevel);
        }
        // Fires once per decoded reply, whether or not items were present.
        if (OnShopItemStatusChanged != null)
        {
            OnShopItemStatusChanged();
        }
    }
    #endregion
}
