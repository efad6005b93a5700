/*
 * Holds the trading hall's current buy and sell listings as decoded from server data and answers
 * whether a given exchange can be bought or used. Decode replaces one list at a time, chosen by
 * ExchangeType, building a BuyGoodData or SellGoodData from each Hashtable entry. Each entry reads
 * its raw fields from the table, then looks up its item id in the exchange config by exchange id;
 * buy entries also add up their per-price quantities into a total. Availability, enhancement and
 * expiry are not stored but computed on each read from the payload, item bag, player data or
 * server time.
 */
using System.Collections;
using System.Collections.Generic;
using DB;

public class TradingHallData
{
    private List<BuyGoodData> _buyGoodDataList = new List<BuyGoodData>();
    private List<SellGoodData> _sellGoodDataList = new List<SellGoodData>();

    /// <summary>
    /// Checks only the first entry with this exchange id; it counts as buyable when that entry has
    /// a positive id and a positive total, so an exchange id of 0 or less always returns false.
    /// </summary>
    public bool HasThisGood2Buy(long exchangeId)
    {
        var buyGoodData = BuyGoodDataList.Find(x => x.ExchangeId == exchangeId);
        if (buyGoodData != null
            && buyGoodData.ExchangeId > 0
            && buyGoodData.ItemTotalCount > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike HasThisGood2Buy, the usability test is part of the search, so the first usable entry
    /// with this id is the one checked.
    /// </summary>
    public bool HasThisGoodInBuyAvailable(long exchangeId)
    {
        var buyGoodData = BuyGoodDataList.Find(x => x.ExchangeId == exchangeId && x.ThisGoodAvailable);
        if (buyGoodData != null
            && buyGoodData.ExchangeId > 0
            && buyGoodData.ItemTotalCount > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a throwaway entry from config alone, so the answer does not depend on whether the
    /// good is currently listed.
    /// </summary>
    public bool HasThisGoodAvailable(long exchangeId)
    {
        var buyData = new BuyGoodData(exchangeId);
        return buyData.ThisGoodAvailable;
    }

    public List<BuyGoodData> BuyGoodDataList
    {
        get
        {
            return _buyGoodDataList;
        }
    }

    public List<SellGoodData> SellGoodDataList
    {
        get
        {
            return _sellGoodDataList;
        }
    }

    /// <summary>
    /// Only the list named by type is touched and the other keeps its contents; null data empties
    /// that list, otherwise it is cleared and rebuilt in the order of the incoming array.
    /// </summary>
    public void Decode(ArrayList data, ExchangeType type)
    {
        if (data == null)
        {
            if (type == ExchangeType.BUY)
            {
                _buyGoodDataList.Clear();
            }
            else if (type == ExchangeType.SELL)
            {
                _sellGoodDataList.Clear();
            }
            return;
        }

        if (type == ExchangeType.BUY)
        {
            _buyGoodDataList.Clear();
            for (int i = 0; i < data.Count; i++)
            {
                // An element that is not a Hashtable becomes null here and the constructor returns
                // early, so an entry with default fields is still added.
                _buyGoodDataList.Add(new BuyGoodData(data[i] as Hashtable));
            }
        }
        else if (type == ExchangeType.SELL)
        {
            _sellGoodDataList.Clear();
            for (int i = 0; i < data.Count; i++)
            {
                _sellGoodDataList.Add(new SellGoodData(data[i] as Hashtable));
            }
        }
    }

    /// <summary>
    /// One buy listing: an exchange id with its price tiers, where each tier pairs a unit price
    /// with the quantity offered at that price.
    /// </summary>
    public class BuyGoodData
    {
        private long _exchangeId;                   /// <summary>
                                                    /// 交易ID
                                                    /// </summary>

        private long _itemId;                       /// <summary>
                                                    /// 物品ID
                                                    /// </summary>

        private long _itemTotalCount;               /// <summary>
                                                    /// 物品数量
                                                    /// </summary>

        private long _itemAveragePrice;             /// <summary>
                                                    /// 物品平均价格
                                                    /// </summary>

        private List<KeyValuePair<int, int>> _itemSaleUnitPrices = new List<KeyValuePair<int, int>>();  /// <summary>
                                                                                                        /// 物品销售价格
                                                                                                        /// </summary>

        public BuyGoodData(long exchangeId)
        {
            // This path fills only the exchange and item ids; tiers, total and average price stay
            // empty or 0.
            this._exchangeId = exchangeId;
            var cExchangeInfo = ConfigManager.inst.DB_ExchangeHall.Get(this._exchangeId);
            if (cExchangeInfo != null)
            {
                this._itemId = cExchangeInfo.itemId;
            }
        }

        public BuyGoodData(Hashtable data)
        {
            if (data == null)
            {
                return;
            }

            DatabaseTools.UpdateData(data, "exchange_id", ref this._exchangeId);
            DatabaseTools.UpdateData(data, "average_price", ref this._itemAveragePrice);

            // Tiers are rebuilt only when the key is present; without it the list stays empty and
            // the total below comes out 0.
            if (data.ContainsKey("price_and_quantity"))
            {
                this._itemSaleUnitPrices.Clear();

                var itemDic = data["price_and_quantity"] as Hashtable;
                if (itemDic != null)
                {
                    // Each key is a price and its value the quantity, read back through the
                    // price's string form; for example {"100": 3, "120": 2} yields tiers (100, 3)
                    // and (120, 2). Hashtable order is not defined, so the tiers are not sorted.
                    foreach (var key in itemDic.Keys)
                    {
                        int price = 0;
                        int count = 0;
                        int.TryParse(key.ToString(), out price);
                        int.TryParse(itemDic[price.ToString()].ToString(), out count);
                        _itemSaleUnitPrices.Add(new KeyValuePair<int, int>(price, count));
                    }
                }
            }

            // The total is recomputed from the tiers, so the example above gives 5.
            this._itemTotalCount = 0;
            for (int i = 0; i < this._itemSaleUnitPrices.Count; i++)
            {
                this._itemTotalCount += this._itemSaleUnitPrices[i].Value;
            }

            // The item id comes from config rather than from the server table; an exchange id
            // missing from config leaves it 0.
            var cExchangeInfo = ConfigManager.inst.DB_ExchangeHall.Get(this._exchangeId);
            if (cExchangeInfo != null)
            {
                this._itemId = cExchangeInfo.itemId;
            }
        }

        public long ExchangeId
        {
            get
            {
                return this._exchangeId;
            }
        }

        public long ItemId
        {
            get
            {
                return this._itemId;
            }
        }

        public long ItemTotalCount
        {
            get
            {
                return this._itemTotalCount;
            }
        }

        public long ItemAveragePrice
        {
            get
            {
                return this._itemAveragePrice;
            }
        }

        /// <summary>
        /// Resolved on each read from the payload by exchange and item id, whereas SellGoodData
        /// keeps the equipment id sent by the server.
        /// </summary>
        public long EquipmentId
        {
            get
            {
                return TradingHallPayload.Instance.GetEquipmentId(this._exchangeId, this._itemId);
            }
        }

        public int EquipmentEnhanced
        {
            get
            {
                return TradingHallPayload.Instance.GetEquipmentEnhanced(this._exchangeId);
            }
        }

        /// <summary>
        /// Equipment in the Hero and DragonKnight bags is usable when its minimum hero level is at
        /// most the player's hero level, with missing equipment info counting as unusable; every
        /// other bag type defers to the item bag's check on the item id.
        /// </summary>
        public bool ThisGoodAvailable
        {
            get
            {
                var bagType = TradingHallPayload.Instance.GetBagType(this._exchangeId);
                switch (bagType)
                {
                    case BagType.Hero:
                    case BagType.DragonKnight:
                        var equipInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(this.EquipmentId);
                        if (equipInfo != null)
                        {
                            if (equipInfo.heroLevelMin <= PlayerData.inst.heroData.level)
                            {
                                return true;
                            }
                        }
                        break;
                    default:
                        return ItemBag.Instance.CheckCanUse(this._itemId);
                }

                return false;
            }
        }

        public List<KeyValuePair<int, int>> ItemSaleUnitPrices
        {
            get
            {
                return _itemSaleUnitPrices;
            }
        }
    }

    /// <summary>
    /// One sell listing with unit price, quantity, expiry time and cooldown time.
    /// </summary>
    public class SellGoodData
    {
        private long _exchangeId;                   /// <summary>
                                                    /// 交易ID
                                                    /// </summary>

        private long _itemId;                       /// <summary>
                                                    /// 物品ID
                                                    /// </summary>

        private long _equipmentId;                  /// <summary>
                                                    /// 装备ID
                                                    /// </summary>

        private long _price;                        /// <summary>
                                                    /// 物品单价
                                                    /// </summary>

        private long _amount;                       /// <summary>
                                                    /// 物品个数
                                                    /// </summary>

        private long _validTime;                    /// <summary>
                                                    /// 物品销毁时间
                                                    /// </summary>

        private long _cooldownTime;                 /// <summary>
                                                    /// 冷却时间
                                                    /// </summary>

        public SellGoodData(int itemId)
        {
            // Only the item id is set; exchange id, price, amount and times stay 0.
            this._itemId = itemId;
        }

        public SellGoodData(long exchangeId, long itemId, int price, long amount, long equipmentId = 0, long cooldownTime = 0)
        {
            this._exchangeId = exchangeId;
            this._itemId = itemId;
            // The price arrives as int and is widened to long.
            this._price = price;
            this._amount = amount;
            this._equipmentId = equipmentId;
            this._cooldownTime = cooldownTime;
        }

        public SellGoodData(Hashtable data)
        {
            if (data == null)
            {
                return;
            }

            // The cooldown time is not read from the table, so decoded entries keep 0 for it.
            DatabaseTools.UpdateData(data, "exchange_id", ref this._exchangeId);
            DatabaseTools.UpdateData(data, "equipment_id", ref this._equipmentId);
            DatabaseTools.UpdateData(data, "price", ref this._price);
            DatabaseTools.UpdateData(data, "quantity", ref this._amount);
            DatabaseTools.UpdateData(data, "ext_time", ref this._validTime);

            // As with buy entries, the item id is looked up from config by exchange id.
            var cExchangeInfo = ConfigManager.inst.DB_ExchangeHall.Get(this._exchangeId);
            if (cExchangeInfo != null)
            {
                this._itemId = cExchangeInfo.itemId;
            }
        }

        public long ExchangeId
        {
            get
            {
                return this._exchangeId;
            }
        }

        public long ItemId
        {
            get
            {
                return this._itemId;
            }
        }

        public long EquipmentId
        {
            get
            {
                return this._equipmentId;
            }
        }

        public int EquipmentEnhanced
        {
            get
            {
                return TradingHallPayload.Instance.GetEquipmentEnhanced(this._exchangeId);
            }
        }

        public long Price
        {
            get
            {
                return this._price;
            }
        }

        public long Amount
        {
            get
            {
                return this._amount;
            }
        }

        public long ValidTime
        {
            get
            {
                return this._validTime;
            }
        }

        public bool IsValid
        {
            get
            {
                // The comparison is inclusive: with a valid time of 1000 the entry is still valid
                // at timestamp 1000 and expired at 1001.
                return NetServerTime.inst.ServerTimestamp <= this._validTime;
            }
        }

        public long CooldownTime
        {
            get
            {
                return this._cooldownTime;
            }
        }

        public bool IsCooldown
        {
            get
            {
                // Same inclusive comparison as IsValid but against the cooldown time, so a
                // cooldown of 0 reads as over once the server timestamp is positive.
                return NetServerTime.inst.ServerTimestamp <= this._cooldownTime;
            }
        }
    }

    /// <summary>
    /// BUY is 0 and SELL is 1; Decode leaves both lists untouched for any other value.
    /// </summary>
    public enum ExchangeType
    {
        BUY = 0,
        SELL,
    }
}
