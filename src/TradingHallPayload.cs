/*
 * Holds the client-side trading-hall state as a lazily created singleton and sends the player's
 * requests to the server's exchange endpoints. Each request method builds a Hashtable with uid and
 * listing fields, sends it through MessageHub, and on success hands the returned ArrayList to
 * Decode. Decode updates TradingData and raises OnSellDataUpdated or OnBuyDataUpdated so open
 * views can redraw. Initialize loads the player's listings, starts a once-per-second expiry check
 * and listens for "exchange_sell" pushes; Dispose removes those subscriptions and drops the data,
 * which TradingData recreates empty on the next access. Shelf limits, tax rate, refresh cooldown
 * and unlock rules come from game config, each with a default when the key is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using I2.Loc;

public class TradingHallPayload
{
    private static TradingHallPayload _instance;
    private TradingHallData _tradingData = new TradingHallData();
    /// <summary>
    /// Raised by Decode after the sell list changes, whether the change came from a request
    /// response or from a server push.
    /// </summary>
    public Action OnSellDataUpdated;
    public Action OnBuyDataUpdated;
    /// <summary>
    /// Maps server errno strings to localization keys. CheckErrorMessage shows a toast only for
    /// codes listed here and ignores all others.
    /// </summary>
    private Dictionary<string, string> _errorMessage = new Dictionary<string, string>()
    {
        {"3000011","toast_exchange_hall_item_sold_out"},
        {"3000021","toast_exchange_hall_purchase_fail_insufficient_gold"},
        {"3000031","toast_exchange_hall_purchase_fail_insufficient_items"},
        {"3000041","toast_exchange_hall_list_fail_insufficient_items"},
        {"3000061","exception_3000061"}
    };

    public static TradingHallPayload Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new TradingHallPayload();
            }
            return _instance;
        }
    }

    /// <summary>
    /// After Dispose has set the field to null, this creates an empty TradingHallData, so callers
    /// never receive null.
    /// </summary>
    public TradingHallData TradingData
    {
        get
        {
            if (_tradingData == null)
            {
                _tradingData = new TradingHallData();
            }
            return _tradingData;
        }
    }

    public Dictionary<string, string> ErrorMessage
    {
        get
        {
            return _errorMessage;
        }
    }

    public void Initialize()
    {
        RequestServerData();
        // The handler is removed before it is added, so calling Initialize twice still leaves one
        // handler.
        Oscillator.Instance.secondEvent -= OnSecondEvent;
        Oscillator.Instance.secondEvent += OnSecondEvent;
        MessageHub.inst.GetPortByAction("exchange_sell").AddEvent(ExchangeSellDataPush);
    }

    public void Dispose()
    {
        Oscillator.Instance.secondEvent -= OnSecondEvent;
        MessageHub.inst.GetPortByAction("exchange_sell").RemoveEvent(ExchangeSellDataPush);
        _tradingData = null;
    }

    /// <summary>
    /// 剩余时间换算为对应天数，标准传入D值
    /// </summary>
    /// <param name="seconds"></param>
    /// <returns></returns>
    public int HowManyDays(long seconds)
    {
        // Partial days are rounded up. For example, 90000 seconds is about 1.04 days and returns
        // 2, while zero or negative input returns 0.
        if (seconds > 0)
            return Mathf.CeilToInt(seconds / 86400f);
        else
            return 0;
    }

    /// <summary>
    /// Sets the id for the catalog's own level, then walks ParentCatalog upward for the higher
    /// levels. A null catalog, a level outside 1 to 3, or a missing parent leaves the caller's
    /// values as they were. For example, a level-2 catalog without a parent sets only catalog2Id.
    /// </summary>
    public void GetCatalogId(TradingHallCatalog catalog, ref long catalog1Id, ref long catalog2Id, ref long catalog3Id)
    {
        if (catalog == null)
        {
            return;
        }
        switch (catalog.CatalogLevel)
        {
            case 1:
                catalog1Id = catalog.CatalogId;
                break;
            case 2:
                catalog2Id = catalog.CatalogId;
                if(catalog.ParentCatalog != null)
                    catalog1Id = catalog.ParentCatalog.CatalogId;
                break;
            case 3:
                catalog3Id = catalog.CatalogId;
                if (catalog.ParentCatalog != null)
                {
                    catalog2Id = catalog.ParentCatalog.CatalogId;
                    if (catalog.ParentCatalog.ParentCatalog != null)
                        catalog1Id = catalog.ParentCatalog.ParentCatalog.CatalogId;
                }
                break;
        }
    }

    public TradingHallData.BuyGoodData GetBuyGoodDataById(long exchangeId)
    {
        // Returns null when no loaded buy entry has this exchange id.
        return TradingData.BuyGoodDataList.Find(x => x.ExchangeId == exchangeId);
    }

    /// <summary>
    /// 已经过期未领取数量
    /// </summary>
    public int GoodOverdueCount
    {
        get
        {
            List<TradingHallData.SellGoodData> unValidGoodList = TradingData.SellGoodDataList.FindAll(x => !x.IsValid);
            if (unValidGoodList != null)
                return unValidGoodList.Count;
            else
                return 0;
        }
    }

    public BagType GetBagType(long exchangeId)
    {
        // An unknown exchange id or any itemType other than the two equipment kinds gives
        // BagType.None.
        var bagType = BagType.None;
        var data = ConfigManager.inst.DB_ExchangeHall.Get(exchangeId);
        if (data != null)
        {
            if (data.itemType == "equipment")
            {
                bagType = BagType.Hero;
            }
            else if (data.itemType == "dk_equipment")
            {
                bagType = BagType.DragonKnight;
            }
        }
        return bagType;
    }

    /// <summary>
    /// Goes from the exchange entry to the item record, then to the equipment table for the entry's
    /// bag type, and returns that table's internalId. A result of 0 means the entry is not
    /// equipment or one of the lookups failed.
    /// </summary>
    public long GetEquipmentId(long exchangeId, long itemId)
    {
        var data = ConfigManager.inst.DB_ExchangeHall.Get(exchangeId);
        if (data != null)
        {
            if (data.itemType == "equipment" || data.itemType == "dk_equipment")
            {
                //把静态表id转为装备id
                BagType bagType = GetBagType(exchangeId);
                var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
                if (itemInfo != null)
                {
                    var equipInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(itemInfo.ID);
                    if (equipInfo != null)
                        return equipInfo.internalId;
                }
            }
        }
        return 0;
    }

    public int GetEquipmentEnhanced(long exchangeId)
    {
        int enhanced = 0;
        var data = ConfigManager.inst.DB_ExchangeHall.Get(exchangeId);
        if (data != null)
        {
            if (data.itemType == "equipment" || data.itemType == "dk_equipment")
            {
                // param1 of an equipment exchange entry holds the enhancement level; text that
                // cannot be parsed gives 0.
                int.TryParse(data.param1, out enhanced);
            }
        }
        return enhanced;
    }

    /// <summary>
    /// 最大售货架限制
    /// </summary>
    public int MaxShelfCount
    {
        get
        {
            // A missing key returns 0. The re-list check in TradingHallSellGoodSlot then treats
            // the shelf as full, because CurrentShelfCount >= 0 always holds.
            GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("exchange_hall_field_num");
            if (gameConfig != null)
            {
                return gameConfig.ValueInt;
            }
            return 0;
        }
    }

    /// <summary>
    /// 当前售货架货物数量
    /// </summary>
    public int CurrentShelfCount
    {
        get
        {
            // Only listings that are still valid count. For example, 3 live and 2 expired listings
            // give 3 toward MaxShelfCount.
            List<TradingHallData.SellGoodData> validGoodList = TradingData.SellGoodDataList.FindAll(x => x.IsValid);
            if (validGoodList != null)
                return validGoodList.Count;
            else
                return 0;
        }
    }

    public bool ShouldShowTradingHall
    {
        get
        {
            // A missing config key drops its condition, and when both keys are present both
            // conditions must hold. The kingdom-age rule turns days into seconds, e.g. a value of
            // 7 requires the server to have opened more than 604800 seconds before the current
            // server time.
            bool ret = true;
            GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("exchange_hall_stronghold_level_min");
            if (gameConfig != null)
            {
                ret = gameConfig.ValueInt <= PlayerData.inst.CityData.mStronghold.mLevel;
            }
            gameConfig = ConfigManager.inst.DB_GameConfig.GetData("exchange_hall_kingdom_open_time_min");
            if (gameConfig != null)
            {
                ret = ret && ((PlayerData.inst.ServerOpenTime + gameConfig.ValueInt * 24 * 3600) < NetServerTime.inst.ServerTimestamp);
            }
            return ret;
        }
    }

    public float TaxRate
    {
        get
        {
            GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("exchange_hall_transaction_tax_rate");
            if (gameConfig != null)
            {
                // The config value is cast to float; with no config entry the rate is 0.
                return (float)gameConfig.Value;
            }
            return 0f;
        }
    }

    public int AutoRefreshCD
    {
        get
        {
            GameConfigInfo gameConfig = ConfigManager.inst.DB_GameConfig.GetData("exchange_hall_auto_refresh_cd");
            if (gameConfig != null)
            {
                return gameConfig.ValueInt;
            }
            return 0;
        }
    }

    /// <summary>
    /// 请求服务器的数据，除了SellGood的数据，其它都是client进行请求
    /// </summary>
    public void RequestServerData()
    {
        //已上架的物品数据，这里主要是为了获取cd数据，所以直接进Sever请求，不请求list的数据
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        // Sent with SendLoader, not SendRequest, and a failed response is not passed on to anyone.
        // A success is decoded just as in GetSellGoods.
        MessageHub.inst.GetPortByAction("exchange:getSellGoods").SendLoader(postData, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as ArrayList, TradingHallData.ExchangeType.SELL);
            }
        }, true, false);
    }

    /// <summary>
    /// Decode runs before the callback, so OnSellDataUpdated listeners have already seen the new
    /// list by the time the callback runs. The callback also runs on failure, with ret set to
    /// false.
    /// </summary>
    public void GetSellGoods(bool blockScreen = true, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        MessageHub.inst.GetPortByAction("exchange:getSellGoods").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as ArrayList, TradingHallData.ExchangeType.SELL);
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, blockScreen);
    }

    public void RetrieveGood(long exchangeId, long equipmentId, long price, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("exchange_id", exchangeId);
        postData.Add("price", price);
        // equipment_id is sent only when positive, so a listing that is not equipment (id 0)
        // leaves the key out.
        if (equipmentId > 0)
        {
            postData.Add("equipment_id", equipmentId);
        }
        MessageHub.inst.GetPortByAction("exchange:retrieveGoods").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as ArrayList, TradingHallData.ExchangeType.SELL);
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// 进行上架物品
    /// </summary>
    /// <param name="exchangeId"></param>
    /// <param name="price"></param>
    /// <param name="amount"></param>
    /// <param name="callback"></param>
    public void SellGood(long exchangeId, int price, long amount, long equipmentId, bool isResell, long originPrice, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("exchange_id", exchangeId);
        postData.Add("price", price);
        postData.Add("amount", amount);
        // re_sell and origin_price are sent only when an existing listing is being put up again.
        if (isResell)
        {
            postData.Add("re_sell", 1);
            postData.Add("origin_price", originPrice);
        }
        if (equipmentId > 0)
        {
            postData.Add("equipment_id", equipmentId);
        }        
        MessageHub.inst.GetPortByAction("exchange:sell").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as ArrayList, TradingHallData.ExchangeType.SELL);
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// Sends the current catalog path along with the purchase, with -1 for each level GetCatalogId
    /// cannot fill. For example, a level-2 catalog whose parent has id 5 sends sort_1=5, sort_2=its
    /// own id and sort_3=-1. On success the response is decoded as buy data and a success toast is
    /// shown before the callback runs.
    /// </summary>
    public void BuyGood(long exchangeId, int price, long amount, TradingHallCatalog catalog, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.uid);
        postData.Add("exchange_id", exchangeId);
        postData.Add("price", price);
        postData.Add("amount", amount);

        var catalog1Id = -1L;
        var catalog2Id = -1L;
        var catalog3Id = -1L;
        Instance.GetCatalogId(catalog, ref catalog1Id, ref catalog2Id, ref catalog3Id);
        postData.Add("sort_1", catalog1Id);
        postData.Add("sort_2", catalog2Id);
        postData.Add("sort_3", catalog3Id);

        MessageHub.inst.GetPortByAction("exchange:buy").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as ArrayList, TradingHallData.ExchangeType.BUY);
                ShowBasicToast("toast_exchange_hall_buy_success", exchangeId, (int)amount);
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, true);
    }

    /// <summary>
    /// Unlike the sell requests, no uid is sent; the three catalog ids alone select the list.
    /// </summary>
    public void GetBuyGoods(long catalog1Id, long catalog2Id, long catalog3Id, bool blockScreen = true, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData.Add("sort_1", catalog1Id);
        postData.Add("sort_2", catalog2Id);
        postData.Add("sort_3", catalog3Id);
        MessageHub.inst.GetPortByAction("exchange:getList").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as ArrayList, TradingHallData.ExchangeType.BUY);
            }
            if (callback != null)
            {
                callback(ret, data);
            }
        }, blockScreen);
    }

    public void ShowFirstScene(int openTabIndex = 0)
    {
        TradingHallDlg.Parameter parameter = new TradingHallDlg.Parameter();
        parameter.openTabIndex = openTabIndex;
        UIManager.inst.OpenDlg("TradingHall/TradingHallDlg", parameter, true, true, true);
    }

    /// <summary>
    /// The toast parameters alternate key and value strings: "0" carries the localized item name
    /// and "1" the amount. Nothing is shown when the exchange entry or its item cannot be found.
    /// </summary>
    public void ShowBasicToast(string toastKey, long exchangeId, long amount)
    {
        var exchangeHall = ConfigManager.inst.DB_ExchangeHall.Get(exchangeId);
        if (exchangeHall != null)
        {
            var itemData = ConfigManager.inst.DB_Items.GetItem(exchangeHall.itemId);
            if (itemData != null)
            {
                ToastManager.Instance.AddBasicToast(
                    toastKey,
                    new string[] { "0", itemData.LocName, "1", amount.ToString() }).SetPriority(-1);
            }
        }
    }

    public void CheckErrorMessage(Hashtable data)
    {
        //目前特例处理服务器返回的Error Message
        if (data != null && data.ContainsKey("errno"))
        {
            // errno is compared as a string, so a numeric value from the server matches through
            // ToString, e.g. 3000021 maps to the insufficient-gold toast.
            string errorNo = data["errno"].ToString();
            if (ErrorMessage.ContainsKey(errorNo))
            {
                UIManager.inst.toast.Show(Utils.XLAT(ErrorMessage[errorNo]), null, 3.0f, true);
            }
        }
    }

    #region invoked method
    void OnSecondEvent(int time)
    {
        CheckSellGoodsOverdue();
    }

    /// <summary>
    /// 处理物品上架成功后的订阅数据
    /// </summary>
    /// <param name="data"></param>
    void ExchangeSellDataPush(object data)
    {
        if (data == null)
            return;
        Hashtable recievedData = data as Hashtable;
        if (recievedData != null)
        {
            long exchangeId = 0;
            long amount = 0;
            // The success toast is shown first, and the pushed list, if any, is decoded after it,
            // which makes sell-data listeners redraw.
            DatabaseTools.UpdateData(recievedData, "exchange_id", ref exchangeId);
            DatabaseTools.UpdateData(recievedData, "amount", ref amount);
            ShowBasicToast(exchangeId: exchangeId, amount: amount, toastKey: "toast_exchange_hall_sell_success");
            if (recievedData.ContainsKey("sell_goods_list"))
            {
                Decode(recievedData["sell_goods_list"] as ArrayList, TradingHallData.ExchangeType.SELL);
            }
        }
    }

    /// <summary>
    /// 定时check售货架物品的有效时间
    /// </summary>
    void CheckSellGoodsOverdue()
    {
        // Find returns the first listing whose ValidTime is exactly one second before the current
        // server time. So at most one expiry toast is shown per tick, and only on that one second;
        // a listing with ValidTime 1000 matches when the server time is 1001.
        TradingHallData.SellGoodData sellGoodData = TradingData.SellGoodDataList.Find(SearchSellGoodData);
        if (sellGoodData != null && sellGoodData.ExchangeId > 0)
        {
            ShowBasicToast(exchangeId: sellGoodData.ExchangeId, amount: sellGoodData.Amount, toastKey: "toast_exchange_hall_listed_item_expired");
        }

    }


    bool SearchSellGoodData(TradingHallData.SellGoodData x)
    {
        return x.ValidTime + 1 == NetServerTime.inst.ServerTimestamp;
    }

    /// <summary>
    /// Only the listeners for the decoded side are raised, and a type other than SELL or BUY raises
    /// neither.
    /// </summary>
    void Decode(ArrayList data, TradingHallData.ExchangeType type)
    {
        TradingData.Decode(data, type);
        if (type == TradingHallData.ExchangeType.SELL)
        {
            if (OnSellDataUpdated != null)
                OnSellDataUpdated();
        }
        else if (type == TradingHallData.ExchangeType.BUY)
        {
            if (OnBuyDataUpdated != null)
                OnBuyDataUpdated();
        }
    }
    #endregion
}
