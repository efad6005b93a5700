/*
 * Maps disband items to the reward items they yield. BuildDB fills dictionaries keyed by ID and by
 * internalId. GetAllDisbandItems lists the disband items the player holds, optionally narrowed to
 * one category, and sorts them by Priority. While building that list it also records a mapping
 * from each item's internalId to the row's internalId in _itemId2MagicSelter.
 * GetDataByDisbandItemId, GetRewardItem and GetRewardCount read only that mapping, so they need an
 * earlier GetAllDisbandItems call to have added the item. Otherwise the indexer throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

#region Info
public class MagicSelterInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "disband_item")]    
    public long DisbandItemId;
    [Config(Name = "reward_item")]    
    public long RewardItemId;
    [Config(Name = "rewards_value")]    
    public int Value;
    [Config(Name = "category")]    
    public int Category;
}
#endregion
#region Config
public class ConfigMagicSelter
{
    private Dictionary<string, MagicSelterInfo> datas;
    private Dictionary<long, MagicSelterInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();
    
    private List<ItemStaticInfo> _allItems;
    Dictionary<long, long> _itemId2MagicSelter = new Dictionary<long, long>();

    public List<ItemStaticInfo> GetAllDisbandItems(int category = 0)
    {
        // A new list is built on every call, so a list returned earlier is not changed by later
        // calls.
        _allItems = new List<ItemStaticInfo>();
        foreach (MagicSelterInfo info in datas.Values)
        {
            if (null == info)
                continue;
            
            // A category of 0 or below means no filter. Category 2 keeps only rows whose Category
            // is 2.
            if(category > 0 && category != info.Category)
                continue;
            
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(info.DisbandItemId);
            // Rows are skipped when DB_Items has no entry for the item or when ItemBag reports a
            // count of zero.
            if (item != null && ItemBag.Instance.GetItemCount(info.DisbandItemId) > 0)
            {
                _allItems.Add(item);
                // The first row to map an item keeps that mapping. Entries are never removed, so a
                // mapping stays after the player's count drops to zero.
                if(!_itemId2MagicSelter.ContainsKey(item.internalId))
                    _itemId2MagicSelter.Add(item.internalId, info.internalId);
            }
        }

        _allItems.Sort(SortDelegate);
        
        return _allItems;
    }

    /// <summary>
    /// Scans every row for a matching reward item, regardless of the mapping or the player's bag,
    /// and returns an empty list when none match.
    /// </summary>
    public List<long> GetDisbandItemFromRewardItem(long rewardId)
    {
        List<long> l = new List<long>();
        foreach (MagicSelterInfo info in datas.Values)
        {
            if (null == info || info.RewardItemId != rewardId)
                continue;

            l.Add(info.DisbandItemId);
        }

        return l;
    }
    public ItemStaticInfo GetRewardItem(long disbandItemtId)
    {
        MagicSelterInfo info = GetDataByDisbandItemId(disbandItemtId);
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(info.RewardItemId);
        return item;
    }

    /// <summary>
    /// A count of 0 or below returns 0 before the mapping lookup. Otherwise the result is Value
    /// times count, for example 5 × 3 = 15, computed as a long.
    /// </summary>
    public long GetRewardCount(long disbandItemtId, long count)
    {
        if (count <= 0)
            return 0;
        
        MagicSelterInfo info = GetDataByDisbandItemId(disbandItemtId);
        return info.Value * count;
    }

    /// <summary>
    /// The mapping holds the row's internalId, so the lookup uses the long overload of GetData.
    /// </summary>
    public MagicSelterInfo GetDataByDisbandItemId(long disbandItemtId)
    {
        long id = _itemId2MagicSelter[disbandItemtId];
        MagicSelterInfo data = GetData(id);
        return data;
    }

    private int SortDelegate(ItemStaticInfo a, ItemStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    public void BuildDB(object res)
    {
        parse.Parse<MagicSelterInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public MagicSelterInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    public MagicSelterInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
            return dicByUniqueId[internalId];
        
        return null;
    }

    /// <summary>
    /// Sets both dictionaries to null, so GetData and everything built on it throw until BuildDB
    /// runs again. _itemId2MagicSelter and _allItems are not touched.
    /// </summary>
    public void Clear()
    {
        if (null != datas)
        {
            datas.Clear();
            datas = null;
        }

        if (null != dicByUniqueId)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
#endregion
