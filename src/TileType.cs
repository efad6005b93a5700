/// <summary>
/// Kind of a world-map tile. The server sends it as the tile's "resource_type" number and the
/// tileset file as "TILE_TYPE", so the values are fixed: 9 is a monster (encounter) and 15 an
/// event boss camp, as the quick search reads them. Every type from Wonder on takes its prefab
/// from the map's default asset table, so Wonder and WonderTower stay last.
/// </summary>
public enum TileType
{
    None = 0,
    City = 1,
    Camp = 2,
    Resource1 = 3,
    Resource2 = 4,
    Resource3 = 5,
    Resource4 = 6,
    Terrain = 7,
    StaticTerrain = 8,
    Encounter = 9,
    Mountain = 10,
    Water = 11,
    WonderTree = 12,
    Digsite = 13,
    PitMine = 14,
    GveCamp = 15,
    AllianceFortress = 16,
    AllianceWarehouse = 17,
    AllianceSuperMine = 18,
    AlliancePortal = 19,
    AllianceHospital = 20,
    AllianceValhalla = 21,
    AllianceTemple = 22,
    WorldBoss = 23,
    KingdomBoss = 24,
    EventVisitNPC = 25,
    Wonder = 26,
    WonderTower = 27
}
