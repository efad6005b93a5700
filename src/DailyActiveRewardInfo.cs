/*
 * One daily activity reward tier: the score needed, fixed resource and experience amounts, up to
 * four item id and count pairs, and extra coin and blessing values, all tied to table columns
 * except Ratio.
 */
#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DailyActiveRewardInfo {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    // id
    [Config( Name = "id" )]
    public string ID;
    // 领取所需积分
    [Config( Name = "req_score" )]
    public int RequrieScore;
    // 获得奖励木材
    [Config( Name = "wood" )]
    public int RewardWood;
    // 获得奖励粮食
    [Config( Name = "food" )]
    public int RewardFood;
    // 获得奖励矿石
    [Config( Name = "ore" )]
    public int RewardOre;
    // 银币
    [Config( Name = "silver" )]
    public int RewardSilver;
    // 骑士经验
    [Config( Name = "lordexp" )]
    public int RewardLordExp;
    // 英雄经验
    [Config( Name = "dragonexp" )]
    public int RewardDragonExp;
    // 道具id
    [Config( Name = "reward_id_1" )]
    public long RewardItem1;
    // 道具个数
    [Config( Name = "reward_value_1" )]
    public float RewardItemValue1;
    // 道具id
    [Config( Name = "reward_id_2" )]
    public long RewardItem2;
    // 道具个数
    [Config( Name = "reward_value_2" )]
    public float RewardItemValue2;
    // 道具id
    [Config( Name = "reward_id_3" )]
    public long RewardItem3;
    // 道具个数
    [Config( Name = "reward_value_3" )]
    public float RewardItemValue3;
    // 道具id
    [Config( Name = "reward_id_4" )]
    public long RewardItem4;
    // 道具个数
    [Config( Name = "reward_value_4" )]
    public float RewardItemValue4;
    // 幸运金币
    [Config( Name = "lucky_archer_coin" )]
    public int LuckArcherCoin;
    // 祝福值
    [Config( Name = "blessing" )]
    public int blessing;
    // 领取奖励时的比例
    public float Ratio {
        // Ratio has no Config attribute; ConfigDailyActivy.BuildDB_DailyActiveRewardInfo sets it
        // to this tier's RequrieScore divided by the highest RequrieScore in the table, so 50 out
        // of 100 gives 0.5 and the top tier gets 1.
        get;
        set;
    }
}
