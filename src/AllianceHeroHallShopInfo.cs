/// <summary>
/// One hero hall shop row: the item it offers, its category, the alliance level it needs, and its
/// sacrifice crystal and valor coin prices.
/// </summary>
public class AllianceHeroHallShopInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "category_id")]
	public long categoryId;

	[Config(Name = "itemid")]
	public long itemId;

	[Config(Name = "alliance_lv")]
	public int allianceLv;

	[Config(Name = "sacrifice_crystal_price")]
	public int sacrificeCrystalPrice;

	[Config(Name = "valor_coin_price")]
	public int valorCoinPrice;
}
