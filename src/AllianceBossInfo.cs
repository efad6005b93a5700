/*
 * Holds one alliance boss row: stage, name, image, level, round limit, fund and honor, ten unit
 * id/count slots and seven reward id/value slots. Derived properties sum the unit counts, pair the
 * reward slots into a cached list, and build texture paths from the image name and the stage.
 * ConfigAllianceBoss loads these rows and keeps them in a list sorted by internalId.
 */
using System.Collections.Generic;

//	id	stage	name	image	boss_level	max_round	fund	honor	unit_id_1	unit_value_1	unit_id_2	unit_value_2	unit_id_3	unit_value_3	unit_id_4	unit_value_4	unit_id_5	unit_value_5	unit_id_6	unit_value_6	unit_id_7	unit_value_7	unit_id_8	unit_value_8	unit_id_9	unit_value_9	unit_id_10	unit_value_10	reward_id_1	reward_value_1	reward_id_2	reward_value_2	reward_id_3	reward_value_3	reward_id_4	reward_value_4	reward_id_5	reward_value_5	reward_id_6	reward_value_6	reward_id_7	reward_value_7
public class AllianceBossInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	
	[Config(Name = "stage")]
	public int stage;
	
	[Config(Name = "name")]
	public string name;
	
	[Config(Name = "image")]
	public string image;
	
	[Config(Name = "boss_level")]
	public int bossLevel;
	
	[Config(Name = "max_round")]
	public int maxRound;
	
	[Config(Name = "fund")]
	public long fund;
	
	[Config(Name = "honor")]
	public long honor;
	
	/// <summary>
	/// Unit slots come as id/count pairs; TroopCount adds only the counts, so unit ids do not
	/// affect it.
	/// </summary>
	[Config(Name = "unit_id_1")]
	public string unitId1;
	
	[Config(Name = "unit_value_1")]
	public int unitValue1;
	
	[Config(Name = "unit_id_2")]
	public string unitId2;
	
	[Config(Name = "unit_value_2")]
	public int unitValue2;
	
	[Config(Name = "unit_id_3")]
	public string unitId3;
	
	[Config(Name = "unit_value_3")]
	public int unitValue3;
	
	[Config(Name = "unit_id_4")]
	public string unitId4;
	
	[Config(Name = "unit_value_4")]
	public int unitValue4;
	
	[Config(Name = "unit_id_5")]
	public string unitId5;
	
	[Config(Name = "unit_value_5")]
	public int unitValue5;
	
	[Config(Name = "unit_id_6")]
	public string unitId6;
	
	[Config(Name = "unit_value_6")]
	public int unitValue6;
	
	[Config(Name = "unit_id_7")]
	public string unitId7;
	
	[Config(Name = "unit_value_7")]
	public int unitValue7;
	
	[Config(Name = "unit_id_8")]
	public string unitId8;
	
	[Config(Name = "unit_value_8")]
	public int unitValue8;
	
	[Config(Name = "unit_id_9")]
	public string unitId9;
	
	[Config(Name = "unit_value_9")]
	public int unitValue9;
	
	[Config(Name = "unit_id_10")]
	public string unitId10;
	
	[Config(Name = "unit_value_10")]
	public int unitValue10;
	
	[Config(Name = "reward_id_1")]
	public long rewardId1;
	
	[Config(Name = "reward_value_1")]
	public int rewardValue1;
	
	[Config(Name = "reward_id_2")]
	public long rewardId2;
	
	[Config(Name = "reward_value_2")]
	public int rewardValue2;
	
	[Config(Name = "reward_id_3")]
	public long rewardId3;
	
	[Config(Name = "reward_value_3")]
	public int rewardValue3;
	
	[Config(Name = "reward_id_4")]
	public long rewardId4;
	
	[Config(Name = "reward_value_4")]
	public int rewardValue4;
	
	[Config(Name = "reward_id_5")]
	public long rewardId5;
	
	[Config(Name = "reward_value_5")]
	public int rewardValue5;
	
	[Config(Name = "reward_id_6")]
	public long rewardId6;
	
	[Config(Name = "reward_value_6")]
	public int rewardValue6;
	
	[Config(Name = "reward_id_7")]
	public long rewardId7;
	
	[Config(Name = "reward_value_7")]
	public int rewardValue7;

    public int TroopCount
    {
        get 
        {
            // Sums all ten count slots, with empty slots counting as 0; counts of 100 and 50 plus
            // eight zeros give 150.
            return unitValue1 + unitValue2 + unitValue3 + unitValue4 + unitValue5 + unitValue6 + unitValue7 + unitValue8 + unitValue9 + unitValue10;
        }
    }

	/// <summary>
	/// Built on the first read of AllRewards and reused afterwards, so later changes to the reward
	/// fields are not reflected.
	/// </summary>
	protected List<Reward.RewardsValuePair> _AllRewards;
	public List<Reward.RewardsValuePair> AllRewards
	{
		get{
			if (this._AllRewards == null) {
				this._AllRewards = new List<Reward.RewardsValuePair> ();
				// Slot i of both arrays forms one pair, so the list always has seven entries in
				// slot order, including slots whose id and value are zero; index 0 is reward_id_1.
				long[] rewardIdArray = new long[]{rewardId1,rewardId2,rewardId3,rewardId4,rewardId5,rewardId6,rewardId7};
				int[] rewardValueArray = new int[]{rewardValue1,rewardValue2,rewardValue3,rewardValue4,rewardValue5,rewardValue6,rewardValue7};
				for (int i = 0; i < rewardIdArray.Length; i++) {
					this._AllRewards.Add (new Reward.RewardsValuePair (rewardIdArray [i], rewardValueArray [i]));
				}
			}
			return this._AllRewards;
		}
	}

	public string ImagePath
	{
		get{
			// The image column is appended as is after the folder; image "boss_a" gives
			// "Texture/AllianceBoss/boss_a".
			return string.Format("Texture/AllianceBoss/{0}",image);
		}
	}

	public string StageImagePath
	{
		get{
			// Stage is shifted by one and written after a literal 0: stage 0 gives
			// alliance_boss_flag_01 and stage 2 gives alliance_boss_flag_03.
			return string.Format("Texture/AllianceBoss/alliance_boss_flag_0{0}",stage+1);
		}
	}
}
