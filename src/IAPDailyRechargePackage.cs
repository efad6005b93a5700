/*
 * Holds one daily recharge pack as read from server data: price id, type, discount, purchase
 * limit, time window and reward tables. Decode fills the fields from a Hashtable and turns the raw
 * rewards into typed reward info. It then reorders that info by an id list the server sends.
 * Subscriber rewards are read only when subscriptions are open on the Google channel, an iPhone or
 * an editor. productId resolves the store id from config on every read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using DB;

public class IAPDailyRechargePackage
{
    const string GOOGLE_CHANEL = "google";

    public long internalID;
    public string id;
    public long type;
    public string pay_id;
    public long discount;
    public long times;
    public long start_time;
    public long end_time;
    public string reward_group_id;
    public string sub_reward_group_id;
    public IAPDailyPackageRewardsInfo rewards;
    public IAPDailyPackageRewardsInfo sub_rewards;

    /// <summary>
    /// With merged config this looks pay_id up in the new table. Otherwise it uses the table for
    /// the running platform and returns an empty string when no row matches.
    /// </summary>
    public string productId
    {
        get
        {
            if (PaymentManager.Instance.IsOpenConfigMerge)
            {
                string productId = ConfigManager.inst.DB_IAPPlatform_New.GetProductID(pay_id);
                return productId;
            }
            else
            {
                IAPPlatformInfo info = ConfigManager.inst.DB_IAPPlatform.Get(Application.platform, pay_id);
                if (info != null)
                {
                    return info.product_id;
                }
            }
            return string.Empty;
        }
    }

    public void Decode(Hashtable data)
    {
        DatabaseTools.UpdateData(data, "id", ref id);
        DatabaseTools.UpdateData(data, "Internal_ID", ref internalID);
        DatabaseTools.UpdateData(data, "type", ref type);
        DatabaseTools.UpdateData(data, "pay_id", ref pay_id);
        DatabaseTools.UpdateData(data, "start_time", ref start_time);
        DatabaseTools.UpdateData(data, "end_time", ref end_time);
        DatabaseTools.UpdateData(data, "discount", ref discount);
        DatabaseTools.UpdateData(data, "times", ref times);
        DatabaseTools.UpdateData(data, "reward_group_id", ref reward_group_id);
        DatabaseTools.UpdateData(data, "sub_reward_group_id", ref sub_reward_group_id);

        if (data.ContainsKey("rewards"))
        {
            // The raw object is written back to JSON so that JsonFx can build the typed reward
            // info from it.
            string jsonRewards = Utils.Object2Json(data["rewards"]);
            rewards = JsonReader.Deserialize<IAPDailyPackageRewardsInfo>(jsonRewards);
            ResortRewards(data, rewards, "reward_ids");
        }

        if (SubscriptionSystem.Instance.OpenSubscribe)
        {
            // This is the same gate as the popup's IsCorrectPlatformOrChannel. Elsewhere
            // sub_rewards stays null and the popup shows no subscriber rows.
            if (CustomDefine.GetChannel() == GOOGLE_CHANEL || Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                if (data.ContainsKey("sub_rewards"))
                {
                    string jsonSubRewards = Utils.Object2Json(data["sub_rewards"]);
                    sub_rewards = JsonReader.Deserialize<IAPDailyPackageRewardsInfo>(jsonSubRewards);
                    ResortRewards(data, sub_rewards, "sub_reward_ids");
                }
            }
        }
    }

    /// <summary>
    /// Replaces info.Rewards with a new dictionary built by walking data[key] in order. Ids without
    /// a reward are skipped, and rewards the list does not name are dropped. Example: rewards {a:1,
    /// b:2, c:3} with ids [c, a, x] gives {c:3, a:1}. A repeated id in the list would make Add
    /// throw. When key is absent the rewards are left as they are.
    /// </summary>
    void ResortRewards(Hashtable data, IAPDailyPackageRewardsInfo info, string key)
    {
        if (data.ContainsKey(key))
        {
            ArrayList resortedRewardIds = data[key] as ArrayList;
            var resortedRewards = new Dictionary<string, int>();
            for (int i = 0; i < resortedRewardIds.Count; i++)
            {
                if (info.Rewards.ContainsKey(resortedRewardIds[i].ToString()))
                {
                    resortedRewards.Add(resortedRewardIds[i].ToString(), info.Rewards[resortedRewardIds[i].ToString()]);
                }
            }
            info.Rewards = null;
            info.Rewards = resortedRewards;
        }
    }
}
