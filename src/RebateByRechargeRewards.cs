using System.Collections.Generic;

/// <summary>
/// One reward tier: the total recharge needed, whether it was collected, its step number and the
/// items it gives.
/// </summary>
public class RebateByRechargeRewards
{
    /// <summary>
    /// a type recharge amount can get rebate reward
    /// </summary>
    private long targetRechargeAmount = 0;
    /// <summary>
    /// the rewards is Rebated or not
    /// </summary>
    private bool rebated = false;

    /// <summary>
    /// Step is the tier key from the server; lists are sorted and de-duplicated by it.
    /// </summary>
    private int step = 0;

    public List<RewardItemInfo> rewardItemInfoList = new List<RewardItemInfo>();

    public long TargetRechargeAmount
    {
        get { return targetRechargeAmount; }
        set { targetRechargeAmount = value; }
    }

    public bool Rebated
    {
        get { return rebated; }
        set { rebated = value; }
    }

    public int Step
    {
        get { return step; }
        set { step = value; }
    }

    public class RewardItemInfo
    {
        public string rewardItemId;
        public long rewardItemCount;
        /// <summary>
        /// Set when the server's shine flag is exactly 1.
        /// </summary>
        public bool hasSpecialEffect;
    }
}
