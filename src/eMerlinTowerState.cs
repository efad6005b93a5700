/// <summary>
/// Names of the Merlin tower states as the city building compares them.
/// </summary>
public static class eMerlinTowerState
{
    public const MerlinTowerState Open = MerlinTowerState.Opened;
    public const MerlinTowerState Closed = MerlinTowerState.Unopened;
}
