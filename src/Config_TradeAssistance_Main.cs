/*
 * Holds the trade assistance item table, which ConfigParse fills into two dictionaries over the
 * same records, one by "id" string and one by internal id. GetByGroupId scans every record for a
 * matching group and sorts the matches by priority. Get(groupId, itemId) searches that sorted
 * list, so it returns the match with the lowest priority value. Clear drops both dictionaries, so
 * BuildDB must run again before lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class TradeAssistanceMainInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "group_id")]
    public long groupId;
    [Config(Name = "item_id")]
    public long itemId;
    [Config(Name = "weight")]
    public long weight;
    [Config(Name = "priority")]
    public int priority;
}

public class ConfigTradeAssistanceMain
{
    private Dictionary<string, TradeAssistanceMainInfo> datas;
    private Dictionary<long, TradeAssistanceMainInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public ConfigTradeAssistanceMain()
    {
        
    }

    public void BuildDB(object res)
    {
        parse.Parse<TradeAssistanceMainInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
    }

    public TradeAssistanceMainInfo Get(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }

        return null;
    }

    public TradeAssistanceMainInfo Get(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }

        return null;
    }

    /// <summary>
    /// Builds a new list on each call, which is empty when no record has the group.
    /// </summary>
    public List<TradeAssistanceMainInfo> GetByGroupId(long groupId)
    {
        List<TradeAssistanceMainInfo> tempInfoList = new List<TradeAssistanceMainInfo>();
        Dictionary<long, TradeAssistanceMainInfo>.Enumerator mainEnum = dicByUniqueId.GetEnumerator();

        while (mainEnum.MoveNext())
        {
            if (mainEnum.Current.Value.groupId == groupId)
                tempInfoList.Add(mainEnum.Current.Value);
        }

        tempInfoList.Sort(Compare);
        return tempInfoList;
    }

    /// <summary>
    /// Returns the first match in ascending priority order, or null when the group has no entry for
    /// the item.
    /// </summary>
    public TradeAssistanceMainInfo Get(long groupId, long itemId)
    {
        TradeAssistanceMainInfo tempInfo = null;
        List<TradeAssistanceMainInfo> groupMainInfoList = GetByGroupId(groupId);

        for (int i = 0; i < groupMainInfoList.Count; i++)
        {
            if (groupMainInfoList[i].itemId == itemId)
            {
                tempInfo = groupMainInfoList[i];
                break;
            }
        }

        return tempInfo;
    }

    private int Compare(TradeAssistanceMainInfo a, TradeAssistanceMainInfo b)
    {
        // Sorts ascending by priority; for example, priorities 3 and 7 give -1. List.Sort is not
        // stable, so records with equal priority may come back in any order.
        return Math.Sign(a.priority - b.priority);
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }

        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
