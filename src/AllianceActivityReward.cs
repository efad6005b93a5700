/// <summary>
/// Holds one row of alliance activity step rewards, loaded by ConfigAllianceActivityReward through
/// the Config column names. ConfigAllianceActivityReward.GetCurrentStepReward selects a row by
/// matching ActivityMainSubInfo_ID to an activity's internalId and AllianceLev to a given level, so
/// one activity can carry one row per alliance level. Each row has three steps, and each step has a
/// required value and five reward id/value pairs. Reward values are long here, while the required
/// values are int.
/// </summary>
public class AllianceActivityReward
{
	public long internalId;
	
    [Config(Name = "id")]
    public string ID;
    
    /// <summary>
    /// Matched against AllianceActivitySubInfo.internalId, not its string ID, in the config
    /// lookups.
    /// </summary>
    [Config(Name = "alliance_activity_id")]
	public long ActivityMainSubInfo_ID;

    /// <summary>
    /// Compared for equality with the lev argument of GetCurrentStepReward; a level with no row
    /// there yields null.
    /// </summary>
    [Config(Name = "alliance_lv")]
	public int AllianceLev;

    /// <summary>
    /// Step 1 block: a required value followed by five reward id/value pairs. The step 2 and step 3
    /// blocks below repeat the same layout.
    /// </summary>
    [Config(Name = "step_1_req_value")]
	public int RequireScore1_1;

    [Config(Name = "step_1_reward_1")]
	public long ItemRewardID1_1;
	
    [Config(Name = "step_1_reward_value_1")]
	public long ItemRewardValue1_1;
	
    [Config(Name = "step_1_reward_2")]
	public long ItemRewardID1_2;
	
    [Config(Name = "step_1_reward_value_2")]
	public long ItemRewardValue1_2;
	
    [Config(Name = "step_1_reward_3")]
	public long ItemRewardID1_3;
	
    [Config(Name = "step_1_reward_value_3")]
	public long ItemRewardValue1_3;

    [Config(Name = "step_1_reward_4")]
	public long ItemRewardID1_4;
	
    [Config(Name = "step_1_reward_value_4")]
	public long ItemRewardValue1_4;
	
    [Config(Name = "step_1_reward_5")]
	public long ItemRewardID1_5;
	
    [Config(Name = "step_1_reward_value_5")]
	public long ItemRewardValue1_5;

    [Config(Name = "step_2_req_value")]
	public int RequireScore2_1;

    [Config(Name = "step_2_reward_1")]
	public long ItemRewardID2_1;
	
    [Config(Name = "step_2_reward_value_1")]
	public long ItemRewardValue2_1;
	
    [Config(Name = "step_2_reward_2")]
	public long ItemRewardID2_2;
	
    [Config(Name = "step_2_reward_value_2")]
	public long ItemRewardValue2_2;
	
    [Config(Name = "step_2_reward_3")]
	public long ItemRewardID2_3;
	
    [Config(Name = "step_2_reward_value_3")]
	public long ItemRewardValue2_3;
	
    [Config(Name = "step_2_reward_4")]
	public long ItemRewardID2_4;

    [Config(Name = "step_2_reward_value_4")]
	public long ItemRewardValue2_4;
	
    [Config(Name = "step_2_reward_5")]
	public long ItemRewardID2_5;
	
    [Config(Name = "step_2_reward_value_5")]
	public long ItemRewardValue2_5;

    [Config(Name = "step_3_req_value")]
	public int RequireScore3_1;

    [Config(Name = "step_3_reward_1")]
	public long ItemRewardID3_1;
	
    [Config(Name = "step_3_reward_value_1")]
	public long ItemRewardValue3_1;
	
    [Config(Name = "step_3_reward_2")]
	public long ItemRewardID3_2;
	
    [Config(Name = "step_3_reward_value_2")]
	public long ItemRewardValue3_2;
	
    [Config(Name = "step_3_reward_3")]
	public long ItemRewardID3_3;
	
    [Config(Name = "step_3_reward_value_3")]
	public long ItemRewardValue3_3;
	
    [Config(Name = "step_3_reward_4")]
	public long ItemRewardID3_4;
	
    [Config(Name = "step_3_reward_value_4")]
	public long ItemRewardValue3_4;
	
    [Config(Name = "step_3_reward_5")]
	public long ItemRewardID3_5;
	
    [Config(Name = "step_3_reward_value_5")]
	public long ItemRewardValue3_5;
}
