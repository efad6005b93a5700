using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The map data of the kingdoms (the PVP world): one DynamicMapData shared by the map, the
/// marches and the screens. LoadKingdom takes the kingdom list the login reply carries under
/// "kingdom": { "count": highest kingdom id, "active": [ids of the kingdoms that exist] } (all ids
/// 1..count when "active" is missing). Initialize loads the tileset and sizes the world from it.
/// </summary>
public static class PVPMapData
{
    public const string TILESET_PATH = "Map/kingdom_tileset";
    public const string DEFAULT_ASSETS_PATH = "Map/kingdom_default_assets";
    public const string TERRAIN_PATH = "Map/Blocks/";
    public const string PREFAB_PATH = "Prefab/Tiles/";
    public const string KINGDOM_GROUND = "Prefab/Kingdom/KingdomGround";

    private static readonly DynamicMapData s_MapData = new DynamicMapData();
    private static long s_KingdomCount;
    private static readonly List<long> s_ActiveKingdoms = new List<long>();

    public static DynamicMapData MapData
    {
        get { return s_MapData; }
    }

    /// <summary>
    /// The highest kingdom id of the world.
    /// </summary>
    public static long KingdomCount
    {
        get { return s_KingdomCount; }
    }

    public static void LoadKingdom(Hashtable kingdom)
    {
        if (kingdom == null)
        {
            return;
        }

        s_KingdomCount = Utils.TryParseLong(kingdom, "count");
        s_ActiveKingdoms.Clear();
        ArrayList active = kingdom["active"] as ArrayList;
        if (active != null)
        {
            for (int i = 0; i < active.Count; i++)
            {
                long id;
                if (active[i] != null && long.TryParse(active[i].ToString(), out id) && id > 0 && !s_ActiveKingdoms.Contains(id))
                {
                    s_ActiveKingdoms.Add(id);
                    if (id > s_KingdomCount)
                    {
                        s_KingdomCount = id;
                    }
                }
            }
        }
        else
        {
            for (long id = 1; id <= s_KingdomCount; id++)
            {
                s_ActiveKingdoms.Add(id);
            }
        }
    }

    /// <summary>
    /// Loads the tileset and marks the active kingdoms. The player's own kingdom always counts as
    /// active, so the map opens even before any kingdom list has arrived.
    /// </summary>
    public static void Initialize()
    {
        long ownKingdom = OwnKingdom();
        if (ownKingdom > 0 && !MapUtils.IsPitWorld(ownKingdom) && !s_ActiveKingdoms.Contains(ownKingdom))
        {
            s_ActiveKingdoms.Add(ownKingdom);
        }
        long count = s_KingdomCount;
        for (int i = 0; i < s_ActiveKingdoms.Count; i++)
        {
            if (s_ActiveKingdoms[i] > count)
            {
                count = s_ActiveKingdoms[i];
            }
        }
        s_KingdomCount = count;

        Setup(s_MapData, TILESET_PATH, DEFAULT_ASSETS_PATH, PREFAB_PATH, TERRAIN_PATH, KINGDOM_GROUND, count, 0, s_ActiveKingdoms);
    }

    /// <summary>
    /// Shared by the kingdom and pit maps: loads the tileset into the map data and fills its
    /// active kingdom table, each kingdom placed on the helix by its id less the offset.
    /// </summary>
    internal static void Setup(DynamicMapData mapData, string tileset, string defaults, string prefabPath, string terrainPath,
        string ground, long kingdomCount, int kingdomOffset, IList<long> activeIds)
    {
        mapData.LoadTileSet(tileset, prefabPath, kingdomCount, kingdomOffset);
        mapData.LoadDefault(defaults);
        mapData.LoadAssetPath = terrainPath;
        mapData.KingdomGround = ground;

        mapData.ActiveKingdoms.Clear();
        for (int i = 0; i < activeIds.Count; i++)
        {
            long id = activeIds[i];
            if (id - kingdomOffset < 1)
            {
                continue;
            }
            WorldCoordinate place = HelixArrayCalaculater.GetCoordinate((int)(id - kingdomOffset));
            Vector2 origin = mapData.CalculateKingdomPixelOrigin(place.X, place.Y);
            mapData.ActiveKingdoms[id] = new ActiveKingdom((int)id, place.X, place.Y, origin);
        }
    }

    private static long OwnKingdom()
    {
        if (!GameEngine.IsAvailable || GameEngine.Instance.PlayerData == null)
        {
            return 0;
        }
        DB.CityData city = GameEngine.Instance.PlayerData.playerCityData;
        return city != null ? city.cityLocation.K : 0;
    }
}
