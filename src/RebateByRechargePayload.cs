/*
 * Holds the recharge-rebate event state as a lazily created singleton: the event start and end,
 * the player's total recharge, and one reward entry per step. Decode rebuilds this state from a
 * server hashtable. RequestServerData fetches that table, and Initialize subscribes to pushes on
 * the payment_return port. A push decodes the data and then raises OnRebateDataChanged; decoding
 * through RequestServerData or a collect reply raises no event. The dialog, the HUD, the chests
 * and the rows all read this state through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;

public class RebateByRechargePayload
{
    /// <summary>
    /// Raised only from OnPushRebateSuccess, after Decode has run.
    /// </summary>
    public event Action OnRebateDataChanged;

    private long startTime;
    private long endTime;
    private long rechargedAmount;

    private List<RebateByRechargeRewards> rebateRewardsList = new List<RebateByRechargeRewards>();
    public long StartTime
    {
        get { return startTime; }
    }

    public long EndTime
    {
        get { return endTime; }
    }

    public long RechargedAmount
    {
        get { return rechargedAmount; }
    }

    /// <summary>
    /// Sorts the stored list in place by ascending Step on every read and returns that same list.
    /// Callers can therefore index it by position in step order.
    /// </summary>
    public List<RebateByRechargeRewards> RebateRewardsList
    {
        get
        {
            rebateRewardsList.Sort(SortByStep);
            return rebateRewardsList;
        }
    }

    /// <summary>
    /// Keeps at most one entry per Step by removing any existing one before appending. The new
    /// entry sits at the end until the next read sorts the list.
    /// </summary>
    private void AddRebateReward(RebateByRechargeRewards rrr)
    {
        var result = rebateRewardsList.Find(x => x.Step == rrr.Step);
        if (result != null)
        {
            rebateRewardsList.Remove(result);
        }
        rebateRewardsList.Add(rrr);
    }

    /// <summary>
    /// Counts steps that are reached but not yet collected. Example: 2500 recharged against targets
    /// 1000 (collected), 2000 and 3000 gives 1.
    /// </summary>
    public int CanCollectTotalCount
    {
        get
        {
            int totalCount = 0;
            for (int i = 0; i < rebateRewardsList.Count; i++)
            {
                var rebateRwds = rebateRewardsList[i];
                if (rechargedAmount >= rebateRwds.TargetRechargeAmount && !rebateRwds.Rebated)
                {
                    totalCount++;
                }
            }

            return totalCount;
        }
    }

    private static RebateByRechargePayload instance;
    public static RebateByRechargePayload Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new RebateByRechargePayload();
            }
            return instance;
        }
    }

    /// <summary>
    /// True inside the half-open window from start to end. An endTime of -1 set by Decode makes it
    /// false for any nonnegative server time.
    /// </summary>
    public bool CanShowRebateHUD
    {
        get
        {
            return NetServerTime.inst.ServerTimestamp >= startTime && NetServerTime.inst.ServerTimestamp < endTime;
        }
    }

    public void Decode(System.Collections.Hashtable data)
    {
        Hashtable rebateRewardInfo = new Hashtable();
        Hashtable userRebateInfo = new Hashtable();
        Hashtable rebateRewards = new Hashtable();
        ArrayList collectedRewardsList = new ArrayList();

        // A null table, or one holding neither "ret" nor user info, marks the event over by
        // setting endTime to -1. The "end" parse below may still overwrite it.
        if (data == null || (data["ret"] == null && data["user_payment_return_info"] == null))
        {
            endTime = -1;
        }

        // Clears the recharge total and every collected flag, so collected steps come only from
        // this message's has_gain_rewards. A message without user info leaves all steps
        // uncollected with 0 recharged.
        ResetRewardsData();

        if (data != null && data.ContainsKey("payment_return_info"))
        {
            DatabaseTools.CheckAndParseOrgData(data["payment_return_info"], out rebateRewards);
            if (rebateRewards != null)
            {
                DatabaseTools.UpdateData(rebateRewards, "start", ref startTime);
                DatabaseTools.UpdateData(rebateRewards, "end", ref endTime);

                // "rewards" maps step keys to entries. Each entry holds payment_amount and a
                // rewards array of tables keyed by item id, each giving item_amount and shine.
                DatabaseTools.CheckAndParseOrgData(rebateRewards["rewards"], out rebateRewardInfo);
                if (rebateRewardInfo != null && rebateRewardInfo.Count > 0)
                {
                    Hashtable reward = new Hashtable();
                    ArrayList rewardItems = new ArrayList();

                    long targetValue = 0;
                    int step = 0;

                    long count = 0;
                    long shine = 0;
                    string itemId = string.Empty;

                    foreach (DictionaryEntry entry in rebateRewardInfo)
                    {
                        if (reward != null) reward.Clear();
                        DatabaseTools.CheckAndParseOrgData(rebateRewardInfo[entry.Key.ToString()], out reward);
                        if (reward != null && reward.Count > 0)
                        {
                            if (rewardItems != null) rewardItems.Clear();
                            DatabaseTools.UpdateData(reward, "payment_amount", ref targetValue);
                            DatabaseTools.CheckAndParseOrgData(reward["rewards"], out rewardItems);

                            RebateByRechargeRewards rebateReward = new RebateByRechargeRewards();

                            // A negative amount leaves the new entry's target at its default of 0.
                            if (targetValue >= 0)
                            {
                                rebateReward.TargetRechargeAmount = targetValue;
                            }
                            // A key that is not an integer yields step 0, since TryParse outputs 0
                            // on failure.
                            int.TryParse(entry.Key.ToString(), out step);
                            rebateReward.Step = step;

                            if (rewardItems != null)
                            {
                                for (int i = 0; i < rewardItems.Count; i++)
                                {
                                    Hashtable items = rewardItems[i] as Hashtable;
                                    if (items != null)
                                    {
                                        foreach (DictionaryEntry item in items)
                                        {
                                            RebateByRechargeRewards.RewardItemInfo rewardItem = new RebateByRechargeRewards.RewardItemInfo();

                                            itemId = item.Key.ToString();
                                            DatabaseTools.UpdateData(items[itemId] as Hashtable, "item_amount", ref count);
                                            DatabaseTools.UpdateData(items[itemId] as Hashtable, "shine", ref shine);
                                            
                                            rewardItem.rewardItemId = itemId;
                                            rewardItem.rewardItemCount = count;
                                            // Only a shine value of exactly 1 marks the item for
                                            // the special effect.
                                            rewardItem.hasSpecialEffect = (shine == 1);

                                            rebateReward.rewardItemInfoList.Add(rewardItem);
                                        }
                                    }
                                }
                            }

                            // Replaces any earlier entry with the same step, so repeated decodes
                            // do not grow the list.
                            AddRebateReward(rebateReward);
                        }
                    }
                }
            }
        }

        if (data != null && data.ContainsKey("user_payment_return_info"))
        {
            DatabaseTools.CheckAndParseOrgData(data["user_payment_return_info"], out userRebateInfo);
            if (userRebateInfo != null)
            {
                // total_payment becomes the recharge total that every threshold check compares
                // against.
                DatabaseTools.UpdateData(userRebateInfo, "total_payment", ref rechargedAmount);
                DatabaseTools.CheckAndParseOrgData(userRebateInfo["has_gain_rewards"], out collectedRewardsList);
                UpdateRewardsData(collectedRewardsList);
            }
        }
    }

    /// <summary>
    /// Marks each listed step as collected and ignores step values with no matching entry.
    /// Re-adding the same object moves it to the end of the list, which the sorted getter undoes.
    /// </summary>
    void UpdateRewardsData(ArrayList collectedRewards)
    {
        if (collectedRewards != null)
        {
            for (int i = 0; i < collectedRewards.Count; i++)
            {
                int step = 0;
                int.TryParse(collectedRewards[i].ToString(), out step);
                RebateByRechargeRewards rwds = rebateRewardsList.Find(x => x.Step == step);

                if (rwds != null)
                {
                    rwds.Rebated = true;
                    AddRebateReward(rwds);
                }
            }
        }
    }

    void ResetRewardsData()
    {
        rechargedAmount = 0;
        if (rebateRewardsList != null)
        {
            for (int i = 0; i < rebateRewardsList.Count; i++)
            {
                rebateRewardsList[i].Rebated = false;
            }
        }
    }

    /// <summary>
    /// Fetches the current state once, then listens for server pushes.
    /// </summary>
    public void Initialize()
    {
        RequestServerData(null);

        MessageHub.inst.GetPortByAction("payment_return").AddEvent(OnPushRebateSuccess);
    }

    public void Dispose()
    {
        MessageHub.inst.GetPortByAction("payment_return").RemoveEvent(OnPushRebateSuccess);
    }

    /// <summary>
    /// Decodes only on success, but always passes the success flag and raw data to the callback
    /// when one is given.
    /// </summary>
    public void RequestServerData(Action<bool, object> callback)
    {
        MessageHub.inst.GetPortByAction("PaymentReturn:getPaymentReturnInfo").SendLoader(null, (ret, data) =>
        {
            if (ret)
            {
                Decode(data as Hashtable);
            }

            if (callback != null)
            {
                callback(ret, data);
            }
        }, false, false);
    }

    void OnPushRebateSuccess(object result)
    {
        Decode(result as System.Collections.Hashtable);

        if(OnRebateDataChanged != null)
        {
            OnRebateDataChanged();
        }
    }

    /// <summary>
    /// Orders entries by ascending Step; equal steps compare as equal.
    /// </summary>
    public int SortByStep(RebateByRechargeRewards a, RebateByRechargeRewards b)
    {
        return a.Step.CompareTo(b.Step);
    }
}
