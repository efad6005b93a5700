using System.Collections.Generic;

/// <summary>
/// The map data of the pit (abyss) worlds, whose kingdom ids run from the player's
/// PitMinWorldId to PitMaxWorldId; the first pit kingdom sits at the centre of its own helix.
/// </summary>
public static class PitMapData
{
    public const string TILESET_PATH = "Map/pit_tileset";
    public const string DEFAULT_ASSETS_PATH = "Map/kingdom_default_assets";
    public const string TERRAIN_PATH = "Map/Blocks/";
    public const string PREFAB_PATH = "Prefab/Tiles/";
    public const string KINGDOM_GROUND = "Prefab/Kingdom/PitGround";

    private static readonly DynamicMapData s_MapData = new DynamicMapData();

    public static DynamicMapData MapData
    {
        get { return s_MapData; }
    }

    public static void Initialize()
    {
        int min = 0;
        int max = 0;
        if (GameEngine.IsAvailable && GameEngine.Instance.PlayerData != null)
        {
            min = GameEngine.Instance.PlayerData.PitMinWorldId;
            max = GameEngine.Instance.PlayerData.PitMaxWorldId;
        }
        List<long> ids = new List<long>();
        if (min > 0 && max >= min)
        {
            for (long id = min; id <= max; id++)
            {
                ids.Add(id);
            }
        }
        int offset = min > 0 ? min - 1 : 0;
        PVPMapData.Setup(s_MapData, TILESET_PATH, DEFAULT_ASSETS_PATH, PREFAB_PATH, TERRAIN_PATH, KINGDOM_GROUND, max, offset, ids);
    }
}
