/*
 * Loads kingdom task reward rows into two lookup tables, one by string ID and one by integer
 * internal ID. It then copies each row's seven numbered reward ID and value columns into indexed
 * lists so callers can loop over rewards. BuildDB must run before any GetData or GetAllData call,
 * since those read the tables directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class ConfigKingdomTaskMain
{
    private Dictionary<string, KingdomTaskRewardInfo> datas;
    private Dictionary<int, KingdomTaskRewardInfo> dicByUniqueId;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<KingdomTaskRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        // Slot n-1 of each list receives column n, so rewardIDList[0] holds rewardID_1; each
        // info's two lists must already have at least seven slots.
        foreach(var info in datas.Values)
        {
            info.rewardIDList[0] = info.rewardID_1;
            info.rewardIDList[1] = info.rewardID_2;
            info.rewardIDList[2] = info.rewardID_3;
            info.rewardIDList[3] = info.rewardID_4;
            info.rewardIDList[4] = info.rewardID_5;
            info.rewardIDList[5] = info.rewardID_6;
            info.rewardIDList[6] = info.rewardID_7;

            info.rewardValueList[0] = info.rewardValue_1;
            info.rewardValueList[1] = info.rewardValue_2;
            info.rewardValueList[2] = info.rewardValue_3;
            info.rewardValueList[3] = info.rewardValue_4;
            info.rewardValueList[4] = info.rewardValue_5;
            info.rewardValueList[5] = info.rewardValue_6;
            info.rewardValueList[6] = info.rewardValue_7;
        }
    }

    /// <summary>
    /// Empties the tables but keeps them allocated, so lookups afterwards return null instead of
    /// throwing.
    /// </summary>
    public void Clear()
    {
        if (datas != null)
            datas.Clear();
        if (dicByUniqueId != null)
            dicByUniqueId.Clear();
    }

    public KingdomTaskRewardInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    public KingdomTaskRewardInfo GetData(int internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
            return dicByUniqueId[internalId];
        return null;
    }

    public List<KingdomTaskRewardInfo> GetAllData()
    {
        var lst = new List<KingdomTaskRewardInfo>();
        foreach (var info in datas.Values)
        {
            lst.Add(info);
        }
        // IDs compare as text, so "task_10" sorts before "task_9".
        lst.Sort((x, y) => {
            return string.Compare(x.ID, y.ID);
        });
        return lst;
    } 
}
