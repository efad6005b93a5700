/*
 * Describes the items offered in the exchange hall and builds its category menus. BuildDB parses
 * rows by their id column, then keeps every non-null row that has an id in a list, in dictionary
 * order. The three GetCatalog methods read that list to collect distinct first-, second- and
 * third-level category ids under the chosen parents. Each result is sorted by the priority in the
 * matching sort table. ExchangeHallInfo works out quality, required level and enhancement level
 * from the item tables and param1 on each read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Config;
using UnityEngine;

public class ExchangeHallInfo
{
    public long internalId = 0;//缩小运行时同一引擎计算出来的
    [Config(Name = "id")]
    public string id;
    
    [Config(Name = "item_id")]
    public long itemId;
    
    [Config(Name = "item_type")]
    public string itemType;
    
    [Config(Name = "para1")]
    //英雄等级 (热卖道具)：0
    //宝石等级 (宝石)：宝石等级
    //装备强化等级 (装备)：装备强化等级
    public string param1;

    [Config(Name = "sort_1_id")]
    public long catalog1stId = 0;//物品1级分类
    
    [Config(Name = "sort_2_id")]
    public long catalog2ndId = 0;//物品2级分类
    
    [Config(Name = "sort_3_id")]
    public long catalog3rdId = 0;//物品3级分类
    
    [Config(Name = "freeze_time")]
    public int freezeTime;

    [Config(Name = "price")]
    public float itemPrice = 0;
    [Config(Name = "price_scale_1")]
    public float itemPriceScale1 = 0;
    [Config(Name = "price_scale_2")]
    public float itemPriceScale2 = 0;
    [Config(Name = "price_scale_3")]
    public float itemPriceScale3 = 0;
    [Config(Name = "price_scale_4")]
    public float itemPriceScale4 = 0;
    [Config(Name = "price_scale_5")]
    public float itemPriceScale5 = 0;
    [Config(Name = "price_scale_6")]
    public float itemPriceScale6 = 0;
    [Config(Name = "price_scale_7")]
    public float itemPriceScale7 = 0;
    [Config(Name = "price_scale_8")]
    public float itemPriceScale8 = 0;
    [Config(Name = "price_scale_9")]
    public float itemPriceScale9 = 0;
    [Config(Name = "price_scale_10")]
    public float itemPriceScale10 = 0;
    [Config(Name = "price_scale_11")]
    public float itemPriceScale11 = 0;

    /// <summary>
    /// Creates a new array on each read; index 0 holds price_scale_1 and index 10 holds
    /// price_scale_11.
    /// </summary>
    public float[] PriceScaleArray
    {
        get
        {
            return new float[] {  itemPriceScale1, itemPriceScale2, itemPriceScale3, itemPriceScale4, itemPriceScale5, 
                itemPriceScale6, itemPriceScale7, itemPriceScale8, itemPriceScale9, itemPriceScale10,
                itemPriceScale11};
        }
    }

    public int Quality
    {
        get
        {
            var itemSI = ConfigManager.inst.DB_Items.GetItem(itemId);
            if (itemSI != null)
            {
                return itemSI.Quality;
            }

            return 0;
        }
    }

    public bool IsEquipment
    {
        get
        {
            // A case-sensitive match on exactly two type strings. Any other itemType, including
            // null, counts as not equipment.
            if (itemType == "equipment" || itemType == "dk_equipment")
            {
                return true;
            }
            
            return false;
        }
    }

    /// <summary>
    /// 需求等级
    /// </summary>
    public int RequireLevel
    {
        get
        {
            // An item id with no item row gives 0, for equipment and other items alike.
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            if (itemInfo == null)
            {
                return 0;
            }
            
            if (IsEquipment)
            {
                // For equipment, the level comes from the equipment table for the bag type that
                // TradingHallPayload returns for this internalId. Only the Hero and DragonKnight
                // bag types are looked up. Any other type, or a missing equipment row, gives 0.
                // Non-equipment items use RequireLev from the item table.
                BagType type = TradingHallPayload.Instance.GetBagType(internalId);
                if (type == BagType.Hero || type == BagType.DragonKnight)
                {
                    if (itemInfo != null)
                    {
                        var info = ConfigManager.inst.GetEquipmentMain(type).GetData(itemInfo.ID);
                        if (info != null)
                        {
                            return info.heroLevelMin;
                        }
                    }
                }
            }
            else
            {
                return itemInfo.RequireLev;
            }

            return 0;
        }
    }

    public int Enhanced
    {
        get
        {
            int value = 0;
            if (IsEquipment)
            {
                // Text that is not an int, or a non-equipment row, gives 0, e.g. "7" gives 7 and
                // "" gives 0.
                int.TryParse(param1, out value);
            }
            return value;
        }
    }

    public int Prority
    {
        get
        {
            int value = 0;
            // The row id read as an int, e.g. "1203" gives 1203. An id that is not a number gives
            // 0.
            int.TryParse(id, out value);
            return value;
        }
    }
}

public class ConfigExchangeHall
{
    private Dictionary<string, ExchangeHallInfo> _datas;
    private Dictionary<long, ExchangeHallInfo> _dicByUniqueId;
    
    /// <summary>
    /// 交易行可选择界面所需物品数据列表
    /// </summary>
    private List<ExchangeHallInfo> _exchangeHallInfoList = new List<ExchangeHallInfo>();
    
    /// <param name="res">hashtable</param>
    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<ExchangeHallInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
        var infos = _datas.Values;
        var vator = infos.GetEnumerator();
        while (vator.MoveNext())
        {
            // Rows that are null or lack an id stay in the dictionaries but are left out of the
            // list. The list is not sorted.
            if (vator.Current == null) continue;
            
            if (!string.IsNullOrEmpty(vator.Current.id))
            {
                _exchangeHallInfoList.Add(vator.Current);
            }
        }
    }

    public ExchangeHallInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }

    public ExchangeHallInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }

    /// <summary>
    /// 获取交易行可以选择的物品数据
    /// </summary>
    public List<ExchangeHallInfo> GetExchangeHallInfoList()
    {
        // Returns the cached list itself, not a copy.
        return _exchangeHallInfoList;
    }

    public List<long> GetCatalog1List()
    {
        List<long> catalog1Ids = new List<long>();
        // Collects each distinct catalog1stId once, in first-seen order. List.Contains makes this
        // scan quadratic in the number of rows.
        for (int i = 0; i < _exchangeHallInfoList.Count; i++)
        {
            if (!catalog1Ids.Contains(_exchangeHallInfoList[i].catalog1stId))
            {
                catalog1Ids.Add(_exchangeHallInfoList[i].catalog1stId);
            }
        }

        // Sorted by ascending Sort1 priority. An id missing from Sort1 is placed after
        // the ids that have an entry.
        catalog1Ids.Sort((long a, long b) =>
        {
            var data1 = ConfigManager.inst.DB_ExchangeHallSort1.Get(a);
            var data2 = ConfigManager.inst.DB_ExchangeHallSort1.Get(b);
            if (data1 != null && data2 != null)
            {
                return data1.priority.CompareTo(data2.priority);
            }

            // false sorts before true, so the id that has a Sort1 row comes first. For example, a
            // with priority 2 and b with no row gives -1. Two missing ids compare equal.
            return (data1 == null).CompareTo(data2 == null);
        });
        return catalog1Ids;
    }

    public List<long> GetCatalog2List(long catalog1Id)
    {
        List<long> catalog2Ids = new List<long>();
        for (int i = 0; i < _exchangeHallInfoList.Count; i++)
        {
            // Only rows under catalog1Id are counted, and each catalog2ndId is added once. An
            // unknown catalog1Id gives an empty list.
            if (catalog1Id == _exchangeHallInfoList[i].catalog1stId && !catalog2Ids.Contains(_exchangeHallInfoList[i].catalog2ndId))
            {
                catalog2Ids.Add(_exchangeHallInfoList[i].catalog2ndId);
            }
        }

        // Follows the same ordering rule as GetCatalog1List, looking the ids up as internal ids in
        // the Sort2 table: ascending priority, with ids that have no Sort2 row placed last.
        catalog2Ids.Sort((long a, long b) =>
        {
            var data1 = ConfigManager.inst.DB_ExchangeHallSort2.Get(a);
            var data2 = ConfigManager.inst.DB_ExchangeHallSort2.Get(b);
            if (data1 != null && data2 != null)
            {
                return data1.priority.CompareTo(data2.priority);
            }

            return (data1 == null).CompareTo(data2 == null);
        });
        return catalog2Ids;
    }

    public List<long> GetCatalog3List(long catalog1Id, long catalog2Id)
    {
        List<long> catalog3Ids = new List<long>();
        for (int i = 0; i < _exchangeHallInfoList.Count; i++)
        {
            // A row must match both parent ids, so a third-level id appears only under the parent
            // pairs it is stored with.
            if (catalog1Id == _exchangeHallInfoList[i].catalog1stId
                && catalog2Id == _exchangeHallInfoList[i].catalog2ndId 
                && !catalog3Ids.Contains(_exchangeHallInfoList[i].catalog3rdId))
            {
                catalog3Ids.Add(_exchangeHallInfoList[i].catalog3rdId);
            }
        }

        // Sorts by ascending Sort3 priority, with unmatched ids last, as in the other two catalog
        // lists.
        catalog3Ids.Sort((long a, long b) =>
        {
            var data1 = ConfigManager.inst.DB_ExchangeHallSort3.Get(a);
            var data2 = ConfigManager.inst.DB_ExchangeHallSort3.Get(b);
            if (data1 != null && data2 != null)
            {
                return data1.priority.CompareTo(data2.priority);
            }

            return (data1 == null).CompareTo(data2 == null);
        });
        return catalog3Ids;
    }
}
