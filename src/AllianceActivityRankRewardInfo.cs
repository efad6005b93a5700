/*
 * Holds one row of an alliance activity's rank rewards: a rank band from MinRank to MaxRank, both
 * inclusive, and up to six reward id/value pairs. ConfigAllianceActivityRankReward.GetRewardInfo
 * picks the row whose ActivityMainSubInfo_ID matches and whose band contains a given rank.
 * GetTotalRewardInfos gathers the rows whose ActivityMainSubInfo_ID is 0.
 */
using System;
public class AllianceActivityRankRewardInfo
{
	public long internalId;
	
    [Config(Name = "id")]
    public string ID;
    
    [Config(Name = "alliance_activity_id")]
	public long ActivityMainSubInfo_ID;

    [Config(Name = "type")]
	public int Type;

    [Config(Name = "rank_min")]
	public int MinRank;

    /// <summary>
    /// Inclusive upper bound, so a rank equal to MaxRank still matches this row.
    /// </summary>
    [Config(Name = "rank_max")]
	public int MaxRank;

    [Config(Name = "rank_reward_1")]
    public long ItemRewardID_1;

    [Config(Name = "rank_reward_value_1")]
	public int ItemRewardValue_1;

    [Config(Name = "rank_reward_2")]
    public long ItemRewardID_2;

    [Config(Name = "rank_reward_value_2")]
	public int ItemRewardValue_2;

    [Config(Name = "rank_reward_3")]
    public long ItemRewardID_3;

    [Config(Name = "rank_reward_value_3")]
	public int ItemRewardValue_3;

    [Config(Name = "rank_reward_4")]
    public long ItemRewardID_4;

    [Config(Name = "rank_reward_value_4")]
	public int ItemRewardValue_4;

    [Config(Name = "rank_reward_5")]
    public long ItemRewardID_5;

    [Config(Name = "rank_reward_value_5")]
	public int ItemRewardValue_5;

    [Config(Name = "rank_reward_6")]
    public long ItemRewardID_6;

    [Config(Name = "rank_reward_value_6")]
	public int ItemRewardValue_6;
}
