/// <summary>
/// Holds one table row that pairs a scroll chip id with a scroll id and an integer chance.
/// </summary>
public class ConfigEquipmentScrollCombineInfo
{
	public long internalId;
	[Config(Name = "id")]
	//ID
	public string ID;

	[Config(Name = "scroll_chip_id")]
	public long scrollChipID;

	[Config(Name = "scroll_id")]
	public long scrollID;

	[Config(Name = "chance")]

	public int chance;
}
