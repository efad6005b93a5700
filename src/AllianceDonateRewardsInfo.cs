/// <summary>
/// Holds one donation reward row: a Costs value read by a custom parser, honor and fund amounts,
/// and a Reward holding the item rewards.
/// </summary>
public class AllianceDonateRewardsInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "Costs", CustomParse = true, CustomType = typeof(Costs))]
	public Costs cost;

	[Config(Name = "honor")]
	public long honor;

	[Config(Name = "fund")]
	public long fund;

	[Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
	public Reward Rewards;
}
