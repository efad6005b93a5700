/*
 * Loads return login reward rows through ConfigParse into maps by string ID and by internal id. It
 * records the highest day among them and offers lookups plus a list sorted by day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;


public class ReturnLoginRewardInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "day")]
    public int day;

    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward rewards;

}

public class ConfigReturnLoginRewards
{
    private Dictionary<string, ReturnLoginRewardInfo> _datas;
    private Dictionary<long, ReturnLoginRewardInfo> _internalId2StatiDatas;
    /// <summary>
    /// The largest day value across loaded rows, or 0 when there are none; only BuildDB sets it.
    /// </summary>
    public int MaxRequiredDay;

    public ConfigReturnLoginRewards()
    {
    }

    public void BuildDB(System.Object res)
    {
        Hashtable table = res as Hashtable;
        // When res is not a Hashtable the method returns before the reset below, so MaxRequiredDay
        // keeps its previous value.
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }
        ConfigParse parse = new ConfigParse();
        parse.Parse<ReturnLoginRewardInfo, string>(table, "ID", out _datas, out _internalId2StatiDatas);

        MaxRequiredDay = 0;
        // Keeps the largest day, so days 1, 3 and 7 give 7. Rows with day 0 or less never raise
        // it.
        foreach (KeyValuePair<string, ReturnLoginRewardInfo> kvp in _datas)
        {
	        if (kvp.Value.day > MaxRequiredDay)
            {
                MaxRequiredDay = kvp.Value.day;
            }
        }
    }

    public List<ReturnLoginRewardInfo> GetAllData()
    {
        List<ReturnLoginRewardInfo> list = new List<ReturnLoginRewardInfo>();
        Dictionary<string, ReturnLoginRewardInfo>.ValueCollection.Enumerator enu = _datas.Values.GetEnumerator();
        while (enu.MoveNext())
        {
            list.Add(enu.Current);
        }
        // Sorted ascending by day. Equal days have no fixed order because List.Sort is unstable.
        list.Sort(CompareItem);
        return list;
    }

    private int CompareItem(ReturnLoginRewardInfo a,
                            ReturnLoginRewardInfo b)
    {
        return (a.day.CompareTo(b.day));
    }

    public ReturnLoginRewardInfo GetData(long internalId)
    {
        // Returns null for unknown ids. Both lookups need BuildDB to have run first.
        if (_internalId2StatiDatas.ContainsKey(internalId))
        {
            return _internalId2StatiDatas[internalId];
        }
        return null;
    }

    public ReturnLoginRewardInfo GetData(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }

    public void Clear()
    {
        // Empties the maps but leaves MaxRequiredDay unchanged.
        if (_datas != null)
            _datas.Clear();
        if (_internalId2StatiDatas != null)
            _internalId2StatiDatas.Clear();
    }
}
