/// <summary>
/// Holds one research tier row: the alliance level it needs, a value for each of five donation
/// resources, and the donation, alliance experience, honor and fund rewards. Tier is a string here,
/// unlike the int tier field of AllianceTechInfo.
/// </summary>
public class AllianceTechTier
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "tier")]
	public string Tier;

	[Config(Name = "req_alliance_level")]
	public int ReqAllianceLevel;

	[Config(Name = "donate_wood_value")]
	public int Donate_Wood_Value;

	[Config(Name = "donate_food_value")]
	public int Donate_Food_Value;

	[Config(Name = "donate_ore_value")]
	public int Donate_Ore_Value;

	[Config(Name = "donate_silver_value")]
	public int Donate_Silver_Value;

	[Config(Name = "donate_gold_value")]
	public int Donate_Gold_Value;

	[Config(Name = "reward_donation_value")]
	public int Reward_Donation_Value;

	[Config(Name = "reward_alliance_exp_value")]
	public int Reward_EXP_Value;

	[Config(Name = "reward_honor_value")]
	public int Reward_Honor_Value;

	[Config(Name = "reward_fund_value")]
	public int Reward_Fund_Value;
}
