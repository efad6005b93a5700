/// <summary>
/// What the teleport highlight on the world map is placing: the player's city (by the way the
/// move is paid or allowed) or an alliance building or event boss.
/// </summary>
public enum TeleportMode
{
    ADVANCE_TELEPORT,
    ADVANCE_PIT_TELEPORT,
    BEGINNER_TELEPORT,
    WORLD_TELEPORT,
    ALLIANCE_TELEPORT,
    FORTRESS_TELEPORT,
    KINGDOM_TELEPORT_BACK,
    ENTER_PIT_TELEPORT,
    LEAVE_PIT_TELEPORT,
    ALLIANCE_WAR_ENTER_TELEPORT,
    ALLIANCE_WAR_TELEPORT,
    ALLIANCE_WAR_BACK_TELEPORT,
    PLACE_FORTRESS,
    PLACE_WAREHOUSE,
    PLACE_FARM,
    PLACE_SAWMILL,
    PLACE_MINE,
    PLACE_HOUSE,
    PLACE_PORTAL,
    PLACE_HOSPITAL,
    PLACE_DRAGON_ALTAR,
    PLACE_VALHALLA,
    PLACE_WORLD_BOSS
}
