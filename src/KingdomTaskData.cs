/*
 * Holds the kingdom task state: the shared score, the reward phases and the claimed phase ids.
 * Decode merges one server reply into it. A phase counts as complete once progress reaches its
 * score requirement, and it can be claimed while complete and not yet claimed. SetClaimed lets the
 * client mark a claim locally until the next Decode replaces the list.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Kingdom task festival: the kingdom's score (progress), the reward phases with their score
/// requirements and the phases the player has claimed, decoded from the event-state reply
/// ("kingdom_task": {"progress", "claimed": [phase ids], "rewards": [phase rows]}).
/// </summary>
public class KingdomTaskData
{
    public long progress;

    private List<KingdomTaskRewardInfo> _rewardInfoList = new List<KingdomTaskRewardInfo>();
    private List<int> _claimed = new List<int>();

    public List<KingdomTaskRewardInfo> RewardInfoList
    {
        get { return _rewardInfoList; }
    }

    public KingdomTaskRewardInfo GetRewardInfo(int internalId)
    {
        // This is a linear search that returns the first phase with that id, or null. An unknown
        // id is therefore never complete or claimable.
        for (int i = 0; i < _rewardInfoList.Count; i++)
        {
            if (_rewardInfoList[i].internalId == internalId)
                return _rewardInfoList[i];
        }
        return null;
    }

    public bool CheckHasCompleted(int internalId)
    {
        KingdomTaskRewardInfo info = GetRewardInfo(internalId);
        // The requirement is inclusive. With progress 500, a phase needing 500 is complete and one
        // needing 501 is not.
        return info != null && progress >= info.kingdomScoreReq;
    }

    public bool CheckHasClaimed(int internalId)
    {
        return _claimed.Contains(internalId);
    }

    public bool CheckCanClaim(int internalId)
    {
        return CheckHasCompleted(internalId) && !CheckHasClaimed(internalId);
    }

    public void SetClaimed(int internalId)
    {
        // Marking a phase twice keeps a single entry.
        if (!_claimed.Contains(internalId))
            _claimed.Add(internalId);
    }

    public void Decode(Hashtable source)
    {
        if (source == null)
            return;
        // Only keys present in the reply change state. A reply without "claimed" or "rewards"
        // keeps the old lists.
        DB.DatabaseTools.UpdateData(source, "progress", ref progress);

        ArrayList claimed = null;
        if (DB.DatabaseTools.UpdateData(source, "claimed", ref claimed) && claimed != null)
        {
            _claimed.Clear();
            foreach (object id in claimed)
            {
                int value;
                // Ids that don't parse as int are skipped, not kept as zero.
                if (id != null && int.TryParse(id.ToString(), out value))
                    _claimed.Add(value);
            }
        }

        ArrayList rewards = null;
        if (DB.DatabaseTools.UpdateData(source, "rewards", ref rewards) && rewards != null)
        {
            _rewardInfoList.Clear();
            foreach (object entry in rewards)
            {
                Hashtable row = entry as Hashtable;
                if (row == null)
                    continue;
                KingdomTaskRewardInfo info = new KingdomTaskRewardInfo();
                DB.DatabaseTools.UpdateData(row, "internal_id", ref info.internalId);
                DB.DatabaseTools.UpdateData(row, "id", ref info.ID);
                DB.DatabaseTools.UpdateData(row, "kingdom_score_req", ref info.kingdomScoreReq);
                DB.DatabaseTools.UpdateData(row, "kingdom_buff_id", ref info.kingdomBuffID);
                // The number of reward slots read is fixed by the length of rewardIDList. Slot i
                // reads reward_id_(i+1) and reward_value_(i+1), so index 0 reads reward_id_1.
                for (int i = 0; i < info.rewardIDList.Length; i++)
                {
                    DB.DatabaseTools.UpdateData(row, "reward_id_" + (i + 1), ref info.rewardIDList[i]);
                    DB.DatabaseTools.UpdateData(row, "reward_value_" + (i + 1), ref info.rewardValueList[i]);
                }
                // rewardID_1 and rewardValue_1 repeat the first slot. They are 0 when there are no
                // slots.
                info.rewardID_1 = info.rewardIDList.Length > 0 ? info.rewardIDList[0] : 0;
                info.rewardValue_1 = info.rewardValueList.Length > 0 ? info.rewardValueList[0] : 0;
                _rewardInfoList.Add(info);
            }
            // Phases are ordered by rising score requirement, whatever order the server sent.
            _rewardInfoList.Sort((a, b) => a.kingdomScoreReq.CompareTo(b.kingdomScoreReq));
        }
    }

    public void Clear()
    {
        progress = 0;
        _claimed.Clear();
        _rewardInfoList.Clear();
    }
}
