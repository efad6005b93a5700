/*
 * Loads score requirement tiers; each tier needs an individual score and an alliance score and
 * grants fund, honor and up to six rewards. The tiers are kept in a list ordered by the number
 * after fallen_knight_score_req_ in their ID. BuildDB fills the dictionaries through ConfigParse
 * and builds that list. The other methods work only on the list: finding the highest tier reached,
 * looking up a tier by number, or turning a tier's ID into its number.
 */
using System;
using DB;
using System.Collections;
using System.Collections.Generic;

public class FallenKnightScoreReqInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "need_self_score")]
    public long IndividualReqScore;

    [Config(Name = "need_alliance_score")]
    public long AllianceReqScore;

    [Config(Name = "fund")]
    public long RewardFund;

    [Config(Name = "honor")]
    public long RewardHonor;

    [Config(Name = "reward_id_1")]
    public string RankReward_1;

    /// <summary>
    /// Reward values are strings in this type, not the longs used by the rank reward rows.
    /// </summary>
    [Config(Name = "reward_value_1")]
    public string RankRewardValue_1;

    [Config(Name = "reward_id_2")]
    public string RankReward_2;

    [Config(Name = "reward_value_2")]
    public string RankRewardValue_2;

    [Config(Name = "reward_id_3")]
    public string RankReward_3;

    [Config(Name = "reward_value_3")]
    public string RankRewardValue_3;

    [Config(Name = "reward_id_4")]
    public string RankReward_4;

    [Config(Name = "reward_value_4")]
    public string RankRewardValue_4;

    [Config(Name = "reward_id_5")]
    public string RankReward_5;

    [Config(Name = "reward_value_5")]
    public string RankRewardValue_5;

    [Config(Name = "reward_id_6")]
    public string RankReward_6;

    [Config(Name = "reward_value_6")]
    public string RankRewardValue_6;

}

public class ConfigFallenKnightScoreReq
{
    private Dictionary<string, FallenKnightScoreReqInfo> datas;
    private Dictionary<long, FallenKnightScoreReqInfo> dicByUniqueId;
    private List<FallenKnightScoreReqInfo> scoreReqList = new List<FallenKnightScoreReqInfo>();
    
    public ConfigFallenKnightScoreReq()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<FallenKnightScoreReqInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);

        Dictionary<string, FallenKnightScoreReqInfo>.ValueCollection.Enumerator ano = datas.Values.GetEnumerator();
        while (ano.MoveNext())
        {
            if (ano.Current == null)
            {
                continue;
            }
            if (!string.IsNullOrEmpty(ano.Current.ID))
            {
                scoreReqList.Add(ano.Current);
            }
        }
        scoreReqList.Sort(SortByID);
    }

    public List<FallenKnightScoreReqInfo> GetScoreReqList()
    {
        return scoreReqList;
    }

    public int GetAchievedScoreInfoIndex(long selfScore, long allianceScore)
    {
        // Tiers are checked in list order, and the scan stops at the first tier that either score
        // misses; later tiers are not checked. With tiers needing (100, 1000), (200, 2000) and
        // (300, 3000), scores of 250 and 2500 meet tiers 0 and 1, fail tier 2, and return 1. A
        // self score of 50 fails tier 0 and returns 0, the same result as reaching only tier 0.
        // When every tier is met the last index is returned, and an empty list gives -1.
        for (int i = 0; i < scoreReqList.Count; i++)
        {
            if (selfScore >= scoreReqList[i].IndividualReqScore && allianceScore >= scoreReqList[i].AllianceReqScore) continue;
            return i >= 1 ? i - 1 : 0;
        }

        return scoreReqList.Count - 1;
    }

    public FallenKnightScoreReqInfo GetData(int id)
    {
        for (int i = 0; i < scoreReqList.Count; i++)
        {
            // Matches by exact string equality on the full ID, so id 3 looks for
            // "fallen_knight_score_req_3". This is a linear scan that returns null when no ID
            // matches.
            if (scoreReqList[i].ID.Equals("fallen_knight_score_req_" + id))
            {
                return scoreReqList[i];
            }
        }

        return null;
    }

    public int GetScoreInfoId(FallenKnightScoreReqInfo info)
    {
        return GetScoreInfoId(info.ID);
    }

    public int SortByID(FallenKnightScoreReqInfo a, FallenKnightScoreReqInfo b)
    {
        return GetScoreInfoId(a.ID).CompareTo(GetScoreInfoId(b.ID));
    }

    private int GetScoreInfoId(string id)
    {
        int scoreId = 0;
        DatabaseTools.UpdateData(id.Replace("fallen_knight_score_req_", string.Empty), ref scoreId);
        return scoreId;
    }

}
