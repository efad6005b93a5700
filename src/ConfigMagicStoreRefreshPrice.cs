/*
 * Builds an ordered list of magic store refresh prices. BuildDB strips REFRESH_PRICE_PRE from each
 * row's ID, converts the remainder into the row's index through DatabaseTools.UpdateData, and
 * sorts the rows by that index. GetPrice(n) returns the nth price and reuses the last price for
 * any n past the end. For example, prices [10, 20, 50] give GetPrice(5) = 50.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DB;

#region Info
public class MagicStoreRefreshPriceInfo
{
    public const string REFRESH_PRICE_PRE = "magic_shop_refresh_price_";

    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "price")]    
    public int Price;
    public int index;
}
#endregion
#region Config
public class ConfigMagicStoreRefreshPrice
{
    private List<MagicStoreRefreshPriceInfo> refreshPrices = new List<MagicStoreRefreshPriceInfo>();

    public void BuildDB(object res)
    {
        Hashtable data = res as Hashtable;
        ConfigParse parse = new ConfigParse();

        // When res is missing or is not a Hashtable, BuildDB logs an error and leaves the list as
        // it was.
        if (data == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }
        
        Dictionary<string, MagicStoreRefreshPriceInfo> tempPrices;
        parse.Parse<MagicStoreRefreshPriceInfo, string>(data, "ID", out tempPrices);
        foreach(MagicStoreRefreshPriceInfo price in tempPrices.Values)
        {
            string index = price.ID;
            // Replace removes every occurrence of the prefix, so "magic_shop_refresh_price_3"
            // becomes "3".
            index = index.Replace(MagicStoreRefreshPriceInfo.REFRESH_PRICE_PRE,string.Empty);
            DatabaseTools.UpdateData(index,ref price.index);
            // Rows are appended, and the list is never emptied before a build.
            refreshPrices.Add(price);
        }
        
        refreshPrices.Sort(delegate(MagicStoreRefreshPriceInfo x, MagicStoreRefreshPriceInfo y)
                           {
                                return x.index.CompareTo(y.index);
                           });
    }

    /// <summary>
    /// Needs a non-negative index and at least one loaded row. On an empty list the fallback reads
    /// position -1 and throws.
    /// </summary>
    public int GetPrice(int index)
    {
        if(index < refreshPrices.Count)
        {
            return refreshPrices[index].Price;
        }
        
        return refreshPrices[refreshPrices.Count - 1].Price;
    }

    /// <summary>
    /// Empties the list but keeps the object, so BuildDB can refill it.
    /// </summary>
    public void Clear()
    {
        if (null != refreshPrices)
        {
            refreshPrices.Clear();
        }
    }
}
#endregion
