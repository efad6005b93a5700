/// <summary>
/// State of a Merlin trials level monster for the player.
/// </summary>
public enum MerlinMonsterStatus
{
    locked,
    can_attack,
    defeated,
}
