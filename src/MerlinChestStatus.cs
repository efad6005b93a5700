/// <summary>
/// State of a Merlin trials level chest.
/// </summary>
public enum MerlinChestStatus
{
    not_ready,
    can_claim,
    claimed,
}
