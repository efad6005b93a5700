/*
 * Loads return daily active reward rows through ConfigParse into a map by string ID and a map by
 * internal id. It then serves single lookups and a list sorted by score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;


public class ReturnDailyActiveRewardInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string ID;

    [ConfigAttribute(Name = "daily_active_score")]
    public long score;

    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward rewards;
}

public class ConfigReturnDailyActiveRewards
{
    private Dictionary<string, ReturnDailyActiveRewardInfo> _datas;
    private Dictionary<long, ReturnDailyActiveRewardInfo> _internalId2StatiDatas;

    public ConfigReturnDailyActiveRewards()
    {
    }

    public void BuildDB(System.Object res)
    {
        // A res that is not a Hashtable is logged and leaves the existing maps as they were. A new
        // ConfigParse is made for each load.
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }
        ConfigParse parse = new ConfigParse();
        parse.Parse<ReturnDailyActiveRewardInfo, string>(table, "ID", out _datas, out _internalId2StatiDatas);
    }

    public List<ReturnDailyActiveRewardInfo> GetAllData()
    {
        List<ReturnDailyActiveRewardInfo> list = new List<ReturnDailyActiveRewardInfo>();
        // Copies the values into a fresh list so sorting never touches the maps.
        Dictionary<string, ReturnDailyActiveRewardInfo>.ValueCollection.Enumerator enu = _datas.Values.GetEnumerator();
        while (enu.MoveNext())
        {
            list.Add(enu.Current);
        }
        // Sorts ascending by score, so scores 60, 20 and 100 come back as 20, 60, 100. List.Sort
        // is unstable, so rows with equal scores have no fixed order.
        list.Sort(CompareItem);
        return list;
    }

    private int CompareItem(ReturnDailyActiveRewardInfo a,
                            ReturnDailyActiveRewardInfo b)
    {
        return (a.score.CompareTo(b.score));
    }

    public ReturnDailyActiveRewardInfo GetData(long internalId)
    {
        // Returns null for an unknown id. Both GetData overloads need BuildDB to have filled the
        // maps first.
        if (_internalId2StatiDatas.ContainsKey(internalId))
        {
            return _internalId2StatiDatas[internalId];
        }
        return null;
    }

    public ReturnDailyActiveRewardInfo GetData(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }

    public void Clear()
    {
        // The null checks cover a Clear before any successful BuildDB.
        if (_datas != null)
            _datas.Clear();
        if (_internalId2StatiDatas != null)
            _internalId2StatiDatas.Clear();
    }
}
