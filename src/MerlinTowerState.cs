/// <summary>
/// Whether the Merlin tower is open to the player (stronghold level high enough).
/// </summary>
public enum MerlinTowerState
{
    Unopened,
    Opened,
}
