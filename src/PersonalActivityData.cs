/*
 * Holds a player's score and rank in a personal activity, decoded from the server, and derives
 * reward data from config tables. Progress measures the player's stronghold level against the
 * level thresholds that CurrentRoundTargetScores builds from the reward config. The rank methods
 * collect the top-rank reward item IDs, alone or with their amounts.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using DB;

public class PersonalActivityData : ActivityBaseData, IRankUIRewardData
{
    private int _currentScore = 0;
    private int _currentRank = 0;
    /// <summary>
    /// Stays true until Decode runs with non-null data.
    /// </summary>
    private bool _empty = true;

    public int CurrentRank
    {
        get
        {
            return _currentRank;
        }
    }

    public int CurrentRoundScore
    {
        get
        {
            return _currentScore;
        }
    }

    /// <summary>
    /// Declared with new, so this value is only returned when the call is made through a
    /// PersonalActivityData reference.
    /// </summary>
    public new bool IsEmpty()
    {
        return _empty;
    }

    public List<int> CurrentRoundTargetScores
    {
        get
        {
            // The list is rebuilt from config on every read, and Progress reads it many times per
            // call.
            List<int> results = new List<int>();
            List<PersonalActivityReward> listDatas = ConfigManager.inst.DB_PersonalActivtyReward.GetCurrentRewards(this.ActivityId, 5);

            for (int i = 0; i < listDatas.Count; i++)
            {
                results.Add(listDatas[i].StrongholdLevel);
            }

            return results;
        }
    }

    public new float Progress
    {
        get
        {
            float progress = 0.0f;

            // Each target covers an equal share. Example: with three targets, per is one third.
            // The method expects at least one target.
            float per = 1.0f / CurrentRoundTargetScores.Count;
            float subProgress = 0.0f;
            int preLevel = 0;
            long stageLevel = PlayerData.inst.CityData.mStronghold.mLevel;

            if (stageLevel >= CurrentRoundTargetScores[CurrentRoundTargetScores.Count - 1])
            {
                return 1f;
            }

            // Finds the first target at or above the level. preLevel ends up as the previous
            // target, so progress interpolates within that segment. Example: with targets 10, 15
            // and 20 and level 12, i is 1 and preLevel is 10. That gives subProgress (12-10)/5 =
            // 0.4 and progress (1+0.4)/3 ≈ 0.467.
            for (int i = 0; i < CurrentRoundTargetScores.Count; i++)
            {
                if (stageLevel > CurrentRoundTargetScores[i])
                {
                    preLevel = CurrentRoundTargetScores[i];
                    continue;
                }
                else
                {
                    if (preLevel == 0)
                    {
                        // Below the first target there is no earlier threshold, so the base level
                        // comes from the reward that precedes it. When no such reward exists,
                        // preLevel stays 0.
                        PersonalActivityReward preReward = ConfigManager.inst.DB_PersonalActivtyReward.GetPreRewards(CurrentRoundTargetScores[0]);
                        if (preReward != null)
                            preLevel = preReward.StrongholdLevel;
                    }

                    subProgress = (stageLevel - preLevel) / (float)(CurrentRoundTargetScores[i] - preLevel);
                    progress = (i + subProgress) * per;
                    break;
                }
            }

            if (progress > 1.0f) progress = 1.0f;
            return progress;
        }
    }

    public override ActivityType Type
    {
        get { return ActivityType.Personal; }
    }

    public List<long> GetRankTopOneItems()
    {
        List<long> items = new List<long>();
        // Both rank methods read the rank-1 reward row and combine its six item slots through
        // AddList or AddDict.
        PersonalActivityRankReward rankReward = ConfigManager.inst.DB_PersonalActivtyRankReward.GetCurrentRewardByRank(1);

        AddList(items, rankReward.ItemRewardID_1);
        AddList(items, rankReward.ItemRewardID_2);
        AddList(items, rankReward.ItemRewardID_3);
        AddList(items, rankReward.ItemRewardID_4);
        AddList(items, rankReward.ItemRewardID_5);
        AddList(items, rankReward.ItemRewardID_6);

        return items;
    }

    public Dictionary<long, long> GetRankTopOneRewardItems()
    {
        Dictionary<long, long> items = new Dictionary<long, long>();
        PersonalActivityRankReward rankReward = ConfigManager.inst.DB_PersonalActivtyRankReward.GetCurrentRewardByRank(1);

        AddDict(items, rankReward.ItemRewardID_1, rankReward.ItemRewardValue_1);
        AddDict(items, rankReward.ItemRewardID_2, rankReward.ItemRewardValue_2);
        AddDict(items, rankReward.ItemRewardID_3, rankReward.ItemRewardValue_3);
        AddDict(items, rankReward.ItemRewardID_4, rankReward.ItemRewardValue_4);
        AddDict(items, rankReward.ItemRewardID_5, rankReward.ItemRewardValue_5);
        AddDict(items, rankReward.ItemRewardID_6, rankReward.ItemRewardValue_6);

        return items;
    }

    public List<string> GetRequirementDesc()
    {
        List<string> results = new List<string>();

        List<PersonalActivityReward> listDatas = ConfigManager.inst.DB_PersonalActivtyReward.GetToatalRewards();

        for (int i = 0; i < listDatas.Count; i++)
        {
            results.Add(listDatas[i].Description);
        }

        return results;
    }

    public override void Decode(Hashtable datas)
    {
        if (datas == null)
        {
            return;
        }

        // A null table returns before this, leaving _empty unchanged.
        base.Decode(datas);
        string temp = string.Empty;

        if (datas.ContainsKey("score"))
        {
            temp = datas["score"].ToString();
            // A value that does not parse sets the score to 0, because TryParse assigns its out
            // argument on failure. Rank below behaves the same way.
            int.TryParse(temp, out _currentScore);
        }

        if (datas.ContainsKey("rank"))
        {
            temp = datas["rank"].ToString();
            int.TryParse(temp, out _currentRank);
        }

        _empty = false;
    }
}
