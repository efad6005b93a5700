/// <summary>
/// Holds one row of alliance building settings: level requirement, durability values, area, tile
/// count, stored resource and gather rate, plus localization keys and an icon name. LocalName and
/// LocalDesc pass the name and description keys through the localizer on each read, and IconPath
/// returns the icon field unchanged.
/// </summary>
public class AllianceBuildingStaticInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "type")]
	public int type;

	[Config(Name = "req_alliance_lv")]
	public int ReqAllianceLev;

	[Config(Name = "init_durability")]
	public long InitDurability;

	[Config(Name = "max_durability")]
	public long MaxDurability;

	[Config(Name = "invalid_durability")]
	public int InvalidDurability;

	[Config(Name = "effective_area")]
	public int EffectiveArea;

	[Config(Name = "tile_number")]
	public int TileNumber;

	[Config(Name = "resource_type")]
	public string ResourceType;

	[Config(Name = "amount_stored")]
	public long AmountStored;

	[Config(Name = "gather_rate")]
	public float GatherRate;

	[Config(Name = "param_1")]
	public float Param1;

	[Config(Name = "init_ore")]
	public long InitOre;

	/// <summary>
	/// Starts as an empty string rather than null when nothing assigns it.
	/// </summary>
	[Config(Name = "name")]
	public string BuildName = string.Empty;

	[Config(Name = "description")]
	public string BuildDesc = string.Empty;

	[Config(Name = "icon")]
	public string Icon = string.Empty;

	public string LocalName
	{
		get
		{
			return I2.Loc.ScriptLocalization.Get(BuildName);
		}
	}

	public string LocalDesc
	{
		get
		{
			return I2.Loc.ScriptLocalization.Get(BuildDesc);
		}
	}

	public string IconPath
	{
		get
		{
			return this.Icon;
		}
	}
}
