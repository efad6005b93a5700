using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A staged (round-based) event: time-limited personal events and alliance events. It keeps the
/// rounds with their configured stage ids, the player's (or alliance's) score and ranks, and the
/// first-place rewards, decoded from the event-state reply ("activity:getIntegralActivityState").
/// Stage targets and rewards come from the stage reward table for the current stage.
/// </summary>
public class RoundActivityData : ActivityBaseData, IRankUIRewardData
{
    /// <summary>
    /// One stage: its configured sub-activity id, its 1-based position and its time window.
    /// </summary>
    public class Round
    {
        public long configId;
        public int index;
        public long startTime;
        public long endTime;

        public long ActivitySubConfigID
        {
            get { return configId; }
        }
    }

    protected ActivityType _roundType = ActivityType.TimeLimit;
    protected List<Round> _rounds = new List<Round>();

    protected long _currentRoundScore;
    protected long _currentRoundRank;
    protected long _activityRank;
    protected long _strongholdLevel;
    protected bool _isOpenRanking = true;

    protected List<long> _stageTopOneItems = new List<long>();
    protected Dictionary<long, long> _stageTopOneRewards = new Dictionary<long, long>();
    protected List<long> _totalTopOneItems = new List<long>();
    protected Dictionary<long, long> _totalTopOneRewards = new Dictionary<long, long>();

    public override ActivityType Type
    {
        get { return _roundType; }
        set { _roundType = value; }
    }

    public List<Round> Rounds
    {
        get { return _rounds; }
    }

    public int TotalRounds
    {
        get { return _rounds.Count; }
    }

    /// <summary>
    /// The stage running now; before the first stage the first one, after the last the last one.
    /// </summary>
    public Round CurrentRound
    {
        get
        {
            if (_rounds.Count == 0)
                return null;
            long now = NetServerTime.inst.ServerTimestamp;
            for (int i = 0; i < _rounds.Count; i++)
            {
                if (now < _rounds[i].endTime)
                    return _rounds[i];
            }
            return _rounds[_rounds.Count - 1];
        }
    }

    public long CurrentRoundScore
    {
        get { return _currentRoundScore; }
    }

    public long CurrentRoundRank
    {
        get { return _currentRoundRank; }
    }

    public long ActivityRank
    {
        get { return _activityRank; }
    }

    /// <summary>
    /// Stronghold level the stage rewards were fixed at (sent by the server; the player's current
    /// level when absent).
    /// </summary>
    public long StrongholdLevel
    {
        get
        {
            if (_strongholdLevel > 0)
                return _strongholdLevel;
            if (PlayerData.inst != null && PlayerData.inst.CityData != null && PlayerData.inst.CityData.mStronghold != null)
                return PlayerData.inst.CityData.mStronghold.mLevel;
            return 0;
        }
    }

    public bool IsOpenRanking
    {
        get { return _isOpenRanking; }
    }

    /// <summary>
    /// Seconds to the end of the current stage (to its start while it has not begun).
    /// </summary>
    public override long RemainTime
    {
        get
        {
            Round round = CurrentRound;
            if (round == null)
                return base.RemainTime;
            long now = NetServerTime.inst.ServerTimestamp;
            if (now < round.startTime)
                return round.startTime - now;
            return round.endTime - now;
        }
    }

    /// <summary>
    /// Seconds to the end of the whole event.
    /// </summary>
    public long TotalRemainTime
    {
        get { return EndTime - NetServerTime.inst.ServerTimestamp; }
    }

    public bool IsFinished
    {
        get { return EndTime > 0 && NetServerTime.inst.ServerTimestamp >= EndTime; }
    }

    #region stage rewards

    /// <summary>
    /// The target scores of the current stage, in ascending order.
    /// </summary>
    public virtual List<long> CurrentRoundTargetScores
    {
        get
        {
            List<long> scores = new List<long>();
            ActivityRewardInfo reward = GetCurrentStepReward();
            if (reward != null)
            {
                scores.Add(reward.RequireScore_1);
                scores.Add(reward.RequireScore_2);
                scores.Add(reward.RequireScore_3);
            }
            return scores;
        }
    }

    /// <summary>
    /// The reward item ids of the current stage, in target order.
    /// </summary>
    public virtual List<long> CurrentItems
    {
        get
        {
            List<long> items = new List<long>();
            ActivityRewardInfo reward = GetCurrentStepReward();
            if (reward != null)
            {
                AddList(items, reward.ItemRewardID_1);
                AddList(items, reward.ItemRewardID_2);
                AddList(items, reward.ItemRewardID_3);
            }
            return items;
        }
    }

    public virtual Dictionary<long, long> CurrentRoundRewardItems
    {
        get
        {
            Dictionary<long, long> items = new Dictionary<long, long>();
            ActivityRewardInfo reward = GetCurrentStepReward();
            if (reward != null)
            {
                AddDict(items, reward.ItemRewardID_1, reward.ItemRewardValue_1);
                AddDict(items, reward.ItemRewardID_2, reward.ItemRewardValue_2);
                AddDict(items, reward.ItemRewardID_3, reward.ItemRewardValue_3);
            }
            return items;
        }
    }

    protected ActivityRewardInfo GetCurrentStepReward()
    {
        Round round = CurrentRound;
        if (round == null)
            return null;
        return ConfigManager.inst.DB_ActivityReward.GetCurrentStepReward(round.ActivitySubConfigID, StrongholdLevel);
    }

    /// <summary>
    /// Each target is an equal share of the bar and the score between two targets fills its share
    /// linearly; at or above the last target the bar is full.
    /// </summary>
    public float ProgressValue
    {
        get
        {
            List<long> targets = CurrentRoundTargetScores;
            if (targets.Count == 0)
                return 0f;
            float per = 1f / targets.Count;
            long score = CurrentRoundScore;
            long pre = 0;
            for (int i = 0; i < targets.Count; i++)
            {
                if (score >= targets[i])
                {
                    pre = targets[i];
                    continue;
                }
                long span = targets[i] - pre;
                float sub = span > 0 ? (float)(score - pre) / span : 0f;
                return (i + sub) * per;
            }
            return 1f;
        }
    }

    #endregion

    #region rank rewards

    public List<long> TotalRankTopOneItems
    {
        get { return _totalTopOneItems; }
    }

    public Dictionary<long, long> TotalRankTopOneRewardItems
    {
        get { return _totalTopOneRewards; }
    }

    public List<long> GetRankTopOneItems()
    {
        return _stageTopOneItems;
    }

    public Dictionary<long, long> GetRankTopOneRewardItems()
    {
        return _stageTopOneRewards;
    }

    /// <summary>
    /// The ways to earn points in the current stage, from the requirement table.
    /// </summary>
    public virtual List<string> GetRequirementDesc()
    {
        List<string> results = new List<string>();
        Round round = CurrentRound;
        if (round == null)
            return results;
        List<ActivityRequirementInfo> list = ConfigManager.inst.DB_ActivityRequirement.GetCurrentRequirementInfo(round.ActivitySubConfigID);
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
                results.Add(list[i].Description);
        }
        return results;
    }

    #endregion

    /// <summary>
    /// Reads "rounds" (list of {"config_id","index","start_time","end_time"}), "score", "rank"
    /// (stage rank), "total_rank", "stronghold_level", "open_ranking", and "rank_rewards" /
    /// "total_rank_rewards" (item id to amount of the first place) besides the common times.
    /// </summary>
    public override void Decode(Hashtable source)
    {
        if (source == null)
            return;
        base.Decode(source);

        if (source.ContainsKey("rounds"))
        {
            ArrayList list = source["rounds"] as ArrayList;
            if (list != null)
            {
                _rounds.Clear();
                foreach (object entry in list)
                {
                    Hashtable table = entry as Hashtable;
                    if (table == null)
                        continue;
                    Round round = new Round();
                    DB.DatabaseTools.UpdateData(table, "config_id", ref round.configId);
                    DB.DatabaseTools.UpdateData(table, "index", ref round.index);
                    DB.DatabaseTools.UpdateData(table, "start_time", ref round.startTime);
                    DB.DatabaseTools.UpdateData(table, "end_time", ref round.endTime);
                    if (round.index <= 0)
                        round.index = _rounds.Count + 1;
                    _rounds.Add(round);
                }
                _rounds.Sort((a, b) => a.index.CompareTo(b.index));
            }
        }

        DB.DatabaseTools.UpdateData(source, "score", ref _currentRoundScore);
        DB.DatabaseTools.UpdateData(source, "rank", ref _currentRoundRank);
        DB.DatabaseTools.UpdateData(source, "total_rank", ref _activityRank);
        DB.DatabaseTools.UpdateData(source, "stronghold_level", ref _strongholdLevel);
        DB.DatabaseTools.UpdateData(source, "open_ranking", ref _isOpenRanking);

        if (source.ContainsKey("rank_rewards"))
            DecodeRewards(source["rank_rewards"] as Hashtable, _stageTopOneItems, _stageTopOneRewards);
        if (source.ContainsKey("total_rank_rewards"))
            DecodeRewards(source["total_rank_rewards"] as Hashtable, _totalTopOneItems, _totalTopOneRewards);
    }

    protected void DecodeRewards(Hashtable rewards, List<long> items, Dictionary<long, long> amounts)
    {
        items.Clear();
        amounts.Clear();
        if (rewards == null)
            return;
        List<long> ids = new List<long>();
        foreach (object key in rewards.Keys)
        {
            long id;
            if (long.TryParse(key.ToString(), out id))
                ids.Add(id);
        }
        ids.Sort();
        foreach (long id in ids)
        {
            long amount = 0;
            DB.DatabaseTools.UpdateData(rewards, id.ToString(), ref amount);
            AddList(items, id);
            AddDict(amounts, id, amount);
        }
    }

    public override void Clear()
    {
        base.Clear();
        _rounds.Clear();
        _currentRoundScore = _currentRoundRank = _activityRank = 0;
        _stageTopOneItems.Clear();
        _stageTopOneRewards.Clear();
        _totalTopOneItems.Clear();
        _totalTopOneRewards.Clear();
    }
}
