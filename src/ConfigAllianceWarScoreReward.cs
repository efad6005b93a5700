/*
 * Parses alliance war score reward rows, looks them up by internal or string id, and keeps a copy
 * in a list sorted by ScoreReq for RewardInfoList. Clear empties and nulls all three containers,
 * so RewardInfoList is null afterwards until BuildDB runs again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// <Main>
/// <id>alliance_war_score_reward_id_1</id>
/// <round>0</round>
/// <score_req>50</score_req>
/// <Rewards>(system_chest_1000:1)</Rewards>
/// </Main>
/// </summary>
public class AllianceWarScoreRewardInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "round")]
    public long Round;
    [ConfigAttribute(Name = "score_req")]
    public long ScoreReq;
    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards = new Reward();
}

public class ConfigAllianceWarScoreReward
{
    private Dictionary<string, AllianceWarScoreRewardInfo> datas;
    private Dictionary<long, AllianceWarScoreRewardInfo> dicByUniqueId;
    private List<AllianceWarScoreRewardInfo> rewardInfoList;
    public List<AllianceWarScoreRewardInfo> RewardInfoList { get { return rewardInfoList; } }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<AllianceWarScoreRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
        rewardInfoList = new List<AllianceWarScoreRewardInfo>();
        // Copies every parsed row, whatever its Round, into one list.
        foreach (KeyValuePair<long, AllianceWarScoreRewardInfo> data in dicByUniqueId)
        {
            rewardInfoList.Add(data.Value);
        }
        // Ascending by ScoreReq, ignoring Round; rows 50 and 30 come out as 30, 50. List.Sort is
        // unstable, so rows with equal ScoreReq have no fixed order.
        rewardInfoList.Sort(delegate (AllianceWarScoreRewardInfo x, AllianceWarScoreRewardInfo y)
        {
            return x.ScoreReq.CompareTo(y.ScoreReq);
        });
    }

    public AllianceWarScoreRewardInfo GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }

    public AllianceWarScoreRewardInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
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
        if (rewardInfoList != null)
        {
            rewardInfoList.Clear();
            rewardInfoList = null;
        }
    }
}
