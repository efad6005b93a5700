/*
 * Holds one alliance boss rank reward row: the rank it applies to, ratios for fund and honor, and
 * seven reward ratios. GetRewardRatioDic exposes the reward ratios by zero-based slot index.
 */
using System.Collections.Generic;

//	id	rank	fund_ratio	honor_ratio	reward_ratio_1	reward_ratio_2	reward_ratio_3	reward_ratio_4	reward_ratio_5	reward_ratio_6	reward_ratio_7
public class AllianceBossRankRewardInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	
	[Config(Name = "rank")]
	public int rank;
	
	[Config(Name = "fund_ratio")]
	public float fundRatio;
	
	[Config(Name = "honor_ratio")]
	public float honorRatio;

	[Config(Name = "reward_ratio_1")]
	public float rewardRatio1;
	
	[Config(Name = "reward_ratio_2")]
	public float rewardRatio2;
	
	[Config(Name = "reward_ratio_3")]
	public float rewardRatio3;
	
	[Config(Name = "reward_ratio_4")]
	public float rewardRatio4;
	
	[Config(Name = "reward_ratio_5")]
	public float rewardRatio5;
	
	[Config(Name = "reward_ratio_6")]
	public float rewardRatio6;
	
	[Config(Name = "reward_ratio_7")]
	public float rewardRatio7;

    private Dictionary<int, float> rewardRatioDic = new Dictionary<int, float>(); 
    public Dictionary<int, float> GetRewardRatioDic()
    {
        // A non-empty dictionary means it was filled before, so later calls return the same
        // instance and never re-add keys, which would throw on duplicates.
        if (rewardRatioDic.Count > 0)
        {
            return rewardRatioDic;
        }

        // Key 0 holds rewardRatio1 and key 6 holds rewardRatio7, matching the slot order of
        // AllianceBossInfo.AllRewards.
        rewardRatioDic.Add(0, rewardRatio1);
        rewardRatioDic.Add(1, rewardRatio2);
        rewardRatioDic.Add(2, rewardRatio3);
        rewardRatioDic.Add(3, rewardRatio4);
        rewardRatioDic.Add(4, rewardRatio5);
        rewardRatioDic.Add(5, rewardRatio6);
        rewardRatioDic.Add(6, rewardRatio7);

        return rewardRatioDic;
    }
}
