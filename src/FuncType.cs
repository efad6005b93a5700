/// <summary>
/// Which event the pit reward list is shown for.
/// </summary>
public enum FuncType
{
    Pit,
    KingdomBoss
}
