/// <summary>
/// One smelter row linking a disband item id and a category to a valor coin reward value.
/// </summary>
public class AllianceHeroHallSmelterInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "category_id")]
	public long categoryId;

	[Config(Name = "disband_item")]
	public long disbandItemId;

	[Config(Name = "reward_valor_coin_price_value")]
	public int rewardValorCoinPriceValue;
}
