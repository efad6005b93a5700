/// <summary>
/// Where a scout report being shown comes from: the player's own mail or a report someone shared.
/// </summary>
public enum FromType
{
    Mail,
    Share
}
