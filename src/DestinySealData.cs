using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's destiny seal board, decoded from the "fateSeal:*" replies: the picked rewards with
/// the step that reaches them ("item_step"), the rewards reached in order ("reward_steps"), the
/// rewards of the last play ("new_rewards"), the daily score and the claims.
/// </summary>
public class DestinySealData
{
    private Dictionary<long, long> _itemStepDic = new Dictionary<long, long>();
    private List<long> _rewardStepList = new List<long>();
    private List<long> _newRewards = new List<long>();
    private int _deltaStep;
    private long _currentDailyScore;
    private bool _isDailyClaimed;
    private long _canClaimCount;

    /// <summary>
    /// Reward config id to the step at which it is reached.
    /// </summary>
    public Dictionary<long, long> ItemStepDic
    {
        get { return _itemStepDic; }
    }

    public List<long> RewardStepList
    {
        get { return _rewardStepList; }
    }

    /// <summary>
    /// Reward config ids gained by the last play.
    /// </summary>
    public List<long> NewRewardDic
    {
        get { return _newRewards; }
    }

    /// <summary>
    /// Steps the last play moved forward.
    /// </summary>
    public int DeltaStep
    {
        get { return _deltaStep; }
    }

    public long CurrentDailyScore
    {
        get { return _currentDailyScore; }
    }

    public bool IsDailyClaimed
    {
        get { return _isDailyClaimed; }
    }

    public int GetCanClaimCount()
    {
        return (int)_canClaimCount;
    }

    public void Decode(Hashtable source)
    {
        if (source == null)
            return;

        int oldSteps = _rewardStepList.Count;

        if (source.ContainsKey("item_step"))
        {
            Hashtable table = source["item_step"] as Hashtable;
            _itemStepDic.Clear();
            if (table != null)
            {
                foreach (object key in table.Keys)
                {
                    long id;
                    long step = 0;
                    if (long.TryParse(key.ToString(), out id))
                    {
                        DB.DatabaseTools.UpdateData(table[key], ref step);
                        _itemStepDic[id] = step;
                    }
                }
            }
        }

        if (source.ContainsKey("reward_steps"))
            ReadIds(source["reward_steps"] as ArrayList, _rewardStepList);

        _newRewards.Clear();
        if (source.ContainsKey("new_rewards"))
            ReadIds(source["new_rewards"] as ArrayList, _newRewards);

        long delta = _rewardStepList.Count - oldSteps;
        if (DB.DatabaseTools.UpdateData(source, "delta_step", ref delta))
            _deltaStep = (int)delta;
        else
            _deltaStep = delta > 0 ? (int)delta : 0;

        DB.DatabaseTools.UpdateData(source, "daily_score", ref _currentDailyScore);
        DB.DatabaseTools.UpdateData(source, "daily_claimed", ref _isDailyClaimed);
        DB.DatabaseTools.UpdateData(source, "can_claim_count", ref _canClaimCount);
    }

    static void ReadIds(ArrayList list, List<long> target)
    {
        target.Clear();
        if (list == null)
            return;
        foreach (object entry in list)
        {
            long id;
            if (entry != null && long.TryParse(entry.ToString(), out id))
                target.Add(id);
        }
    }

    public void Clear()
    {
        _itemStepDic.Clear();
        _rewardStepList.Clear();
        _newRewards.Clear();
        _deltaStep = 0;
        _currentDailyScore = 0;
        _isDailyClaimed = false;
        _canClaimCount = 0;
    }
}
