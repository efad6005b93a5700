/*
 * Holds rank reward rows, each tied to an activity id and covering an inclusive rank range with up
 * to six item and amount pairs. ConfigActivityRankReward loads the rows with ConfigParse and runs
 * three scans over the ID-keyed table. One scan finds the row covering a rank for an activity. The
 * other two gather all rows of one activity, or all rows whose activity id is 0, sorted by MinRank
 * ascending. Direct lookups by internalId or ID return null when the key is absent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActivityRankRewardInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "activity_id")]
    public long ActivityMainSubInfo_ID;

    [Config(Name = "type")]
    public int Type;

    [Config(Name = "rank_min")]
    public int MinRank;

    [Config(Name = "rank_max")]
    public int MaxRank;

    [Config(Name = "rank_reward_1")]
    public long ItemRewardID_1;

    [Config(Name = "rank_reward_value_1")]
    public int ItemRewardValue_1;

    [Config(Name = "rank_reward_2")]
    public long ItemRewardID_2;

    [Config(Name = "rank_reward_value_2")]
    public int ItemRewardValue_2;

    [Config(Name = "rank_reward_3")]
    public long ItemRewardID_3;

    [Config(Name = "rank_reward_value_3")]
    public int ItemRewardValue_3;

    [Config(Name = "rank_reward_4")]
    public long ItemRewardID_4;

    [Config(Name = "rank_reward_value_4")]
    public int ItemRewardValue_4;

    [Config(Name = "rank_reward_5")]
    public long ItemRewardID_5;

    [Config(Name = "rank_reward_value_5")]
    public int ItemRewardValue_5;

    [Config(Name = "rank_reward_6")]
    public long ItemRewardID_6;

    [Config(Name = "rank_reward_value_6")]
    public int ItemRewardValue_6;
}
public class ConfigActivityRankReward
{
    public Dictionary<string, ActivityRankRewardInfo> datas = null;
    private Dictionary<long, ActivityRankRewardInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<ActivityRankRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// Returns the first row, in enumeration order, whose activity matches and whose MinRank to
    /// MaxRank range includes rank. Example: rank 5 matches a row covering 1–10 but not one
    /// covering 6–10. Returns null if none matches.
    /// </summary>
    public ActivityRankRewardInfo GetRewardInfo(long activity_id, int rank)
    {
        foreach (ActivityRankRewardInfo info in datas.Values)
        {
            if (info == null) continue;
            if (info.ActivityMainSubInfo_ID == activity_id && rank >= info.MinRank && rank <= info.MaxRank)
            {
       
                return info;
            }
        }
        return null;
    }


    public List<ActivityRankRewardInfo> GetTotalRewardInfos()
    {
        List<ActivityRankRewardInfo> returnInfos = new List<ActivityRankRewardInfo>();
        foreach (ActivityRankRewardInfo info in datas.Values)
        {
            if (info == null) continue;
            // Gathers only rows whose activity id is 0, whatever their Type.
            if (info.ActivityMainSubInfo_ID == 0)
            {

                returnInfos.Add(info);
            }
        }

        // List.Sort is not stable, so rows with equal MinRank may come back in any order.
        returnInfos.Sort(delegate(ActivityRankRewardInfo x, ActivityRankRewardInfo y) { return x.MinRank.CompareTo(y.MinRank); });

        return returnInfos;
    }

    /// <summary>
    /// Builds a new list on each call, so callers may change it without affecting the table.
    /// </summary>
    public List<ActivityRankRewardInfo> GetRewardInfos(long activity_id)
    {
        List<ActivityRankRewardInfo> returnInfos = new List<ActivityRankRewardInfo>();
        foreach (ActivityRankRewardInfo info in datas.Values)
        {
            if (info == null) continue;
            if (info.ActivityMainSubInfo_ID == activity_id)
            {

                returnInfos.Add(info);
            }
        }

        returnInfos.Sort(delegate(ActivityRankRewardInfo x, ActivityRankRewardInfo y) { return x.MinRank.CompareTo(y.MinRank); });

        return returnInfos;
    }

    public ActivityRankRewardInfo GetData(long id)
    {
        
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }


    public ActivityRankRewardInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
  
}
