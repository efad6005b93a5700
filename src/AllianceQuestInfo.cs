/// <summary>
/// Holds one alliance quest row: stronghold level and chance, four resource payouts, one item
/// reward with its amount, alliance and player experience, honor, fund and a duration. Name looks
/// up the key formed by ID plus "_name", and Desc translates the Description key.
/// </summary>
public class AllianceQuestInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "stronghold_level")]
	public int Stronghold_Level;

	[Config(Name = "chance")]
	public float Chance;

	[Config(Name = "description")]
	public string Description;

	[Config(Name = "image")]
	public string Image;

	[Config(Name = "food_payout")]
	public int Food_Payout;

	[Config(Name = "wood_payout")]
	public int Wood_Payout;

	[Config(Name = "ore_payout")]
	public int Ore_Payout;

	[Config(Name = "silver_payout")]
	public int Silver_Payout;

	[Config(Name = "reward_id_1")]
	public long Reward_ID_1;

	[Config(Name = "reward_value_1")]
	public int Reward_Value_1;

	[Config(Name = "alliance_xp")]
	public int Alliance_XP;

	/// <summary>
	/// Read from the player_xp column even though the field is named Hero_XP.
	/// </summary>
	[Config(Name = "player_xp")]
	public int Hero_XP;

	[Config(Name = "honor")]
	public int Alliance_Honor;

	[Config(Name = "fund")]
	public int Alliance_Fund;

	[Config(Name = "duration_time")]
	public int Duration_Time;

	public string Name
	{
		get
		{
			return I2.Loc.ScriptLocalization.Get(ID + "_name");
		}
	}

	public string Desc
	{
		get
		{
			return I2.Loc.ScriptLocalization.Get(Description);
		}
	}
}
