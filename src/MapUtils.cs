using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers of the world map: which kingdoms are pit worlds and which the player may look at, how
/// coordinates are written, which prefab stands for a city or alliance building, the prefab names
/// the map spawns, and the "kingdom_map" data section the server fills tiles with.
/// </summary>
public static class MapUtils
{
    public const string TILE_PREFAB_PATH = "Prefab/Tiles/";
    public const string BANNER_PREFAB_PATH = "Prefab/Kingdom/Banner/";

    /// <summary>
    /// City look by stronghold level: level 1 uses the first name, and levels past the end use the
    /// last.
    /// </summary>
    public static readonly string[] CityPrefabNames = new string[]
    {
        "tiles_city_l1",
        "tiles_city_l2",
        "tiles_city_l3",
        "tiles_city_l4",
        "tiles_city_l5",
        "tiles_city_l6",
    };

    /// <summary>
    /// Prefab of each alliance building, indexed by the building table's "type" column
    /// (AllianceBuildingInfo numbering).
    /// </summary>
    static readonly string[] AllianceBuildingPrefabNames = new string[]
    {
        "tiles_alliance_fortress",
        "tiles_alliance_tower",
        "tiles_alliance_warehouse",
        "tiles_alliance_farm",
        "tiles_alliance_sawmill",
        "tiles_alliance_mine",
        "tiles_alliance_house",
        "tiles_alliance_portal",
        "tiles_alliance_hospital",
        "tiles_alliance_altar",
        "tiles_alliance_valhalla",
    };

    /// <summary>
    /// Tile prefabs the map spawns by name besides the tileset and the city and alliance prefabs.
    /// </summary>
    static readonly string[] TilePrefabNames = new string[]
    {
        "tiles_blank", "tiles_unknown", "tiles_gve_camp", "tiles_digsite",
        "tiles_farm_l1_01", "tiles_lumber_l1_01", "tiles_mine_l1_01", "tiles_house_l1_01",
        "tiles_pit_mine", "tiles_pit_supper_mine", "tiles_enemycroop_camp",
        "MONSTER_TEST_0", "WORLD_BOSS",
    };

    static readonly string[] BannerPrefabNames = new string[]
    {
        "PVPCityBanner", "PVPResourceBanner", "PVPSupperPitMineBanner", "PVPCampBanner", "PVPEncounterBanner",
        "PVPFortressBanner", "PVPStoreHouseBanner", "PVPSuperMineBanner", "PVPPortalBanner", "PVPHospitalBanner",
        "PVPAvlhallaBanner", "PVPTempleBanner", "PVPKingdomBossBanner", "PVPWorldBossBanner", "PVPWonderBanner",
        "PVPWonderTowerBanner", "PVPDigsiteBanner", "PVPSpriteIndicator",
    };

    /// <summary>
    /// A kingdom id of the pit (abyss) worlds, whose range the login reply gives.
    /// </summary>
    public static bool IsPitWorld(long k)
    {
        if (!GameEngine.IsAvailable || GameEngine.Instance.PlayerData == null)
        {
            return false;
        }
        PlayerData player = GameEngine.Instance.PlayerData;
        return player.PitMaxWorldId > 0 && k >= player.PitMinWorldId && k <= player.PitMaxWorldId;
    }

    /// <summary>
    /// The map shows only the kingdom the player's city stands in (a pit world while the city is in
    /// the pit).
    /// </summary>
    public static bool CanGotoTarget(long k)
    {
        if (!GameEngine.IsAvailable || GameEngine.Instance.PlayerData == null)
        {
            return false;
        }
        DB.CityData city = GameEngine.Instance.PlayerData.playerCityData;
        if (city == null)
        {
            return false;
        }
        return city.cityLocation.K == k;
    }

    /// <summary>
    /// "K:1 X:2 Y:3"; a pit world is named instead of numbered.
    /// </summary>
    public static string GetCoordinateString(string k, string x, string y)
    {
        long kingdom;
        if (long.TryParse(k, out kingdom) && IsPitWorld(kingdom))
        {
            return string.Format("{0} X:{1} Y:{2}", Utils.XLAT("id_fire_kingdom"), x, y);
        }
        return string.Format("K:{0} X:{1} Y:{2}", k, x, y);
    }

    public static string GetCoordinateString(long k, long x, long y)
    {
        return GetCoordinateString(k.ToString(), x.ToString(), y.ToString());
    }

    public static string GetAllianceBuildingPrefab(int type)
    {
        if (type < 0 || type >= AllianceBuildingPrefabNames.Length)
        {
            return AllianceBuildingPrefabNames[0];
        }
        return AllianceBuildingPrefabNames[type];
    }

    public static string GetAllianceBuildingPrefab(AllianceBuildingInfo.Category category)
    {
        return GetAllianceBuildingPrefab((int)category);
    }

    /// <summary>
    /// A live copy of the prefab at the Resources path, or null when there is none.
    /// </summary>
    public static GameObject Instantiate(string path)
    {
        GameObject prefab = AssetManager.Instance.HandyLoad(path, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            D.warn("MapUtils.Instantiate: no prefab {0}", path);
            return null;
        }
        return Object.Instantiate(prefab);
    }

    /// <summary>
    /// Tells the prefab spawner where each prefab the map spawns by name lives: tiles (tileset,
    /// default assets, cities, alliance buildings, resources, monsters) and banners.
    /// </summary>
    public static void RegisterRouteMapping()
    {
        PrefabManagerEx spawner = PrefabManagerEx.Instance;
        for (int i = 0; i < TilePrefabNames.Length; i++)
        {
            spawner.AddRouteMapping(TilePrefabNames[i], TILE_PREFAB_PATH + TilePrefabNames[i]);
        }
        for (int i = 0; i < CityPrefabNames.Length; i++)
        {
            spawner.AddRouteMapping(CityPrefabNames[i], TILE_PREFAB_PATH + CityPrefabNames[i]);
        }
        for (int i = 0; i < AllianceBuildingPrefabNames.Length; i++)
        {
            spawner.AddRouteMapping(AllianceBuildingPrefabNames[i], TILE_PREFAB_PATH + AllianceBuildingPrefabNames[i]);
        }
        for (int i = 0; i < BannerPrefabNames.Length; i++)
        {
            spawner.AddRouteMapping(BannerPrefabNames[i], BANNER_PREFAB_PATH + BannerPrefabNames[i]);
        }
        RegisterMapRoutes(spawner, PVPMapData.MapData);
        RegisterMapRoutes(spawner, PitMapData.MapData);
    }

    static void RegisterMapRoutes(PrefabManagerEx spawner, StaticMapData mapData)
    {
        foreach (TileDefinition definition in mapData.Tileset.Values)
        {
            if (!string.IsNullOrEmpty(definition.PrefabName))
            {
                spawner.AddRouteMapping(definition.PrefabName, string.IsNullOrEmpty(definition.PrefabPath) ? TILE_PREFAB_PATH + definition.PrefabName : definition.PrefabPath);
            }
        }
        foreach (string name in mapData.DefaultAssets.Values)
        {
            if (!string.IsNullOrEmpty(name))
            {
                spawner.AddRouteMapping(name, TILE_PREFAB_PATH + name);
            }
        }
    }

    /// <summary>
    /// The "kingdom_map" set section: tiles of the loaded blocks, each a table with its "k", "x",
    /// "y" and the tile fields (owner_id, city_id, march_id, resource_type, resource_id, ...), as a
    /// list or a table of tables. Tiles outside the loaded blocks are skipped.
    /// </summary>
    public static void SetKingdomMap(object data)
    {
        foreach (Hashtable tileData in EnumerateTiles(data))
        {
            TileData tile = FindTile(tileData);
            if (tile != null)
            {
                tile.UpdateServerData(tileData);
            }
        }
    }

    /// <summary>
    /// The "kingdom_map" del section: the listed tiles lose what stood on them and go back to
    /// their terrain.
    /// </summary>
    public static void DeleteKingdomMap(object data)
    {
        foreach (Hashtable tileData in EnumerateTiles(data))
        {
            TileData tile = FindTile(tileData);
            if (tile == null)
            {
                continue;
            }
            Hashtable clear = new Hashtable();
            clear["owner_id"] = 0;
            clear["super_defend"] = 0;
            clear["ac_super_defend"] = 0;
            clear["city_id"] = -1;
            clear["march_id"] = 0;
            clear["resource_level"] = 0;
            clear["resource_amt"] = 0;
            clear["resource_id"] = 0;
            clear["magic_id"] = new Hashtable();
            tile.UpdateServerData(clear);
            tile.ResetToTerrain(true);
        }
    }

    static IEnumerable<Hashtable> EnumerateTiles(object data)
    {
        ArrayList list = data as ArrayList;
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                Hashtable item = list[i] as Hashtable;
                if (item != null)
                {
                    yield return item;
                }
            }
            yield break;
        }
        Hashtable table = data as Hashtable;
        if (table == null)
        {
            yield break;
        }
        if (table.ContainsKey("k") && table.ContainsKey("x") && table.ContainsKey("y"))
        {
            yield return table;
            yield break;
        }
        foreach (object value in table.Values)
        {
            Hashtable item = value as Hashtable;
            if (item != null)
            {
                yield return item;
            }
        }
    }

    static TileData FindTile(Hashtable tileData)
    {
        Coordinate location = new Coordinate();
        if (!location.Decode(tileData))
        {
            return null;
        }
        DynamicMapData mapData = IsPitWorld(location.K) ? PitMapData.MapData : PVPMapData.MapData;
        return mapData.GetTileAt(location);
    }
}
