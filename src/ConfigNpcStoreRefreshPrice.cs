/*
 * Builds an ordered list of refresh prices for the NPC store. BuildDB strips a shared prefix from
 * each row id, uses the number left over as the row's index, and sorts the rows by it. GetPrice
 * then reads the list by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

public class NpcStoreRefreshPriceInfo
{
    public const string REFRESH_PRICE_PRE = "npc_store_refresh_price_";
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "price")]
    public int price;

    public int index;
}

public class ConfigNpcStoreRefreshPrice
{
    List<NpcStoreRefreshPriceInfo> refreshPrices = new List<NpcStoreRefreshPriceInfo>();

    public void BuildDB(object res)
    {
        Dictionary<string, NpcStoreRefreshPriceInfo> _datas;

        Hashtable table = res as Hashtable;
        ConfigParse parse = new ConfigParse();
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }

        parse.Parse<NpcStoreRefreshPriceInfo, string>(table, CONFIG_NAME.ID, out _datas);

        var etor = _datas.Values.GetEnumerator();

        while (etor.MoveNext())
        {
            string str = etor.Current.ID;
            str = str.Replace(NpcStoreRefreshPriceInfo.REFRESH_PRICE_PRE, string.Empty);
            int index = 0;

            // For an id such as "npc_store_refresh_price_3", the remaining "3" is converted into
            // index 3.
            DatabaseTools.UpdateData(str, ref index);
            etor.Current.index = index;
            refreshPrices.Add(etor.Current);
        }

        // After sorting, list position follows suffix order but is not the suffix itself. Ids
        // ending in 3, 1 and 2 put suffix 1 at position 0.
        refreshPrices.Sort((NpcStoreRefreshPriceInfo x, NpcStoreRefreshPriceInfo y) =>
            {
                return x.index.CompareTo(y.index);
            }
        );
    }

    public int GetPrice(int index)
    {
        if (index < refreshPrices.Count)
        {
            return refreshPrices[index].price;
        }

        // Any index at or past the end gets the last price, so with three rows GetPrice(5) returns
        // the price at position 2.
        return refreshPrices[refreshPrices.Count - 1].price;
    }

    public void Clear()
    {
        if (refreshPrices != null)
        {
            refreshPrices.Clear();
        }
    }
}
