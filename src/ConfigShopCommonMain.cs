/*
 * Loads shop entries from a Hashtable through ConfigParse into a string-keyed map and a long-keyed
 * map, then calls UpdateCondition on every parsed entry. Later lookups read only the long-keyed
 * map. GetShopData filters it by group, or by group and category, and Get fetches one entry.
 * BuildDB must succeed before any getter runs, because the getters read _dataByInternalID without
 * a null check.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConfigShopCommonMain
{
    /// <summary>
    /// Inside this class, this string-keyed map is read only in BuildDB, to visit each parsed entry
    /// once.
    /// </summary>
    Dictionary<string, ShopCommonMain> _dataByID;
    Dictionary<long, ShopCommonMain> _dataByInternalID;
    ConfigParse _parse = new ConfigParse();

    public ConfigShopCommonMain()
    {
    }

    public void BuildDB(object res)
    {
        Hashtable idata = res as Hashtable;
        // If the input is not a Hashtable, the error is logged and both maps are left as they
        // were, which is null before any successful build.
        if (idata == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        _parse.Parse<ShopCommonMain, string>(idata, "id", out _dataByID, out _dataByInternalID);
        // Every entry gets UpdateCondition right after parsing, so entries are prepared before any
        // getter can return them.
        foreach (KeyValuePair<string, ShopCommonMain> value in _dataByID)
        {
            value.Value.UpdateCondition();
        }
    }

    /// <summary>
    /// Makes a linear pass over every entry and returns a new list. The list is empty when nothing
    /// matches, and its order follows the dictionary's enumeration.
    /// </summary>
    public List<ShopCommonMain> GetShopData(long groupId, long categoryId)
    {
        List<ShopCommonMain> shopDatas = new List<ShopCommonMain>();
        var it = _dataByInternalID.GetEnumerator();
        while (it.MoveNext())
        {
            if (it.Current.Value.group_id == groupId &&
               it.Current.Value.category_id == categoryId)
            {
                shopDatas.Add(it.Current.Value);
            }
        }

        return shopDatas;
    }

    public List<ShopCommonMain> GetShopData(long groupId)
    {
        List<ShopCommonMain> shopDatas = new List<ShopCommonMain>();
        var it = _dataByInternalID.GetEnumerator();
        while (it.MoveNext())
        {
            if (it.Current.Value.group_id == groupId)
            {
                shopDatas.Add(it.Current.Value);
            }
        }

        return shopDatas;
    }

    /// <summary>
    /// An unknown key returns null instead of throwing.
    /// </summary>
    public ShopCommonMain Get(long shopMainId)
    {
        if (_dataByInternalID.ContainsKey(shopMainId))
        {
            return _dataByInternalID[shopMainId];
        }
        return null;
    }
}
