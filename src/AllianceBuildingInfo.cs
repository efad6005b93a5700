/// <summary>
/// Kinds of alliance buildings, numbered as the "type" column of the alliance building table
/// (AllianceBuildingStaticInfo.type).
/// </summary>
public static class AllianceBuildingInfo
{
    /// <summary>
    /// Building kinds as the map tiles name them.
    /// </summary>
    public enum Type
    {
        WAREHOUSE = 2,
        PORTAL = 7,
        HOSPITAL = 8,
        FALLENKNIGHT = 9,
        VALHALLA_KING_BUILDING = 10,
    }

    /// <summary>
    /// Building kinds as the placement modes name them.
    /// </summary>
    public enum Category
    {
        FORTRESS = 0,
        STOREHOUSE = 2,
        FARM = 3,
        SAWMILL = 4,
        MINE = 5,
        HOUSE = 6,
        PORTAL = 7,
        HOSPITAL = 8,
        ALTAR = 9,
        VALHALLA = 10,
    }
}
