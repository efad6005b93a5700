/// <summary>
/// One hero hall category row with a priority; Name passes the raw name through Utils.XLAT on each
/// read.
/// </summary>
public class AllianceHeroHallCategoryInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "priority")]
	public int priority;

	[Config(Name = "name")]
	public string name;

	public string Name
	{
		get
		{
			return Utils.XLAT(name);
		}
	}
}
