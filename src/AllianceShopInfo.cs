/// <summary>
/// Holds one alliance shop row priced in fund and honor. The display name and description are not
/// stored here; on each read they are taken from the item table entry for ItemId.
/// </summary>
public class AllianceShopInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "itemid")]
	public long ItemId;

	[Config(Name = "allianceLv")]
	public int AllianceLevel;

	[Config(Name = "fund_price")]
	public int FundPrice;

	[Config(Name = "honor_price")]
	public int HonorPrice;

	[Config(Name = "image")]
	public string ImageIcon;

	public string ImageIconPath
	{
		get
		{
			return "Texture/ItemIcons/" + ImageIcon;
		}
	}

	public string Name
	{
		get
		{
			ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(ItemId);
			return item.LocName;
		}
	}

	public string Description
	{
		get
		{
			ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(ItemId);
			return item.LocDescription;
		}
	}
}
