/*
 * Loads rank reward rows, each with a rank range, fund, honor and up to six reward id/value pairs.
 * The rows are kept in a list ordered by the number after activity_rank_reward_ in their ID.
 * BuildDB fills the two dictionaries through ConfigParse, logs the raw resource, then builds and
 * sorts the list. GetFirstRankRewardInfo scans that sorted list for the first row of a given rank
 * type.
 */
using DB;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FallenKnightRankRewardInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "type")]
    public int Type;

    [Config(Name = "rank_min")]
    public long RankMin;

    [Config(Name = "rank_max")]
    public long RankMax;

    [Config(Name = "fund")]
    public long Fund;

    [Config(Name = "honor")]
    public long Honor;

    [Config(Name = "reward_id_1")]
    public string RankReward_1;

    [Config(Name = "reward_value_1")]
    public long RankRewardValue_1;

    [Config(Name = "reward_id_2")]
    public string RankReward_2;

    [Config(Name = "reward_value_2")]
    public long RankRewardValue_2;

    [Config(Name = "reward_id_3")]
    public string RankReward_3;

    [Config(Name = "reward_value_3")]
    public long RankRewardValue_3;

    [Config(Name = "reward_id_4")]
    public string RankReward_4;

    [Config(Name = "reward_value_4")]
    public long RankRewardValue_4;

    [Config(Name = "reward_id_5")]
    public string RankReward_5;

    [Config(Name = "reward_value_5")]
    public long RankRewardValue_5;

    [Config(Name = "reward_id_6")]
    public string RankReward_6;

    [Config(Name = "reward_value_6")]
    public long RankRewardValue_6;

}

public class ConfigFallenKnightRankReward
{
    private Dictionary<string, FallenKnightRankRewardInfo> datas;
    private Dictionary<long, FallenKnightRankRewardInfo> dicByUniqueId;
    private List<FallenKnightRankRewardInfo> rankRewardList = new List<FallenKnightRankRewardInfo>();

    /// <summary>
    /// The values follow C# enum defaults, AllianceRank = 0 and IndividualRank = 1, and are
    /// compared against the Type column as ints.
    /// </summary>
    public enum RankType
    {
        AllianceRank,
        IndividualRank
    }

    public ConfigFallenKnightRankReward()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<FallenKnightRankRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
        
        // Logs res, converted through Utils.Object2Json, to the Unity console each time BuildDB
        // runs.
        Debug.Log(Utils.Object2Json(res));
        
        Dictionary<string, FallenKnightRankRewardInfo>.ValueCollection.Enumerator ano = datas.Values.GetEnumerator();
        while (ano.MoveNext())
        {
            if (ano.Current == null)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(ano.Current.ID))
            {
                rankRewardList.Add(ano.Current);
            }
        }
        rankRewardList.Sort(SortByID);
    }

    public List<FallenKnightRankRewardInfo> GetRankRewardList()
    {
        return rankRewardList;
    }

    public FallenKnightRankRewardInfo GetFirstRankRewardInfo(RankType type)
    {
        // The list is sorted by numeric ID, so this returns the lowest-numbered row whose Type
        // equals the enum value. It returns null when nothing matches or BuildDB has not run.
        for (int i = 0; i < rankRewardList.Count; i++)
        {
            if (rankRewardList[i].Type == (int)type)
            {
                return rankRewardList[i];
            }
        }
        return null;
    }

    public int SortByID(FallenKnightRankRewardInfo a, FallenKnightRankRewardInfo b)
    {
        return GetRankRewardInfoId(a.ID).CompareTo(GetRankRewardInfoId(b.ID));
    }


    private int GetRankRewardInfoId(string id)
    {
        int roundId = 0;
        // Replace removes the text wherever it occurs, not only as a prefix, so
        // "activity_rank_reward_3" becomes "3" before UpdateData sets roundId. IDs arrive here
        // only from the list, which holds only non-empty IDs.
        DatabaseTools.UpdateData(id.Replace("activity_rank_reward_", string.Empty), ref roundId);
        return roundId;
    }

}
