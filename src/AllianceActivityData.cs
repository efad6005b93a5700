/*
 * Holds the alliance event's data on top of the base round data. Decode adds the alliance level
 * and the requirement text keys. The stage targets, item ids and reward amounts are all read from
 * one reward-table row, chosen by the current round's config id and AllianceLevel. Every getter
 * builds a new list or dictionary on each call. The result is empty when there is no current round
 * or no matching row.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Alliance event: a staged event scored by the alliance. Stage targets and rewards come from the
/// alliance reward table at the alliance level the server reports; the ways to earn points are
/// sent with the event ("requirements": list of text keys).
/// </summary>
public class AllianceActivityData : RoundActivityData
{
    /// <summary>
    /// Stays 0 until Decode reads "alliance_level"; 0 makes AllianceLevel fall back to the player's
    /// own alliance.
    /// </summary>
    protected long _allianceLevel;
    protected List<string> _requirements = new List<string>();

    public AllianceActivityData()
    {
        _roundType = ActivityType.AllianceActivity;
    }

    /// <summary>
    /// A decoded level above 0 wins. Otherwise the player's alliance level is used, for example 7
    /// when the server sent 0. With no player or alliance data the result is 0.
    /// </summary>
    public long AllianceLevel
    {
        get
        {
            if (_allianceLevel > 0)
                return _allianceLevel;
            if (PlayerData.inst != null && PlayerData.inst.allianceData != null)
                return PlayerData.inst.allianceData.allianceLevel;
            return 0;
        }
    }

    protected AllianceActivityReward GetAllianceStepReward()
    {
        Round round = CurrentRound;
        if (round == null)
            return null;
        // The row is looked up again on every call, so a later change of AllianceLevel picks
        // another row without re-decoding.
        return ConfigManager.inst.DB_AllianceActivityReward.GetCurrentStepReward(round.configId, AllianceLevel);
    }

    /// <summary>
    /// Index 0 to 2 hold the targets of stages 1 to 3, read from the "_1" score field of each
    /// stage; with no row the list is empty.
    /// </summary>
    public override List<long> CurrentRoundTargetScores
    {
        get
        {
            List<long> scores = new List<long>();
            AllianceActivityReward reward = GetAllianceStepReward();
            if (reward != null)
            {
                scores.Add(reward.RequireScore1_1);
                scores.Add(reward.RequireScore2_1);
                scores.Add(reward.RequireScore3_1);
            }
            return scores;
        }
    }

    public override List<long> CurrentItems
    {
        get
        {
            List<long> items = new List<long>();
            AllianceActivityReward r = GetAllianceStepReward();
            if (r != null)
            {
                // The fifteen ids go to AddList in stage order, five per stage, so stage 1's items
                // come first.
                foreach (long id in new long[] {
                    r.ItemRewardID1_1, r.ItemRewardID1_2, r.ItemRewardID1_3, r.ItemRewardID1_4, r.ItemRewardID1_5,
                    r.ItemRewardID2_1, r.ItemRewardID2_2, r.ItemRewardID2_3, r.ItemRewardID2_4, r.ItemRewardID2_5,
                    r.ItemRewardID3_1, r.ItemRewardID3_2, r.ItemRewardID3_3, r.ItemRewardID3_4, r.ItemRewardID3_5 })
                {
                    AddList(items, id);
                }
            }
            return items;
        }
    }

    public override Dictionary<long, long> CurrentRoundRewardItems
    {
        get
        {
            Dictionary<long, long> items = new Dictionary<long, long>();
            AllianceActivityReward r = GetAllianceStepReward();
            if (r != null)
            {
                // Each id is paired with the value of the same stage and position, e.g.
                // ItemRewardID2_3 with ItemRewardValue2_3.
                AddDict(items, r.ItemRewardID1_1, r.ItemRewardValue1_1);
                AddDict(items, r.ItemRewardID1_2, r.ItemRewardValue1_2);
                AddDict(items, r.ItemRewardID1_3, r.ItemRewardValue1_3);
                AddDict(items, r.ItemRewardID1_4, r.ItemRewardValue1_4);
                AddDict(items, r.ItemRewardID1_5, r.ItemRewardValue1_5);
                AddDict(items, r.ItemRewardID2_1, r.ItemRewardValue2_1);
                AddDict(items, r.ItemRewardID2_2, r.ItemRewardValue2_2);
                AddDict(items, r.ItemRewardID2_3, r.ItemRewardValue2_3);
                AddDict(items, r.ItemRewardID2_4, r.ItemRewardValue2_4);
                AddDict(items, r.ItemRewardID2_5, r.ItemRewardValue2_5);
                AddDict(items, r.ItemRewardID3_1, r.ItemRewardValue3_1);
                AddDict(items, r.ItemRewardID3_2, r.ItemRewardValue3_2);
                AddDict(items, r.ItemRewardID3_3, r.ItemRewardValue3_3);
                AddDict(items, r.ItemRewardID3_4, r.ItemRewardValue3_4);
                AddDict(items, r.ItemRewardID3_5, r.ItemRewardValue3_5);
            }
            return items;
        }
    }

    /// <summary>
    /// Translates the decoded keys in their server order; before any Decode the result is empty.
    /// </summary>
    public override List<string> GetRequirementDesc()
    {
        List<string> results = new List<string>();
        for (int i = 0; i < _requirements.Count; i++)
            results.Add(Utils.XLAT(_requirements[i]));
        return results;
    }

    public override void Decode(Hashtable source)
    {
        if (source == null)
            return;
        // The base round fields are decoded first, so CurrentRound is current before the reward
        // row is looked up.
        base.Decode(source);
        DB.DatabaseTools.UpdateData(source, "alliance_level", ref _allianceLevel);
        // The list is replaced only when "requirements" holds an ArrayList. A missing key or
        // another type keeps the previous keys, and null entries are dropped.
        if (source.ContainsKey("requirements"))
        {
            ArrayList list = source["requirements"] as ArrayList;
            if (list != null)
            {
                _requirements.Clear();
                foreach (object entry in list)
                {
                    if (entry != null)
                        _requirements.Add(entry.ToString());
                }
            }
        }
    }
}
