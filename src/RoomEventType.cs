/// <summary>
/// What a dragon knight dungeon room asks of the player when entered.
/// </summary>
public enum RoomEventType
{
    None,
    EmptyEvent,
    BattleEvent,
    PVPEvent,
    ArenaEvent,
    RaidChestEvent,
    OpenChestEvent,
    BuffEvent,
}
