/// <summary>
/// The equipment bags the server keeps apart: the lord's (hero) bag and the dragon knight's bag.
/// </summary>
public enum BagType
{
	None,
	Hero,
	DragonKnight
}
