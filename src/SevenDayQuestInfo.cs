/*
 * Defines the seven-day event's daily quests and daily rewards, each with a loader that keeps rows
 * by string ID and by internal id. Quest rows build their display text on each read by filling
 * localization parameters from Param1 and Param2. Reward rows flatten four fixed shop-item column
 * groups into lazily cached per-item maps.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using I2.Loc;

public class SevenDayQuestInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "day")]
    public int Day;
    [ConfigAttribute(Name = "sort")]
    public int Sort;
    [ConfigAttribute(Name = "type")]
    public string Type;
    [ConfigAttribute(Name = "param_1")]
    public string Param1;
    [ConfigAttribute(Name = "param_2")]
    public string Param2;
    [ConfigAttribute(Name = "description")]
    public string Desc;
    [ConfigAttribute(Name = "reward_id_1")]
    public long ItemId;
    [ConfigAttribute(Name = "reward_value_1")]
    public int ItemCount;

    /// <summary>
    /// Rebuilt on every read, with no caching.
    /// </summary>
    public string LocalDesc
    {
        get
        {
			if(string.IsNullOrEmpty(Desc))
			{
				return string.Empty;
			}
			Dictionary<string, string> param = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(Param1))
			{
				// Param1 fills placeholder "0" when present. For example, Param1 "3" gives {"0":
				// "3"}.
				param.Add("0", Param1);
			}
			if(Type == "epic_quest")
			{
				QuestGroupInfo info = ConfigManager.inst.DB_QuestGroup.GetData(Param1);
				// Uses the indexer rather than Add, so the quest group's localized name replaces
				// "0" if Param1 already put it there and adds it otherwise.
				if(info != null)
					param["0"] = Utils.XLAT(info.loc_name_id);
			}
            if (!string.IsNullOrEmpty(Param2))
            {
                // For equipment quests Param2 is a color key translated through "equip_color_" +
                // Param2. Other types pass Param2 through unchanged.
                var key = "equip_color_" + Param2;
                var equipColor = Param2;
                if (Type == "equipment")
                    equipColor = ScriptLocalization.Get(key, true);
                // Param2 takes the first free slot. Type "equipment", Param1 "3" and Param2 "blue"
                // give {"0": "3", "1": translation of "equip_color_blue"}, while an empty Param1
                // puts the color in "0".
                if (param.Count == 0)
                    param.Add("0", equipColor);
                else
                    param.Add("1", equipColor);
            }

			// With no parameters at all, the description key is translated as plain text.
			if(param.Count == 0)
				return ScriptLocalization.Get(Desc, true);
			return ScriptLocalization.GetWithPara(Desc, param, true);
        }
    }
}

public class ConfigSevenDayQuests
{
    public Dictionary<string, SevenDayQuestInfo> _datas;
    private Dictionary<long, SevenDayQuestInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    public ConfigSevenDayQuests() { }

    public void BuildDB(object res)
    {
        parse.Parse<SevenDayQuestInfo, string>(res as Hashtable, "ID", out _datas, out dicByUniqueId);
    }

    //清除
    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
            _datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }

    public bool Contains(long internalId)
    {
        return dicByUniqueId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return _datas.ContainsKey(id);
    }

    //通过内部ID
    public SevenDayQuestInfo GetData(long internalId)
    {
        // This overload checks for null, so it returns null after Clear. The string overload and
        // both Contains methods throw instead.
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public List<SevenDayQuestInfo> GetDataByDay(long day)
    {
		List<SevenDayQuestInfo> ret = new List<SevenDayQuestInfo>();
        foreach (var x in _datas.Values)
        {
            if (x == null)
                continue;
            if (x.Day == day)
            {
                ret.Add(x);
            }
        }

		// The result is ordered by Sort ascending. List.Sort is not stable, so rows with equal
		// Sort values can come back in any order.
		ret.Sort(Compare);

        return ret;
    }

	int Compare(SevenDayQuestInfo a, SevenDayQuestInfo b)
	{
		return a.Sort.CompareTo(b.Sort);
	}

    //通过ID
    public SevenDayQuestInfo GetData(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }
}

public class SevenDayRewardInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "day")]
    public int Day;
    [ConfigAttribute(Name = "Rewards", CustomParse=true, CustomType=typeof(Reward))]
    public Reward Rewards;

    [ConfigAttribute(Name = "shop_item_1")]
    public long SaleItem1;
    [ConfigAttribute(Name = "shop_item_max_1")]
    public int SaleItem1MaxCount;
    [ConfigAttribute(Name = "shop_item_price_1")]
    public int SaleItem1Price;
    [ConfigAttribute(Name = "shop_item_discount_1")]
    public float SaleItem1Discount;
    [ConfigAttribute(Name = "shop_item_2")]
    public long SaleItem2;
    [ConfigAttribute(Name = "shop_item_max_2")]
    public int SaleItem2MaxCount;
    [ConfigAttribute(Name = "shop_item_price_2")]
    public int SaleItem2Price;
    [ConfigAttribute(Name = "shop_item_discount_2")]
    public float SaleItem2Discount;
    [ConfigAttribute(Name = "shop_item_3")]
    public long SaleItem3;
    [ConfigAttribute(Name = "shop_item_max_3")]
    public int SaleItem3MaxCount;
    [ConfigAttribute(Name = "shop_item_price_3")]
    public int SaleItem3Price;
    [ConfigAttribute(Name = "shop_item_discount_3")]
    public float SaleItem3Discount;
    [ConfigAttribute(Name = "shop_item_4")]
    public long SaleItem4;
    [ConfigAttribute(Name = "shop_item_max_4")]
    public int SaleItem4MaxCount;
    [ConfigAttribute(Name = "shop_item_price_4")]
    public int SaleItem4Price;
    [ConfigAttribute(Name = "shop_item_discount_4")]
    public float SaleItem4Discount;

    private Dictionary<long, int> _saleItems;
    private Dictionary<long, int> _prices;
    private List<long> _salelist;
    private Dictionary<long, float> _discounts;
    /// <summary>
    /// Built on first read and then cached, so changes to the SaleItem fields afterwards are not
    /// reflected here.
    /// </summary>
    public Dictionary<long, int> SaleItems
    {
        get
        {
            if (_saleItems == null)
            {
                _saleItems = new Dictionary<long, int>();
                // Slots with an item id or max count of 0 or less are skipped. When two slots name
                // the same item, the first slot's count is kept.
                AddItem(_saleItems, SaleItem1, SaleItem1MaxCount);
                AddItem(_saleItems, SaleItem2, SaleItem2MaxCount);
                AddItem(_saleItems, SaleItem3, SaleItem3MaxCount);
                AddItem(_saleItems, SaleItem4, SaleItem4MaxCount);
            }
            return _saleItems;
        }
    }

    public Dictionary<long, int> Prices
    {
        get
        {
            if (_prices == null)
            {
                _prices = new Dictionary<long, int>();
                AddItem(_prices, SaleItem1, SaleItem1Price);
                AddItem(_prices, SaleItem2, SaleItem2Price);
                AddItem(_prices, SaleItem3, SaleItem3Price);
                AddItem(_prices, SaleItem4, SaleItem4Price);
            }
            return _prices;
        }
    }

    public List<long> SaleItemList
    {
        get
        {
            if (_salelist == null)
            {
                _salelist = new List<long>();
                // Unlike the dictionaries, this list filters on price rather than max count and
                // does not remove duplicates. A slot with item 1001, max 5 and price 0 therefore
                // appears in SaleItems but in neither Prices nor this list.
                AddItem(_salelist, SaleItem1, SaleItem1Price);
                AddItem(_salelist, SaleItem2, SaleItem2Price);
                AddItem(_salelist, SaleItem3, SaleItem3Price);
                AddItem(_salelist, SaleItem4, SaleItem4Price);
            }
            return _salelist;
        }
    }

    public Dictionary<long, float> Discounts
    {
        get
        {
            if (_discounts == null)
            {
                _discounts = new Dictionary<long, float>();
                // A discount of 0 or less leaves the item out of Discounts, so callers must treat
                // a missing key as no discount.
                AddDiscount(_discounts, SaleItem1, SaleItem1Discount);
                AddDiscount(_discounts, SaleItem2, SaleItem2Discount);
                AddDiscount(_discounts, SaleItem3, SaleItem3Discount);
                AddDiscount(_discounts, SaleItem4, SaleItem4Discount);
            }
            return _discounts;
        }
    }

    private void AddDiscount(Dictionary<long, float> saleItems, long itemId, float value)
    {
        if (itemId <= 0 || value <= 0)
            return;
        if (!saleItems.ContainsKey(itemId))
        {
            saleItems.Add(itemId, value);
        }
    }

    private void AddItem(Dictionary<long, int> saleItems, long itemId, int value)
    {
        if (itemId <= 0 || value <= 0)
            return;
        if (!saleItems.ContainsKey(itemId))
        {
            saleItems.Add(itemId, value);
        }
    }

    private void AddItem(List<long> saleItems, long itemId, int value)
    {
        if (itemId <= 0 || value <= 0)
            return;
        saleItems.Add(itemId);
    }
}

public class ConfigSevenDayRewards
{
    public Dictionary<string, SevenDayRewardInfo> _datas;
    private Dictionary<long, SevenDayRewardInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    public ConfigSevenDayRewards() { }

    public void BuildDB(object res)
    {
        parse.Parse<SevenDayRewardInfo, string>(res as Hashtable, "ID", out _datas, out dicByUniqueId);
    }

    /// <summary>
    /// Scans every row and returns the first whose Day matches, in dictionary enumeration order. It
    /// returns null when no row matches.
    /// </summary>
    public SevenDayRewardInfo GetRewardInfo(long day)
    {
        foreach (var x in _datas.Values)
        {
            if (x == null)
                continue;
            if (x.Day == day)
            {
                return x;
            }
        }
        return null;
    }

    //清除
    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
            _datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }

    public bool Contains(long internalId)
    {
        return dicByUniqueId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return _datas.ContainsKey(id);
    }

    //通过内部ID
    public SevenDayRewardInfo GetData(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    //通过ID
    public SevenDayRewardInfo GetData(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }
}
