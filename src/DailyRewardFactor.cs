/*
 * One row of per-stronghold-level multipliers for daily rewards, plus casino ratios, alliance
 * storage limits and blessing recovery speed. ConfigDailyActivy keys these rows on
 * StrongholdLevel, so GetCurrentRewardFactor finds the row whose StrongholdLevel equals the
 * stronghold's current level, and a level with no row yields null there.
 */
#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DailyRewardFactor {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    // id
    [Config( Name = "id" )]
    public string ID;
    // 等级
    [Config( Name = "stronghold_level" )]
    public int StrongholdLevel;
    // 木材奖励加成
    [Config( Name = "daily_reward_wood" )]
    public float RewardWoodFactor;
    // 粮食奖励加成
    [Config( Name = "daily_reward_food" )]
    public float RewardFoodFactor;
    // 矿石奖励加成
    [Config( Name = "daily_reward_ore" )]
    public float RewardOreFactor;
    // 银币奖励加成
    [Config( Name = "daily_reward_silver" )]
    public float RewardSilverFactor;
    // 骑士经验奖励加成
    [Config( Name = "daily_reward_lordexp" )]
    public float RewardLordEXPFactor;
    // 英雄经验奖励加成
    [Config( Name = "daily_reward_dragonexp" )]
    public float RewardDragonEXPFactor;
    // 道具1奖励加成
    [Config( Name = "daily_reward_item_1" )]
    public float RewardItemFactor1;
    // 道具2奖励加成
    [Config( Name = "daily_reward_item_2" )]
    public float RewardItemFactor2;
    // 道具3奖励加成
    [Config( Name = "daily_reward_item_3" )]
    public float RewardItemFactor3;
    // 道具4奖励加成
    [Config( Name = "daily_reward_item_4" )]
    public float RewardItemFactor4;
    /// <summary>
    /// The four casino ratios have no notes; each is read from a casino_*_ratio column for one
    /// resource.
    /// </summary>
    [Config( Name = "casino_wood_ratio" )]
    public float CasinoWoodRatio;
    [Config( Name = "casino_food_ratio" )]
    public float CasinoFoodRatio;
    [Config( Name = "casino_ore_ratio" )]
    public float CasinoOreRatio;
    /// <summary>
    /// Its Config name reads casino_sliver_ratio while the field says Silver; the two are set
    /// separately, so renaming the field leaves the attribute's name unchanged.
    /// </summary>
    [Config( Name = "casino_sliver_ratio" )]
    public float CasinoSilverRatio;
    // 联盟日捐献
    [Config( Name = "alliance_storage_daily" )]
    public int AllianceStorageDaily;
    // 联盟总捐献
    [Config( Name = "alliance_storage_total" )]
    public int AllianceStorageTotal;
    // 金蛋回复加速冷却速度
    [Config( Name = "blessing_recovery_speed_base" )]
    public float BlessingRecoverySpeedBase;
    // 无用
    [Config( Name = "unit_level" )]
    public int unitLevel;
}
