/*
 * One row of the arena rank reward table: a rank band from RankMin to RankMax with its Rewards,
 * which use a custom Reward parse; internalId is the key for the long lookups.
 */
#pragma warning disable 1591

/// <summary>
/// Excel Class
/// </summary>
public class DKArenaRankReward {
    ///<summary>get:ID value:long</summary>
    public long internalId;
    [Config( Name = "id" )]
    public string ID;
    // 排名段，数值下限
    [Config( Name = "rank_min" )]
    public int RankMin;
    // 排名段，数值上限
    [Config( Name = "rank_max" )]
    public int RankMax;
    // 奖励
    [Config( Name = "Rewards", CustomParse = true, CustomType = typeof( Reward ) )]
    public Reward Rewards;

}
