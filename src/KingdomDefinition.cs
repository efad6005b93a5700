/// <summary>
/// One realm's id and its already-localized name.
/// </summary>
public class KingdomDefinition
{
	/// <summary>
	/// internal id, key for the base.
	/// </summary>
	public long internalId;
	public string ID;
	public string Name;

	public KingdomDefinition() { }
}
