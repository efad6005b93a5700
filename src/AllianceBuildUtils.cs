/*
 * Static helpers that answer questions about an alliance's buildings for screens and map tiles.
 * They say whether a building is placed, locked, frozen or closed, what it is called and where it
 * is, how durable it is at this moment, which marches are stationed there and how many troops they
 * hold. Static settings come from ConfigManager.inst.DB_AllianceBuildings, keyed by a building
 * config id. Live state comes from the DBManager tables or from the TileData at a map coordinate,
 * and marches come from DB_March. Durability and remaining times are not taken as stored but
 * extrapolated to NetServerTime.inst.ServerTimestamp. The Load methods send a request through
 * RequestManager and write capacities back into the building data before they invoke the callback,
 * so those values should be read inside that callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UnityEngine;


/// <summary>
/// Every member is static, and the only state the class holds is the icon table below; everything
/// else is read from the config and DB tables on each call, so results always reflect the latest
/// server data that has been loaded.
/// </summary>
public class AllianceBuildUtils
{

    /// <summary>
    /// Maps an alliance building type number to the texture path of its map tile icon, read by
    /// GetIconPathByAllianceBuildingType. The keys are the int values callers pass in, so a new
    /// building type needs its own entry here before it can get an icon.
    /// </summary>
    private static Dictionary<int, string> allIconpath = new Dictionary<int, string>()
    {
        { 0, "Texture/Alliance/tiles_alliance_fortress"},
        { 1, "Texture/Alliance/tiles_alliance_turret"},
        { 2, "Texture/Alliance/tiles_alliance_storehouse"},
        { 3, "Texture/Alliance/tiles_alliance_farm"},
        { 4, "Texture/Alliance/tiles_alliance_sawmill"},
        { 5, "Texture/Alliance/tiles_alliance_mine"},
        { 6, "Texture/Alliance/tiles_alliance_house"},
        { 7, "Texture/Alliance/tiles_alliance_portal"},
        { 8, "Texture/Alliance/tiles_alliance_hospital"},
        { 9, "Texture/Alliance/tiles_alliance_dragon_altar"},
        { 10, "Texture/Alliance/tiles_alliance_valhalla"}
    };

    /// <summary>
    /// Returns true only for a warehouse or a hospital whose record for the player's alliance has a
    /// nonzero ClearAway flag. Every other building type, an unknown config id and a missing record
    /// all give false.
    /// </summary>
    public static bool CheckIsClearAwway(long buildingConfigId)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (info != null)
        {
            // The config's numeric type picks which DB table holds the live record; both tables
            // here are searched by config id within the player's own alliance.
            switch ((Building_Type)info.type)
            {
                case Building_Type.Warehouse:

                    AllianceWareHouseData data = DB.DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(buildingConfigId);
                    // CheckBuildIsPlace reads the same flag the other way round: a warehouse with
                    // ClearAway set counts as not placed, and GetWarehouseStateDesc reports it as
                    // already closed.
                    return data != null && data.ClearAway != 0;

                case Building_Type.Hospital:
                    AllianceHospitalData HospitalData = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(buildingConfigId);
                    return HospitalData != null && HospitalData.ClearAway != 0;
            }
        }

        return false;
    }

#region 联盟建筑
    /// <summary>
    /// 获得多圆块配置地块
    /// </summary>
    public static bool GetMultiTileLocations(int startX, int startY, int xSize, int ySize, int xGridSize, int yGridSize, out List<WorldCoordinate> locations)
    {
        // locations is assigned before any check, so when a tile falls outside the grid the caller
        // gets back a partial list together with false, never a null list.
        locations = new List<WorldCoordinate>();

        // Each outer step moves the start diagonally by x on both axes, and the inner loop walks
        // ySize-1 more tiles by x-1, y+1. For startX 5, startY 5, xSize 2 and ySize 2 the tiles
        // are (5,5), (4,6), (6,6), (5,7).
        for (int x = 0; x < xSize; x++)
        {
            int xCord = startX + x;
            int yCord = startY + x;
            // Any coordinate outside 0..xGridSize-1 or 0..yGridSize-1 rejects the whole footprint
            // at once, so a building partly off the map is never reported as placeable.
            if (xCord >= xGridSize || yCord >= yGridSize || xCord < 0 || yCord < 0)
            {
                return false;
            }

            locations.Add(new WorldCoordinate(xCord, yCord));

            // The inner loop starts at 1 because the first tile of this row was already added
            // above; ySize of 1 or less adds nothing more per row.
            for (int i = 1; i < ySize; i++)
            {
                xCord -= 1;
                yCord += 1;
                if (xCord >= xGridSize || yCord >= yGridSize || xCord < 0 || yCord < 0)
                {
                    return false;
                }
                locations.Add(new WorldCoordinate(xCord, yCord));
            }
        }

        // An xSize of 0 or less adds no tiles and so returns false; with xSize 1 and ySize 1 the
        // result is the single start tile.
        return locations.Count > 0;
    }

    /// <summary>
    /// 获得名字
    /// </summary>
    public static string GetFortressName(long fortressId)
    {
        // The fallback name is the localized name of the first configured fortress building. The
        // loop breaks after one item, so only buildingInfos[0] is used, and an empty list leaves
        // the name empty.
        string name = string.Empty;
        List<AllianceBuildingStaticInfo> buildingInfos = ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings((int)Building_Type.Fortress);
        for (int i = 0; i < buildingInfos.Count; i++)
        {
            AllianceBuildingStaticInfo buildingInfo = buildingInfos[i];
            name = buildingInfo.LocalName;
            break;
        }
        // A non-empty custom Name on the fortress record overrides the config name; fortressId
        // must refer to a record that is present in DB_AllianceFortress.
        AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.Get(fortressId);
        if (!string.IsNullOrEmpty(data.Name))
        {
            name = data.Name;
        }

        return name;
    }

    /// <summary>
    /// 龙坛名字
    /// </summary>
    /// <returns>The alliance temple name.</returns>
    /// <param name="fortressId">Fortress identifier.</param>
    public static string GetAllianceTempleName(long fortressId)
    {
        // Same rule as GetFortressName, applied to the dragon altar: the first configured Dragon
        // building supplies the localized fallback name.
        string name = string.Empty;
        List<AllianceBuildingStaticInfo> buildingInfos = ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings((int)Building_Type.Dragon);
        for (int i = 0; i < buildingInfos.Count; i++)
        {
            AllianceBuildingStaticInfo buildingInfo = buildingInfos[i];
            name = buildingInfo.LocalName;
            break;
        }
        // A non-empty Name on the temple record wins; fortressId here is a temple id and must
        // exist in DB_AllianceTemple.
        AllianceTempleData data = DB.DBManager.inst.DB_AllianceTemple.Get(fortressId);
        if (!string.IsNullOrEmpty(data.Name))
        {
            name = data.Name;
        }

        return name;
    }

    /// <summary>
    /// Reads the benefit from whatever fortress the player's city currently stands in, found
    /// through in_fortress_id. It does not check which alliance owns that fortress or whether it is
    /// complete; the string overload below adds both checks.
    /// </summary>
    public static float GetMyAllianceBenefit(int benefitInternalID)
    {
        float retValue = 0;
        long fortressID = PlayerData.inst.playerCityData.in_fortress_id;
        AllianceFortressData data = DBManager.inst.DB_AllianceFortress.Get(fortressID);
        if (data != null)
        {
            // TryGetValue leaves retValue at 0 when the benefit id is absent, so a missing benefit
            // and a missing fortress both read as 0.
            data.Benefits.TryGetValue(benefitInternalID, out retValue);
        }
        return retValue;
    }

    public static long GetFortressOwner(long fortressId)
    {
        // The owner is taken to be the uid whose stationed march id is smallest. mixValue starts
        // at int.MaxValue, so the first id below that is accepted, and an empty Troops returns 0.
        // For Troops {11: 900, 22: 450} the result is 22.
        long mixValue = int.MaxValue;
        long userId = 0;
        AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.Get(fortressId);

        foreach (var uid in data.Troops.Keys)
        {
            var troopId = data.Troops[uid];
            // The comparison is strict, so if two uids had the same march id the one seen first in
            // dictionary order would be kept.
            if (mixValue > troopId)
            {
                mixValue = troopId;
                userId = uid;
            }
        }
        return userId;
    }

    /// <summary>
    /// Same smallest-march-id rule as GetFortressOwner, applied to the temple record; fortressId
    /// must exist in DB_AllianceTemple.
    /// </summary>
    public static long GetDragonAltarOwner(long fortressId)
    {
        long mixValue = int.MaxValue;
        long userId = 0;
        AllianceTempleData data = DB.DBManager.inst.DB_AllianceTemple.Get(fortressId);

        foreach (var uid in data.Troops.Keys)
        {
            var troopId = data.Troops[uid];
            if (mixValue > troopId)
            {
                mixValue = troopId;
                userId = uid;
            }
        }
        return userId;
    }

    // 龙坛，获得正常部队列表
    public static List<MarchData> GetMarchsByAllianceTempID(long fortressId)
    {
        // Collects the MarchData of each march stationed at the temple in Troops dictionary order.
        // Ids with no march record are dropped, and so are rally_attack marches, the same filter
        // IsValidateMarch applies.
        List<MarchData> retList = new List<MarchData>();

        AllianceTempleData data = DB.DBManager.inst.DB_AllianceTemple.Get(fortressId);

        foreach (var troopId in data.Troops.Values)
        {

            MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopId);
            if (singleTroop == null)
                continue;
            // rally_attack marches are kept out of this list, so rallies aimed at the temple are
            // not shown among its garrison.
            if (singleTroop.type == MarchData.MarchType.rally_attack)
                continue;

            retList.Add(singleTroop);
        }

        return retList;
    }


    /// <summary>
    /// Fortress counterpart of GetMarchsByAllianceTempID with the same filtering; fortressId must
    /// exist in DB_AllianceFortress.
    /// </summary>
    public static List<MarchData> GetMarchsByFortressID(long fortressId)
    {
        List<MarchData> retList = new List<MarchData>();

        AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.Get(fortressId);

        foreach (var troopId in data.Troops.Values)
        {

            MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopId);
            if (singleTroop == null)
                continue;
            if (singleTroop.type == MarchData.MarchType.rally_attack)
                continue;

            retList.Add(singleTroop);
        }

        return retList;
    }

    /// <summary>
    /// Resolves the string benefit id to its numeric InternalID, then reads that benefit from the
    /// fortress the city stands in. A player with no alliance (allianceId 0 or less) gets 0 at
    /// once, before any lookup.
    /// </summary>
    public static float GetMyAllianceBenefit(string benefitID)
    {
        if (PlayerData.inst.allianceId <= 0)
        {
            return 0;
        }
        float resultValue = 0;
        long fortressID = PlayerData.inst.playerCityData.in_fortress_id;
        long benefitInternalID = 0;
        // An unknown property leaves benefitInternalID at its initial value, so the benefit lookup
        // below simply finds nothing and the result stays 0.
        PropertyDefinition property = ConfigManager.inst.DB_Properties[benefitID];
        if (property != null)
        {
            benefitInternalID = property.InternalID;
        }
        AllianceFortressData data = DBManager.inst.DB_AllianceFortress.Get(fortressID);
        // The benefit only counts when the fortress belongs to the player's own alliance and
        // IsComplete; a fortress still under construction or held by another alliance contributes
        // 0.
        if (data != null && data.allianceId == PlayerData.inst.allianceId && data.IsComplete)
        {
            data.Benefits.TryGetValue(benefitInternalID, out resultValue);
        }
        
        return resultValue;
    }

    /// <summary>
    /// True when the player's city sits inside a completed fortress owned by a different alliance.
    /// BurningSpeedInSecond uses it to raise resource consumption.
    /// </summary>
    public static bool InOtherAllianceFortressZone
    {
        get
        {
            long fortressId = PlayerData.inst.playerCityData.in_fortress_id;
            // An in_fortress_id of 0 means the city is in no fortress zone at all.
            if (fortressId == 0)
            {
                return false;
            }
            DB.AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.Get(fortressId);
            if (data != null)
            {
                return data.allianceId != PlayerData.inst.allianceId && data.IsComplete;
            }
            // A nonzero fortress id whose record is not loaded is treated as being in another
            // alliance's zone, so the higher burning rate applies until the data arrives.
            return true;
        }
    }

    /// <summary>
    /// 计算资源消耗速度，受burning_speed_percent影响
    /// </summary>
    public static double BurningSpeedInSecond
    {
        get
        {
            // burning_speed must exist in the game config; burning_speed_percent may be missing,
            // and then it adds nothing to the rate.
            GameConfigInfo burningSpeedConfig = ConfigManager.inst.DB_GameConfig.GetData("burning_speed");
            GameConfigInfo burningSpeedConfigPercent = ConfigManager.inst.DB_GameConfig.GetData("burning_speed_percent");
            double burningRatio = burningSpeedConfigPercent != null ? burningSpeedConfigPercent.Value : 0;

            // The percent only applies inside another alliance's completed fortress zone. With
            // burning_speed 120 and percent 0.5 that gives 120 * 1.5 = 180 there and 120
            // elsewhere; after the division by 60 that is 3 or 2.
            double speed = InOtherAllianceFortressZone ? burningSpeedConfig.ValueInt * (1 + burningRatio) : burningSpeedConfig.ValueInt;

            return speed / 60;
        }


    }

    /// <summary>
    /// Determines建筑能否新建地块上 whether this instance check build can buildinside the specified buildingConfigId.
    /// </summary>
    public static bool CheckBuildCanBuild(long buildingConfigId)
    {
        // A building can be placed only when the alliance level unlocks it and no live record of
        // it exists yet; a warehouse, hospital or Valhalla with ClearAway set counts as not placed
        // and so can be placed again.
        return !CheckBuildIsLock(buildingConfigId) && !CheckBuildIsPlace(buildingConfigId);
    }

    /// <summary>
    /// 建筑是否已经建造 Determines whether this instance check buildings is place the specified buildingConfigId.
    /// 针对联盟建筑
    /// </summary>
    public static bool CheckBuildIsPlace(long buildingConfigId)
    {
        // Looks up the alliance's live record in the table that matches the configured type; a
        // null record means the building is not placed.
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (info != null)
        {
            switch ((Building_Type)info.type)
            {
                case Building_Type.WatchTower:
                // Watch towers are kept in the fortress table, so both types share the same
                // lookup.
                case Building_Type.Fortress:
                    {
                        AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(buildingConfigId);
                        return data != null;
                    }
                case Building_Type.Warehouse:
                    AllianceWareHouseData wData = DB.DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(buildingConfigId);
                    // Warehouse, hospital and Valhalla also need ClearAway to be 0; a closed one
                    // reports false even though its record still exists.
                    return wData != null && wData.ClearAway == 0;
                case Building_Type.Farm:
                case Building_Type.Sawmill:
                case Building_Type.Mine:
                case Building_Type.SilverMine:
                    {
                        // Farm, sawmill, mine and silver mine all live in the super mine table and
                        // are found by config id.
                        AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(buildingConfigId);
                        return data != null;
                    }
                case Building_Type.Portal:
                    {
                        AlliancePortalData data = DB.DBManager.inst.DB_AlliancePortal.GetAlliancePortalDataByBuildingConfigId(buildingConfigId);
                        return data != null;
                    }
                case Building_Type.Hospital:
                    AllianceHospitalData hData = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(buildingConfigId);
                    return hData != null && hData.ClearAway == 0;
                case Building_Type.Valhalla:
                    AllianceValhallaData vData = DB.DBManager.inst.DB_AllianceValhalla.GetMyValhallaDataByBuildingConfigId(buildingConfigId);
                    return vData != null && vData.ClearAway == 0;
                case Building_Type.Dragon:
                    AllianceTempleData data2 = DB.DBManager.inst.DB_AllianceTemple.GetAllianceTempleDataByBuildingConfigId(buildingConfigId);
                    return data2 != null;
                default:
                    break;
            }
        }
        // Unknown config ids and types that are not listed above report not placed.
        return false;
    }

    /// <summary>
    /// 建筑是否第一次高于联盟等级 Determines whether this instance check build is lock the specified buildingConfigId.
    /// 针对联盟建筑
    /// </summary>
    public static bool CheckBuildIsLock(long buildingConfigId)
    {
        // ReqAllianceLev is a key into DB_Alliance_Level, and that record's Alliance_Level is what
        // gets compared. If it holds 3, an alliance at level 3 or above gets false (unlocked) and
        // one at level 2 gets true. Both lookups must resolve.
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        Alliance_LevelInfo levelInfo = ConfigManager.inst.DB_Alliance_Level.GetData(info.ReqAllianceLev);
        if (levelInfo.Alliance_Level <= PlayerData.inst.allianceData.allianceLevel)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// 检查联盟的矿是否是冻结状态 Checks the building is freeze.
    /// </summary>
    public static bool CheckBuildingIsFreeze(long buildingConfigId)
    {
        // Only resource mines and the hospital can report frozen, by comparing CurrentState with
        // their FREEZE state. Other types, unknown config ids and missing records give false.
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (info != null) 
        {
            switch ((Building_Type)info.type)
            {
                case Building_Type.Farm:
                case Building_Type.Sawmill:
                case Building_Type.Mine:
                case Building_Type.SilverMine:
                    {
                        AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(buildingConfigId);
                        if (data != null)
                        {
                            return data.CurrentState == AllianceSuperMineData.State.FREEZE;
                        }
                        break;
                    }
                case Building_Type.Hospital:
                    AllianceHospitalData hData = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(buildingConfigId);
                    if (hData != null)
                    {
                        return hData.CurrentState == AllianceHospitalData.State.FREEZE;
                    }
                    break;
            }
        }
        return false;
    }

    /// <summary>
    /// The march is only used for its ownerAllianceId. The result is true when the fortress has at
    /// least one stationed march and belongs to a different alliance than the march.
    /// </summary>
    public static bool HasEnemyTroop(MarchData marchData, AllianceFortressData afd)
    {
        if (afd == null)
        {
            return false;
        }
        // A null or empty Troops means nobody defends the fortress, so there is no enemy troop
        // whatever the owner.
        if (afd.Troops == null)
        {
            return false;
        }

        if (afd.Troops.Count == 0)
        {
            return false;
        }

        if (afd.allianceId != marchData.ownerAllianceId)
        {
            // A fortress whose State is "demolishing" is treated as having no enemy troop, even if
            // another alliance's marches are still listed in it.
            if (afd.State == "demolishing")
            {
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks TroopsSort rather than Troops, so the player counts as joined once their uid appears
    /// in the ordered list, compared against PlayerData.inst.uid.
    /// </summary>
    internal static bool HasJoin(AllianceFortressData afd)
    {
        foreach (var uid in afd.TroopsSort)
        {
            if (uid == PlayerData.inst.uid)
                return true;

        }

        return false;
    }

    /// <summary>
    /// Builds the list of march ids in TroopsSort order, so the slots follow that order. For
    /// TroopsSort [7, 3] and Troops {3: 50, 7: 80} the result is [80, 50].
    /// </summary>
    internal static List<long> GetSlotData(AllianceFortressData afd)
    {

        List<long> slotData = new List<long>();

        foreach (var uid in afd.TroopsSort)
        {
            // A uid listed in TroopsSort but missing from Troops is logged through D.error and
            // skipped rather than aborting the whole list.
            if (afd.Troops.ContainsKey(uid))
            {
                long troopID = afd.Troops[uid];
                MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);
                if (singleTroop == null)
                    continue;
                // Marches without a record and rally_attack marches take no slot, matching
                // IsValidateMarch.
                if (singleTroop.type == MarchData.MarchType.rally_attack)
                    continue;

                slotData.Add(troopID);
            }
            else
            {
                D.error("can't find troop");
            }

        }

        return slotData;
    }

    /// <summary>
    /// Same slot-list logic as GetSlotData, but the stationed marches are read from the TileData at
    /// cor for the given building type.
    /// </summary>
    internal static List<long> GetAllianceBuildingMarchData(TileType type, Coordinate cor)
    {

        List<long> slotData = new List<long>();
        Dictionary<long, long> dataTroops = new Dictionary<long, long>();

        List<long> dataTroopSort = new List<long>();
        // The tile's data object for the chosen type must be loaded. A type not listed in the
        // switch leaves both collections empty, so the result is empty.
        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        switch (type)
        {
            case TileType.AllianceFortress:
                dataTroops = tileData.FortressData.Troops;
                dataTroopSort = tileData.FortressData.TroopsSort;
                break;
            case TileType.AllianceWarehouse:
                dataTroops = tileData.WareHouseData.Troops;
                dataTroopSort = tileData.WareHouseData.TroopsSort;
                break;
            case TileType.AllianceSuperMine:
                dataTroops = tileData.SuperMineData.Troops;
                dataTroopSort = tileData.SuperMineData.TroopsSort;
                break;
            case TileType.AlliancePortal:
                dataTroops = tileData.PortalData.Troops;
                dataTroopSort = tileData.PortalData.TroopsSort;
                break;
            case TileType.AllianceHospital:
                dataTroops = tileData.HospitalData.Troops;
                dataTroopSort = tileData.HospitalData.TroopsSort;
                break;
            case TileType.AllianceValhalla:
                dataTroops = tileData.ValhallaData.Troops;
                // Valhalla keeps no TroopsSort, so null is set here on purpose to route it to the
                // unordered loop below.
                dataTroopSort = null;
                break;
            case TileType.AllianceTemple:
                dataTroops = tileData.TempleData.Troops;
                dataTroopSort = tileData.TempleData.TroopsSort;
                break;
        }

        if (dataTroopSort == null)
        {

            // Without an order list, ids come out in the Troops dictionary's enumeration order,
            // filtered the same way as the ordered branch.
            foreach (var troopId in dataTroops.Values)
            {
                MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopId);
                if (singleTroop == null)
                    continue;
                if (singleTroop.type == MarchData.MarchType.rally_attack)
                    continue;
                slotData.Add(troopId);
            }

        }
        else
        {
            // With an order list, each uid is resolved to its march id through dataTroops, so only
            // uids present in both collections produce a slot.
            foreach (var uid in dataTroopSort)
            {
                if (dataTroops.ContainsKey(uid))
                {
                    long troopID = dataTroops[uid];
                    MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);
                    if (singleTroop == null)
                        continue;
                    if (singleTroop.type == MarchData.MarchType.rally_attack)
                        continue;

                    slotData.Add(troopID);
                }
                else
                {
                    D.error("can't find troop");
                }
            }

        }

        return slotData;
    }


    /// <summary>
    /// Reads AcTroops, for fortress and temple tiles only, and lets the first march id that has a
    /// record decide: true if that march belongs to the player's alliance. Later marches are not
    /// looked at.
    /// </summary>
    internal static bool IsAllianceBuildingAcAttackByYou(TileType type, Coordinate cor)
    {
        List<long> slotData = new List<long>();
        Dictionary<long, long> dataTroops = new Dictionary<long, long>();
        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        switch (type)
        {
            case TileType.AllianceFortress:
                dataTroops = tileData.FortressData.AcTroops;
                break;
            case TileType.AllianceTemple:
                dataTroops = tileData.TempleData.AcTroops;
                break;
        }

        // An unlisted tile type keeps the empty dictionary created above, and a null AcTroops
        // skips the loop; both give false.
        if (dataTroops != null)
        {
            foreach (var troopId in dataTroops.Values)
            {
                MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopId);
                if (singleTroop != null)
                {
                    return singleTroop.ownerAllianceId == PlayerData.inst.allianceId;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the AcTroops march ids of a fortress or temple tile, skipping ids without a record
    /// and rally_attack marches. Other tile types, or a null AcTroops, give an empty list.
    /// </summary>
    internal static List<long> GetAllianceBuildingAcMarchData(TileType type, Coordinate cor)
    {

        List<long> slotData = new List<long>();
        Dictionary<long, long> dataTroops = new Dictionary<long, long>();

        List<long> dataTroopSort = new List<long>();
        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        switch (type)
        {
            case TileType.AllianceFortress:
                dataTroops = tileData.FortressData.AcTroops;
                break;
            case TileType.AllianceTemple:
                dataTroops = tileData.TempleData.AcTroops;
                break;
        }

        if (dataTroops == null) return slotData;

        if (dataTroopSort == null || dataTroopSort.Count <=0)
        {

            // The ids come out in AcTroops enumeration order, since AcTroops has no matching order
            // list.
            foreach (var troopId in dataTroops.Values)
            {
                MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopId);
                if (singleTroop == null)
                    continue;
                if (singleTroop.type == MarchData.MarchType.rally_attack)
                    continue;
                slotData.Add(troopId);
            }

        }
        else
        {
            foreach (var uid in dataTroopSort)
            {
                if (dataTroops.ContainsKey(uid))
                {
                    long troopID = dataTroops[uid];
                    MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);
                    if (singleTroop == null)
                        continue;
                    if (singleTroop.type == MarchData.MarchType.rally_attack)
                        continue;

                    slotData.Add(troopID);
                }
                else
                {
                    D.error("can't find troop");
                }
            }

        }

        return slotData;
    }

    /// <summary>
    /// Takes the ConfigId from the tile's data for the given type and returns the localized
    /// BuildName of that config. Null is returned when no config matches, which includes tile types
    /// not listed in the switch.
    /// </summary>
    internal static string GetAllianceBuildingName(TileType type, Coordinate cor)
    {

        long configId = 0;

        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        switch (type)
        {
            case TileType.AllianceFortress:
                configId = tileData.FortressData.ConfigId;
                break;
            case TileType.AllianceWarehouse:
                configId = tileData.WareHouseData.ConfigId;
                break;
            case TileType.AllianceSuperMine:
                configId = tileData.SuperMineData.ConfigId;
                break;
            case TileType.AlliancePortal:
                configId = tileData.PortalData.ConfigId;
                break;
            case TileType.AllianceHospital:
                configId = tileData.HospitalData.ConfigId;
                break;
            case TileType.AllianceValhalla:
                configId = tileData.ValhallaData.ConfigId;
                break;
            case TileType.AllianceTemple:
                configId = tileData.TempleData.ConfigId;
                break;
        }

        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(configId);
        if (info == null)
        {
            return null;
        }

        return ScriptLocalization.Get(info.BuildName, true);
    }

    /// <summary>
    /// Picks the durability calculator for the player's own alliance building from its configured
    /// type. Fortress and watch tower use the fortress calculation; every other listed type uses
    /// the shared one. An unknown config id or an unlisted type gives 0.
    /// </summary>
    internal static long CalcMyAllianceBuildingDurability(long buildingConfigId)
    {
        AllianceBuildingStaticInfo config = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);

        if (config == null)
            return 0;

        switch ((Building_Type)config.type)
        {

            case Building_Type.WatchTower:
            case Building_Type.Fortress:
                {
                    return CalcMyFortressDurabilityByConfigId(buildingConfigId);
                }
            case Building_Type.Warehouse:
            case Building_Type.Farm:
            case Building_Type.Sawmill:
            case Building_Type.Mine:
            case Building_Type.SilverMine:
            case Building_Type.Portal:
            case Building_Type.Hospital:
            case Building_Type.Dragon:
            case Building_Type.Valhalla:
                return CalcAllianceBuildingCurrentDurability(buildingConfigId);
            default:
                return 0;
        }
    }

    /// <summary>
    /// Same dispatch as CalcMyAllianceBuildingDurability, but for one specific building record id,
    /// so it can evaluate a building of any alliance that the client has loaded.
    /// </summary>
    internal static long CalcAllianceBuildingDurability(long buildingConfigId, long buildingid)
    {
        AllianceBuildingStaticInfo config = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);

		if (config == null)
			return 0;

        switch ((Building_Type)config.type)
        {

            case Building_Type.WatchTower:
            case Building_Type.Fortress:
                {
                    return CalcCurrentFortressDurabilityByFortressId(buildingid);
                }
            case Building_Type.Warehouse:
            case Building_Type.Farm:
            case Building_Type.Sawmill:
            case Building_Type.Mine:
            case Building_Type.SilverMine:
            case Building_Type.Portal:
            case Building_Type.Hospital:
            case Building_Type.Dragon:
            case Building_Type.Valhalla:
                return CalcCurrentAllianceBuildingDurabilityByBuildingId(buildingConfigId, buildingid);
            default:
                return 0;
        }
    }

    /// <summary>
    /// Extrapolates the durability of the player's building to the current server time. Each branch
    /// captures the stored Durability, its update time, the time the running job ends and how far
    /// durability will move by then. A missing record reports full MaxDurability.
    /// </summary>
    internal static long CalcAllianceBuildingCurrentDurability(long buildingConfigId)
    {
        long Durability = 0;
        long TimerEnd = 0;
        long updateTime = 0;

        long diffDurability = 0;

        // config must exist; CalcMyAllianceBuildingDurability has already checked it before
        // calling here.
        AllianceBuildingStaticInfo config = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);

        switch ((Building_Type)config.type)
        {
            case Building_Type.Warehouse:
                AllianceWareHouseData wData = DB.DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(buildingConfigId);
                if (wData == null)
                    return config.MaxDurability;

                Durability = wData.Durability;
                TimerEnd = wData.TimerEnd;
                updateTime = wData.Utime;
                // These buildings move toward MaxDurability, so the gap to full is the amount
                // still to be gained by TimerEnd.
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Farm:
            case Building_Type.Sawmill:
            case Building_Type.Mine:
            case Building_Type.SilverMine:
                AllianceSuperMineData sData = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(buildingConfigId);
                if (sData == null)
                    return config.MaxDurability;

                Durability = sData.Durability;
                TimerEnd = sData.TimerEnd;
                updateTime = sData.Utime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Hospital:
                AllianceHospitalData hData = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(buildingConfigId);
                if (hData == null)
                    return config.MaxDurability;

                Durability = hData.Durability;
                TimerEnd = hData.TimerEnd;
                updateTime = hData.Utime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Valhalla:
                AllianceValhallaData vData = DB.DBManager.inst.DB_AllianceValhalla.GetMyValhallaDataByBuildingConfigId(buildingConfigId);
                if (vData == null)
                    return config.MaxDurability;

                Durability = vData.Durability;
                TimerEnd = vData.TimerEND;
                updateTime = vData.Utime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Dragon:
                AllianceTempleData tDataByConfigId = DB.DBManager.inst.DB_AllianceTemple.GetAllianceTempleDataByBuildingConfigId(buildingConfigId);
                if (tDataByConfigId == null)
                    return config.MaxDurability;

                Durability = tDataByConfigId.Durability;
                diffDurability = config.MaxDurability - Durability;
                // While the temple is demolishing, the end time is the endTime of the first
                // stationed march that passes IsValidateMarch. If no march qualifies, TimerEnd
                // stays 0 and no extrapolation happens.
                if (tDataByConfigId.State == "demolishing")
                {
                    foreach (var troopID in tDataByConfigId.Troops.Values)
                    {
                        if (IsValidateMarch(troopID))
                        {
                            MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);
                            TimerEnd = singleTroop.endTime;
                            break;
                        }
                    }
                    
                    // 龙坛耐久度是要降低的，diff要变成负数
                    diffDurability = -tDataByConfigId.Durability;
                }
                else
                {
                    // Otherwise the temple is gaining durability toward full, and the job ends at
                    // FinishTime.
                    TimerEnd = tDataByConfigId.FinishTime;
                }

                // The temple uses UpdateDurationTime as the base time for both cases instead of
                // Utime.
                updateTime = tDataByConfigId.UpdateDurationTime;

                break;
        }

        double durabilityInSecond = 0;
        // The rate is spread evenly from updateTime to TimerEnd and applied to the time already
        // elapsed. With stored 400, max 1000, updateTime 100, TimerEnd 700 and now 400, the rate
        // is 600 / 600 = 1 per second, the elapsed time is 300, and the result is 700.
        long diffTime = NetServerTime.inst.ServerTimestamp - updateTime;
        long remainTime = TimerEnd - NetServerTime.inst.ServerTimestamp;
        // Once TimerEnd has passed, remainTime is not positive, so only the stored value is
        // returned, subject to the clamps below.
        if (remainTime > 0)
        {
            durabilityInSecond = diffDurability / (double)(TimerEnd - updateTime);
            // Math.Round rounds to the nearest whole point, with midpoints going to the even
            // neighbour, before the value is added to the long total.
            Durability += (long)Math.Round(diffTime * durabilityInSecond);
        }

        // The clamps keep the result within 0..MaxDurability even if server time and the stored
        // timers disagree slightly.
        if (Durability < 0)
        {
            Durability = 0;
        }

        if (Durability > config.MaxDurability)
        {
            Durability = config.MaxDurability;
        }

        return Durability;
    }

    /// <summary>
    /// Protected ore is the config's InitOre scaled by the game-config ratio
    /// alliance_warfare_ore_rate_min and truncated toward zero; InitOre 50000 with a value of 0.2
    /// gives 10000. A missing config or ratio gives 0.
    /// </summary>
    internal static long GetAllianceBuildingProtectedOreAmount(long buildingConfigId)
    {
        long ore = 0;

        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("alliance_warfare_ore_rate_min");
        if (info != null && config != null)
        {
            ore = (long)(info.InitOre * config.Value);
        }
        return ore;
    }

    /// <summary>
    /// The recommended ore amount is simply the building config's InitOre, or 0 for an unknown
    /// config id.
    /// </summary>
    internal static long GetAllianceBuildingRecommandOreAmount(long buildingConfigId)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (info != null)
        {
            return info.InitOre;
        }
        return 0;
    }

    /// <summary>
    /// Rate at which ore is lost from the building: OreRobSpeed for a fortress, LostSpeed for a
    /// temple, and 0 for a null tile, any other tile type or missing data.
    /// </summary>
    internal static long GetAllianceBuildingOreLostSpeed(TileData tileData)
    {
        long lostSpeed = 0;
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.AllianceFortress:
                    if (tileData.FortressData != null)
                    {
                        lostSpeed = tileData.FortressData.OreRobSpeed;
                    }  
                    break;
                case TileType.AllianceTemple:
                    if (tileData.TempleData != null)
                    {
                        lostSpeed = tileData.TempleData.LostSpeed;
                    }  
                    break;
            }
        }
        return lostSpeed;
    }

    /// <summary>
    /// Dispatches on the tile's type to the object overload; only fortress and temple tiles can
    /// report a recommended amount.
    /// </summary>
    internal static long GetAllianceBuildingRecommandOreAmount(TileData tileData)
    {
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.AllianceFortress:
                    return GetAllianceBuildingRecommandOreAmount(tileData.FortressData);
                case TileType.AllianceTemple:
                    return GetAllianceBuildingRecommandOreAmount(tileData.TempleData);
            }
        }
        return 0;
    }

    /// <summary>
    /// Accepts a fortress or temple record, reads its ConfigId and returns that config's InitOre;
    /// null data gives 0.
    /// </summary>
    internal static long GetAllianceBuildingRecommandOreAmount(System.Object data)
    {
        if (data == null)
        {
            return 0;
        }

        long configId = 0;
        if (data is AllianceFortressData)
        {
            configId = (data as AllianceFortressData).ConfigId;
        }
        else if (data is AllianceTempleData)
        {
            configId = (data as AllianceTempleData).ConfigId;
        }
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(configId);
        if (info != null)
        {
            return info.InitOre;
        }
        return 0;
    }

    /// <summary>
    /// Walks the configured fortress buildings and asks DB_AllianceFortress for the given
    /// alliance's record of each; any record whose allianceId matches makes the result true.
    /// </summary>
    internal static bool HasAllianceFortress(long allianceId)
    {
        bool isOwnedFortress = false;
        List<AllianceBuildingStaticInfo> buildingInfos = ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings((int)Building_Type.Fortress);
        for (int i = 0; i < buildingInfos.Count; i++)
        {
            if (buildingInfos[i] != null)
            {
                AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.GetFortressDataByBuildingConfigId(buildingInfos[i].internalId, allianceId);
                if (data != null && data.allianceId == allianceId)
                {
                    isOwnedFortress = true;
                }
            }
        }
        return isOwnedFortress;
    }

    /// <summary>
    /// Sums AcOre over the target alliance's fortresses, watch towers and dragon temples, each
    /// found by walking the configured list of that building type. With a fortress at 3000, a watch
    /// tower at 500 and a temple at 1200 the total is 4700.
    /// </summary>
    internal static long GetAllianceTotalLeftOreAmount(long targetAllianceId)
    {
        long oreLeft = 0;
        long fortressOreLeft = 0;
        long templeOreLeft = 0;
        List<AllianceBuildingStaticInfo> fortressInfos = ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings((int)Building_Type.Fortress);
        for (int i = 0; i < fortressInfos.Count; i++)
        {
            if (fortressInfos[i] != null)
            {
                AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.GetFortressDataByBuildingConfigId(fortressInfos[i].internalId, targetAllianceId);
                // Records whose allianceId differs from the target are skipped, so another
                // alliance's building of the same config never adds to this total.
                if (data != null && data.allianceId == targetAllianceId)
                {
                    fortressOreLeft += data.AcOre;
                }
            }
        }

        List<AllianceBuildingStaticInfo> watchTowerInfos = ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings((int)Building_Type.WatchTower);
        for (int i = 0; i < watchTowerInfos.Count; i++)
        {
            if (watchTowerInfos[i] != null)
            {
                AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.GetFortressDataByBuildingConfigId(watchTowerInfos[i].internalId, targetAllianceId);
                if (data != null && data.allianceId == targetAllianceId)
                {
                    fortressOreLeft += data.AcOre;
                }
            }
        }

        List<AllianceBuildingStaticInfo> templeInfos = ConfigManager.inst.DB_AllianceBuildings.GetTotalBuildings((int)Building_Type.Dragon);
        for (int i = 0; i < templeInfos.Count; i++)
        {
            if (templeInfos[i] != null)
            {
                AllianceTempleData data = DB.DBManager.inst.DB_AllianceTemple.GetAllianceTempleData(templeInfos[i].internalId, targetAllianceId);
                if (data != null && data.allianceId == targetAllianceId)
                {
                    templeOreLeft += data.AcOre;
                }
            }
        }

        oreLeft = fortressOreLeft + templeOreLeft;
        return oreLeft;
    }

    /// <summary>
    /// Dispatches on the tile's type to the object overload; tile types other than fortress and
    /// temple report 0 ore left.
    /// </summary>
    internal static long GetAllianceBuildingLeftOreAmount(TileData tileData)
    {
        long ore = 0;
        if (tileData != null)
        {
            switch (tileData.TileType)
            {
                case TileType.AllianceFortress:
                    ore = GetAllianceBuildingLeftOreAmount(tileData.FortressData);
                    break;
                case TileType.AllianceTemple:
                    ore = GetAllianceBuildingLeftOreAmount(tileData.TempleData);
                    break;
            }
        }
        return ore;
    }

    /// <summary>
    /// Returns the AcOre currently held by a fortress or temple record; null or any other object
    /// type gives 0.
    /// </summary>
    internal static long GetAllianceBuildingLeftOreAmount(System.Object data)
    {
        if (data == null)
        {
            return 0;
        }
        if (data is AllianceFortressData)
        {
            return (data as AllianceFortressData).AcOre;
        }
        else if (data is AllianceTempleData)
        {
            return (data as AllianceTempleData).AcOre;
        }
        return 0;
    }

    /// <summary>
    /// Same extrapolation as CalcAllianceBuildingCurrentDurability, but each table is read by
    /// building record id, so any loaded alliance's building can be evaluated. This version also
    /// handles the portal, whose base time is UTime.
    /// </summary>
    internal static long CalcCurrentAllianceBuildingDurabilityByBuildingId(long buildingConfigId,long buildingid)
    {
        long Durability = 0;
        long TimerEnd = 0;
        long updateTime = 0;

        long diffDurability = 0;

        // config must exist; CalcAllianceBuildingDurability has already checked it before calling
        // here.
        AllianceBuildingStaticInfo config = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);

        switch ((Building_Type)config.type)
        {
            case Building_Type.Warehouse:
                AllianceWareHouseData wData = DB.DBManager.inst.DB_AllianceWarehouse.Get(buildingid);
                if (wData == null)
                    return config.MaxDurability;

                Durability = wData.Durability;
                TimerEnd = wData.TimerEnd;
                updateTime = wData.Utime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Farm:
            case Building_Type.Sawmill:
            case Building_Type.Mine:
            case Building_Type.SilverMine:
                AllianceSuperMineData sData = DB.DBManager.inst.DB_AllianceSuperMine.Get(buildingid);
                if (sData == null)
                    return config.MaxDurability;

                Durability = sData.Durability;
                TimerEnd = sData.TimerEnd;
                updateTime = sData.Utime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Hospital:
                AllianceHospitalData hData = DB.DBManager.inst.DB_AllianceHospital.Get(buildingid);
                if (hData == null)
                    return config.MaxDurability;

                Durability = hData.Durability;
                TimerEnd = hData.TimerEnd;
                updateTime = hData.Utime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Valhalla:
                AllianceValhallaData vData = DB.DBManager.inst.DB_AllianceValhalla.Get(buildingid);
                if (vData == null)
                    return config.MaxDurability;

                Durability = vData.Durability;
                TimerEnd = vData.TimerEND;
                updateTime = vData.Utime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Portal:
                AlliancePortalData pData = DB.DBManager.inst.DB_AlliancePortal.Get(buildingid);
                if (pData == null)
                    return config.MaxDurability;

                Durability = pData.Durability;
                TimerEnd = pData.TimerEnd;
                updateTime = pData.UTime;
                diffDurability = config.MaxDurability - Durability;
                break;
            case Building_Type.Dragon:


                AllianceTempleData tDataByConfigId = DB.DBManager.inst.DB_AllianceTemple.Get(buildingid);
                if (tDataByConfigId == null)
                    return config.MaxDurability;

                Durability = tDataByConfigId.Durability;
                diffDurability = config.MaxDurability - Durability;
                // A demolishing temple runs down to 0 by the endTime of its first valid march.
                // With stored 800, updateTime 1000, TimerEnd 1400 and now 1100, the rate is -800 /
                // 400 = -2 per second and the result is 600.
                if (tDataByConfigId.State == "demolishing")
                {
                    foreach (var troopID in tDataByConfigId.Troops.Values)
                    {
                        if (IsValidateMarch(troopID))
                        {
                            MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);

                            TimerEnd = singleTroop.endTime;
                            break;
                        }
                    }

                    // 龙坛耐久度是要降低的，diff要变成负数
                    diffDurability = -tDataByConfigId.Durability;
                }
                else
                {
                    TimerEnd = tDataByConfigId.FinishTime;
                }

                updateTime = tDataByConfigId.UpdateDurationTime;

                break;
        }

        double durabilityInSecond = 0;
        // Elapsed time and remaining time are both measured from the same server timestamp, so a
        // job that has already ended keeps the stored value.
        long diffTime = NetServerTime.inst.ServerTimestamp - updateTime;
        long remainTime = TimerEnd - NetServerTime.inst.ServerTimestamp;
        if (remainTime > 0)
        {
            durabilityInSecond = diffDurability / (double)(TimerEnd - updateTime);
            Durability += (long)Math.Round(diffTime * durabilityInSecond);
        }

        // Clamping to 0 and to MaxDurability guards against rounding and against the server time
        // running past the timer.
        if (Durability < 0)
        {
            Durability = 0;
        }

        if (Durability > config.MaxDurability)
        {
            Durability = config.MaxDurability;
        }

        return Durability;
    }

    /// <summary>
    /// Uses the player's alliance record for this fortress or watch tower config when one exists.
    /// Otherwise it reports the config's MaxDurability for a building not yet placed, or 0 for an
    /// unknown config.
    /// </summary>
    internal static long CalcMyFortressDurabilityByConfigId(long configId)
    {
        AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(configId);
        if (data != null)
        {
            return CalcCurrentFortressDurabilityByFortressData(data);
        }

        AllianceBuildingStaticInfo config = ConfigManager.inst.DB_AllianceBuildings.Get(configId);
        if (config != null)
        {
            return config.MaxDurability;
        }
        return 0;
    }

    /// <summary>
    /// Looks up the fortress by record id; a missing record becomes null and the calculation below
    /// returns 0.
    /// </summary>
    internal static long CalcCurrentFortressDurabilityByFortressId(long fortressId)
    {
        AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.Get(fortressId);
        return CalcCurrentFortressDurabilityByFortressData(data);
    }

    /// <summary>
    /// Fortress counterpart of the shared extrapolation, kept in double until the final conversion.
    /// A null record returns 0, and the record's ConfigId must resolve to a config.
    /// </summary>
    internal static long CalcCurrentFortressDurabilityByFortressData(AllianceFortressData data)
    {
        if (data == null)
        {
            return 0;
        }

        AllianceBuildingStaticInfo config = ConfigManager.inst.DB_AllianceBuildings.Get(data.ConfigId);
        double Durability = data.Durability;
        double durabilityInSecond = 0;

        long TimerEnd = 0;
        long diffDurability = config.MaxDurability - data.Durability;

        // While demolishing, the end time comes from the first valid march's timeDuration.endTime,
        // and the stored durability is what is lost by then.
        if (data.State == "demolishing")
        {
            foreach (var troopID in data.Troops.Values)
            {
                if (IsValidateMarch(troopID))
                {

                    MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);
					TimerEnd = singleTroop.timeDuration.endTime;
					break;
				}
			}
            // 要塞耐久度是要降低的，diff要变成负数
            diffDurability = -data.Durability;
        }
        else
        {
			// Otherwise the fortress gains the gap to MaxDurability by FinishTime.
			TimerEnd = data.FinishTime;

		}

		// With Durability 300, max 1000, UpdateDurationTime 0, FinishTime 1400 and now 70, the
		// rate is 700 / 1400 = 0.5 per second, so 35 is added and the result is 335.
		long diffTime = NetServerTime.inst.ServerTimestamp - data.UpdateDurationTime;
		long remainTime = TimerEnd - NetServerTime.inst.ServerTimestamp;
        if (remainTime > 0)
        {
			durabilityInSecond = diffDurability / (double)(TimerEnd - data.UpdateDurationTime);
			Durability += diffTime * durabilityInSecond;
		}

        if (Durability < 0)
        {
            Durability = 0;
        }

        // A fortress left with a fraction of a point is raised to 1, so it does not show 0
        // durability while it still stands.
        if (Durability > 0 && Durability < 1) {
			Durability = 1;
		}

        if (Durability > config.MaxDurability)
        {
            Durability = config.MaxDurability;
        }

        // Convert.ToInt64 rounds to the nearest integer with midpoints going to even, so 334.5
        // becomes 334 and 335.5 becomes 336.
        return System.Convert.ToInt64(Durability);
    }

    /// <summary>
    /// Sums troopsInfo.totalCount over the stationed marches in Troops that pass IsValidateMarch;
    /// afd and its Troops must not be null.
    /// </summary>
    internal static long GetCurrentTroopCount(AllianceFortressData afd)
    {
        long count = 0;

        foreach(var marchID in afd.Troops.Values)
        {
            if (IsValidateMarch(marchID))
            {
                MarchData marchData = DB.DBManager.inst.DB_March.Get(marchID);
                count += marchData.troopsInfo.totalCount;
            }
        }
        return count;
    }


    /// <summary>
    /// Sums the troops of valid marches except the leader's march. The leader is OwnerUid for the
    /// stationed list, or AcOwnerUid when isAcMarch selects AcTroops. Marches of 1000 (leader), 400
    /// and 600 give 1000.
    /// </summary>
    internal static long GetCurrentTroopCountExcludeLeader(AllianceFortressData afd, bool isAcMarch = false)
    {
        long count = 0;
        Dictionary<long, long> marchList = isAcMarch ? afd.AcTroops : afd.Troops;
        foreach (var marchID in marchList.Values)
        {
            if (IsValidateMarch(marchID))
            {
                MarchData marchData = DB.DBManager.inst.DB_March.Get(marchID);
                long ownerId = isAcMarch ? afd.AcOwnerUid : afd.OwnerUid;
                // Comparing owner uids drops every march the leader owns, not just one.
                if (marchData.ownerUid != ownerId)
                {
                    count += marchData.troopsInfo.totalCount;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Temple counterpart of the fortress overload, with the same leader rule for Troops and
    /// AcTroops.
    /// </summary>
    internal static long GetCurrentTroopCountExcludeLeader(AllianceTempleData atd, bool isAcMarch = false)
    {
        long count = 0;
        Dictionary<long, long> marchList = isAcMarch ? atd.AcTroops : atd.Troops;
        foreach (var marchID in marchList.Values)
        {
            if (IsValidateMarch(marchID))
            {
                MarchData marchData = DB.DBManager.inst.DB_March.Get(marchID);
                long ownerId = isAcMarch ? atd.AcOwnerUid : atd.OwnerUid;
                if (marchData.ownerUid != ownerId)
                {
                    count += marchData.troopsInfo.totalCount;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Sums the troops of valid marches in AcTroops; a null fortress or a null AcTroops gives 0
    /// instead of failing.
    /// </summary>
    internal static long GetCurrentAcTroopCount(AllianceFortressData afd)
    {
        long count = 0;
        if (afd != null && afd.AcTroops != null)
        {
            foreach (var marchID in afd.AcTroops.Values)
            {
                if (IsValidateMarch(marchID))
                {
                    MarchData marchData = DB.DBManager.inst.DB_March.Get(marchID);
                    count += marchData.troopsInfo.totalCount;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// 是否有联盟军队
    /// </summary>
    internal static bool IsSomeAllianceTroop(TileData tileData, long allianceId = 0)
    {
        // Tells whether a fortress or temple tile has any AcTroops. With allianceId above 0 it
        // also requires AcOwnerAllianceID to equal that alliance; 0 or less means any alliance.
        if (tileData != null)
        {
            if (tileData.TileType == TileType.AllianceFortress )
            {
                if (tileData.FortressData != null)
                {
                    if (allianceId <= 0)
                    {
                        return tileData.FortressData.AcTroops.Count > 0;
                    }
                    else if (tileData.FortressData.AcTroops.Count > 0 && tileData.FortressData.AcOwnerAllianceID == allianceId)
                    {
                        return true;
                    }
                }
            }
            else if (tileData.TileType == TileType.AllianceTemple)
            {
                if (tileData.TempleData != null)
                {
                    if (allianceId <= 0)
                    {
                        return tileData.TempleData.AcTroops.Count > 0;
                    }
                    else if (tileData.TempleData.AcTroops.Count > 0 && tileData.TempleData.AcOwnerAllianceID == allianceId)
                    {
                        return true;
                    }
                }
            } 
        }
        return false;
    }

    /// <summary>
    /// 是否有联盟军队
    /// </summary>
    internal static bool IsSomeAllianceTroop(TileType tileType, Coordinate location,long allianceId)
    {
        // Same test, but the building is looked up in the DB by coordinate instead of through
        // TileData, and an exact alliance match is always required.
        if (tileType == TileType.AllianceFortress)
        {
            AllianceFortressData data = DBManager.inst.DB_AllianceFortress.GetDataByCoordinate(location);

            if (data != null)
            {
                if (data.AcTroops.Count > 0 && data.AcOwnerAllianceID == allianceId)
                {
                    return true;
                }
            }
        }
        else if (tileType == TileType.AllianceTemple)
        {
            AllianceTempleData data = DBManager.inst.DB_AllianceTemple.GetDataByCoordinate(location);

            if (data != null)
            {
                if (data.AcTroops.Count > 0 && data.AcOwnerAllianceID == allianceId)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A march counts only when its record exists and its type is not rally_attack. The troop
    /// counting and job timing methods in this class use this filter.
    /// </summary>
    public static bool IsValidateMarch(long id)
    {
        MarchData marchData = DB.DBManager.inst.DB_March.Get(id);

        if (marchData == null)
            return false;

        if (marchData.type == MarchData.MarchType.rally_attack)
            return false;

        return true;
    }

    /// <summary>
    /// Returns the capacity already held on the fortress record, with no request; LoadMaxTroopCount
    /// is what fetches fresh values from the server.
    /// </summary>
    internal static long GetMaxTroopCount(AllianceFortressData afd)
    {
        return afd.BuildingTroopsCapacity;
    }

    /// <summary>
    /// Asks the server for the temple's capacities through Alliance:getAllianceBuildingCapacity. It
    /// stores capacity in MaxTroopsCount and ownerCapacity in LeaderTroopsCount. The callback runs
    /// whether or not the request succeeded.
    /// </summary>
    internal static void LoadMaxTroopCount(AllianceTempleData afd, System.Action callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.hostPlayer.uid);
        postData.Add("alliance_id", afd.allianceId);
        postData.Add("building_id", afd.templeId);
        postData.Add("building_type", (int)TileType.AllianceTemple);
        RequestManager.inst.SendRequest("Alliance:getAllianceBuildingCapacity", postData, delegate(bool ret, object orgData)
        {
            if (ret)
            {
                Hashtable data = orgData as Hashtable;

                string sCapacity = string.Empty;
                // Each value arrives as text; a missing key or an unparsable number leaves the
                // previous count on the temple unchanged.
                if (data != null && data.ContainsKey("capacity"))
                {
                    sCapacity = data["capacity"].ToString();
                }
                if (afd != null && !string.IsNullOrEmpty(sCapacity))
                {
                    long capacity;
                    if (long.TryParse(sCapacity, out capacity))
                    {
                        afd.MaxTroopsCount = capacity;
                    }
                    // Negative counts from the server are raised to 0, so capacity never reads
                    // below zero.
                    if (afd.MaxTroopsCount < 0)
                    {
                        afd.MaxTroopsCount = 0;
                    }
                }

                string sCapacity2 = string.Empty;
                if (data != null && data.ContainsKey("ownerCapacity"))
                {
                    sCapacity2 = data["ownerCapacity"].ToString();
                }
                if (afd != null && !string.IsNullOrEmpty(sCapacity2))
                {
                    long capacity;
                    if (long.TryParse(sCapacity2, out capacity))
                    {
                        afd.LeaderTroopsCount = capacity;
                    }
                    if (afd.LeaderTroopsCount < 0)
                    {
                        afd.LeaderTroopsCount = 0;
                    }
                }
            }

            if (callback != null)
            {
                callback();
            }
        }, true);
    }

    /// <summary>
    /// Fortress counterpart using Alliance:getFortressCapacity; isAcMarch is passed as ac_march.
    /// The callback runs after success or failure alike.
    /// </summary>
    internal static void LoadMaxTroopCount(AllianceFortressData afd, bool isAcMarch, System.Action callback)
    {
        Hashtable postData = new Hashtable();
        postData.Add("uid", PlayerData.inst.hostPlayer.uid);
        postData.Add("alliance_id", afd.allianceId);
        postData.Add("fortress_id", afd.fortressId);
        postData.Add("ac_march",isAcMarch);
        RequestManager.inst.SendRequest("Alliance:getFortressCapacity", postData, delegate(bool ret, object orgData)
        {
            if (ret)
            {
                Hashtable data = orgData as Hashtable;

                string sCapacity = string.Empty;
                if (data != null && data.ContainsKey("capacity"))
                {
                    sCapacity = data["capacity"].ToString();
                }
                else
                {
                    // Unlike the temple overload, a reply that lacks the capacity key resets
                    // MaxTroopsCount to 0 instead of keeping the old value; ownerCapacity is
                    // handled the same way below.
                    afd.MaxTroopsCount = 0;
                }
                if (afd != null && !string.IsNullOrEmpty(sCapacity))
                {
                    long capacity;
                    if (long.TryParse(sCapacity, out capacity))
                    {
                        afd.MaxTroopsCount = capacity;
                    }
                    if (afd.MaxTroopsCount < 0)
                    {
                        afd.MaxTroopsCount = 0;
                    }
                }

                string sCapacity2 = string.Empty;
                if (data != null && data.ContainsKey("ownerCapacity"))
                {
                    sCapacity2 = data["ownerCapacity"].ToString();
                }
                else
                {
                    afd.LeaderTroopsCount = 0;
                }
                if (afd != null && !string.IsNullOrEmpty(sCapacity2))
                {
                    long capacity;
                    if (long.TryParse(sCapacity2, out capacity))
                    {
                        afd.LeaderTroopsCount = capacity;
                    }
                    if (afd.LeaderTroopsCount < 0)
                    {
                        afd.LeaderTroopsCount = 0;
                    }
                }
            }

            if (callback != null)
            {
                callback();
            }
        }, true);
    }

    /// <summary>
    /// Reads the BuildingTroopsCapacity already stored on the tile's data for non-fortress types; a
    /// fortress or an unlisted type gives 0.
    /// </summary>
    internal static long GetAllianceBuildingMaxTroopCount(Coordinate cor, TileType tileType)
    {
        long count = 0;
        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                count = tileData.WareHouseData.BuildingTroopsCapacity;
                break;
            case TileType.AllianceSuperMine:
                count = tileData.SuperMineData.BuildingTroopsCapacity;
                break;
            case TileType.AlliancePortal:
                count = tileData.PortalData.BuildingTroopsCapacity;
                break;
            case TileType.AllianceHospital:
                count = tileData.HospitalData.BuildingTroopsCapacity;
                break;
            case TileType.AllianceTemple:
                count = tileData.TempleData.BuildingTroopsCapacity;
                break;
            case TileType.AllianceValhalla:
                count = tileData.ValhallaData.BuildingTroopsCapacity;
                break;
        }

        return count;
    }

    /// <summary>
    /// Requests Alliance:getAllianceBuildingInfo for a warehouse, mine, portal or hospital on the
    /// tile. This handler does not read the reply and calls the callback only on success.
    /// </summary>
    internal static void LoadAllianceBuildingInfo(Coordinate cor, TileType buildingType,System.Action callback)
    {
        TileData tile = PVPMapData.MapData.GetReferenceAt(cor);

        long allianceId = 0;
        long buildingid = 0;

        // Other tile types are not listed, so the request goes out with alliance and building ids
        // of 0.
        switch (buildingType)
        {
            case TileType.AllianceWarehouse:
                allianceId = tile.WareHouseData.AllianceId;
                buildingid = tile.WareHouseData.WarehouseId;
                break;
            case TileType.AllianceSuperMine:
                allianceId = tile.SuperMineData.AllianceId;
                buildingid = tile.SuperMineData.SuperMineId;
                break;
            case TileType.AlliancePortal:
                allianceId = tile.PortalData.AllianceId;
                buildingid = tile.PortalData.PortalId;
                break;
            case TileType.AllianceHospital:
                allianceId = tile.HospitalData.AllianceID;
                buildingid = tile.HospitalData.BuildingID;
                break;
        }

        Hashtable postData = new Hashtable();
        postData.Add("alliance_id", allianceId);
        postData.Add("building_id", buildingid);
        postData.Add("building_type", (int)buildingType);
        RequestManager.inst.SendRequest("Alliance:getAllianceBuildingInfo", postData, delegate (bool ret, object orgData)
        {
            if (ret && callback != null)
            {
                callback();
            }

        }, false);
    }

    /// <summary>
    /// Fetches capacity and ownerCapacity for a non-fortress building and writes them into the
    /// tile's data as MaxTroopsCount and LeaderTroopsCount. Unlike LoadMaxTroopCount, the callback
    /// runs only when the request succeeds.
    /// </summary>
    internal static void LoadAllianceBuildingMaxTroopCount(Coordinate cor, TileType buildingType,bool isAcMarch, System.Action callback)
    {
        TileData tile = PVPMapData.MapData.GetReferenceAt(cor);

        long allianceId = 0;
        long buildingid = 0;

        switch (buildingType)
        {
            case TileType.AllianceWarehouse:
                allianceId = tile.WareHouseData.AllianceId;
                buildingid = tile.WareHouseData.WarehouseId;
                break;
            case TileType.AllianceSuperMine:
                allianceId = tile.SuperMineData.AllianceId;
                buildingid = tile.SuperMineData.SuperMineId;
                break;
            case TileType.AlliancePortal:
                allianceId = tile.PortalData.AllianceId;
                buildingid = tile.PortalData.PortalId;
                break;
            case TileType.AllianceHospital:
                allianceId = tile.HospitalData.AllianceID;
                buildingid = tile.HospitalData.BuildingID;
                break;
            case TileType.AllianceTemple:
                allianceId = tile.TempleData.allianceId;
                buildingid = tile.TempleData.templeId;
                break;
            case TileType.AllianceValhalla:
                allianceId = tile.ValhallaData.AllianceID;
                buildingid = tile.ValhallaData.BuildingID;
                break;
            default:
                break;
        }
        Hashtable postData = new Hashtable();
        postData.Add("alliance_id", allianceId);
        postData.Add("building_id", buildingid);
        postData.Add("building_type", (int)buildingType);
        postData.Add("ac_march", isAcMarch);
        RequestManager.inst.SendRequest("Alliance:getAllianceBuildingCapacity", postData, delegate(bool ret, object orgData)
        {
            if (ret)
            {
                Hashtable data = orgData as Hashtable;

                // Both counts start at 0, so a key missing from the reply stores 0 rather than
                // keeping the previous value; DatabaseTools.UpdateData fills the ref variable from
                // the text.
                long maxTroopCount = 0;

                if (data != null && data.ContainsKey("capacity"))
                {
                    var temp = data["capacity"].ToString();
                    DB.DatabaseTools.UpdateData(temp, ref maxTroopCount);
                }

                // Negative values are clamped to 0 before they are stored.
                if (maxTroopCount < 0)
                {
                    maxTroopCount = 0;
                }
                
                long leaderCount = 0;
                if (data != null && data.ContainsKey("ownerCapacity"))
                {
                    var temp = data["ownerCapacity"].ToString();
                    DB.DatabaseTools.UpdateData(temp, ref leaderCount);
                }

                if (leaderCount < 0)
                {
                    leaderCount = 0;
                }

                // The switch reuses the captured buildingType and tile, so the results land on the
                // same data object the request ids were read from.
                switch (buildingType)
                {
                    case TileType.AllianceWarehouse:
                        tile.WareHouseData.MaxTroopsCount = maxTroopCount;
                        tile.WareHouseData.LeaderTroopsCount = leaderCount;
                        break;
                    case TileType.AllianceSuperMine:
                        tile.SuperMineData.MaxTroopsCount = maxTroopCount;
                        tile.SuperMineData.LeaderTroopsCount = leaderCount;
                        break;
                    case TileType.AlliancePortal:
                        tile.PortalData.MaxTroopsCount = maxTroopCount;
                        tile.PortalData.LeaderTroopsCount = leaderCount;
                        break;
                    case TileType.AllianceHospital:
                        tile.HospitalData.MaxTroopsCount = maxTroopCount;
                        tile.HospitalData.LeaderTroopsCount = leaderCount;
                        break;
                    case TileType.AllianceTemple:
                        tile.TempleData.MaxTroopsCount = maxTroopCount;
                        tile.TempleData.LeaderTroopsCount = leaderCount;
                        break;
                    case TileType.AllianceValhalla:
                        tile.ValhallaData.MaxTroopsCount = maxTroopCount;
                        tile.ValhallaData.LeaderTroopsCount = leaderCount;
                        break;
                    default:
                        break;
                }

                if (callback != null)
                {
                    callback();
                }
            }
        }, true);
    }

    /// <summary>
    /// Sums the troops of valid marches at the tile. isAcMarch only switches lists for the temple;
    /// every other type uses Troops, and a fortress or an unlisted type counts 0.
    /// </summary>
    internal static long GetAllianceBuildingCurrentTroopCount(Coordinate cor, TileType tileType, bool isAcMarch = false)
    {
        Dictionary<long, long> marchList = new Dictionary<long, long>();

        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                marchList = tileData.WareHouseData.Troops;
                break;
            case TileType.AllianceSuperMine:
                marchList = tileData.SuperMineData.Troops;
                break;
            case TileType.AlliancePortal:
                marchList = tileData.PortalData.Troops;
                break;
            case TileType.AllianceHospital:
                marchList = tileData.HospitalData.Troops;
                break;
            case TileType.AllianceTemple:
                marchList = isAcMarch ? tileData.TempleData.AcTroops : tileData.TempleData.Troops;
                break;
            case TileType.AllianceValhalla:
                marchList = tileData.ValhallaData.Troops;
                break;
        }

        long count = 0;
        foreach (var marchID in marchList.Values)
        {
            if (IsValidateMarch(marchID))
            {
                MarchData marchData = DB.DBManager.inst.DB_March.Get(marchID);
                count += marchData.troopsInfo.totalCount;
            }
        }

        return count;
    }


    internal static string GetAllianceBuildingStateString(Coordinate cor, TileType tileType)
    {
        int state = 0;

        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                state = (int)tileData.WareHouseData.CurrentState;
                break;
            case TileType.AllianceSuperMine:
                state = (int)tileData.SuperMineData.CurrentState;
                break;
            case TileType.AlliancePortal:
                state = (int)tileData.PortalData.CurrentState;
                break;
            case TileType.AllianceHospital:
                state = (int)tileData.HospitalData.CurrentState;
                break;
            case TileType.AllianceValhalla:
                state = (int)tileData.ValhallaData.CurrentState;
                break;
            case TileType.AllianceTemple:
                // The temple keeps its state as a string, so it is described by its own method
                // rather than by the numeric mapping below.
                return GetAllianceTempleStateDescByBuildingId(tileData.TempleData.templeId);
        }

        string localValue = null;

        // The enum's int value picks the label: 1 gives the unfinished text, 2 the constructing
        // text, and 3 the gathering text, but only for a resource mine. Any other value returns
        // null.
        switch (state)
        {
            case 1:
                localValue = ScriptLocalization.Get("alliance_fort_status_unfinished", true);
                break;
            case 2:
                localValue = ScriptLocalization.Get("alliance_fort_player_status_constructing", true);
                break;
            case 3:
                if (tileType == TileType.AllianceSuperMine)
                {
                    localValue = ScriptLocalization.Get("alliance_resource_building_status_gathering", true);
                }
                break;
            default:
                break;
        }

        return localValue;
    }

    /// <summary>
    /// Seconds until the fortress's current job ends. FinishTime 5000 at server time 4200 gives
    /// 800.
    /// </summary>
    internal static long GetBuildingJobLeftTime(AllianceFortressData afd)
    {
        if (afd.State == "demolishing")
        {
            long endTime = 0;

            // While demolishing, the first stationed march that passes IsValidateMarch gives the
            // end time. With none, endTime stays 0 and the clamp below returns 0.
            foreach (var troopID in afd.Troops.Values)
            {
                if (IsValidateMarch(troopID))
                {
                    MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);

                    endTime = singleTroop.endTime;
                    break;
                }
            }

            long leftTime = endTime - NetServerTime.inst.ServerTimestamp;
            if (leftTime < 0) 
            {
                leftTime = 0;
            }
            return leftTime;

        }
        else
        {
            // Outside demolition, only a FinishTime still in the future counts; an unset or past
            // FinishTime gives 0.
            if (afd.FinishTime > 0 && afd.FinishTime > NetServerTime.inst.ServerTimestamp)
            {
                return afd.FinishTime - NetServerTime.inst.ServerTimestamp;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the seconds left on a building record's timer, dispatching on its runtime type.
    /// Null, an unlisted type, or a timer that is unset or already past gives 0.
    /// </summary>
    internal static long GetBuildingJobRemainedTime(object obj)
    {
        if (obj is AllianceFortressData)
        {
            return GetBuildingJobLeftTime(obj as AllianceFortressData);
        }

        if (obj is AllianceSuperMineData)
        {
            AllianceSuperMineData data = obj as AllianceSuperMineData;
            // Mine, warehouse, portal, hospital and Valhalla all use TimerEnd (TimerEND for
            // Valhalla), and each gives a positive result only while that time lies ahead of
            // server time.
            if (data.TimerEnd > 0 && data.TimerEnd > NetServerTime.inst.ServerTimestamp)
            {
                return data.TimerEnd - NetServerTime.inst.ServerTimestamp;
            }
        }

        if (obj is DB.AllianceWareHouseData)
        {
            AllianceWareHouseData data = obj as AllianceWareHouseData;
            if (data.TimerEnd > 0 && data.TimerEnd > NetServerTime.inst.ServerTimestamp)
            {
                return (int)data.TimerEnd - NetServerTime.inst.ServerTimestamp;
            }
        }

        if (obj is DB.AlliancePortalData)
        {
            AlliancePortalData data = obj as AlliancePortalData;
            if (data.TimerEnd > 0 && data.TimerEnd > NetServerTime.inst.ServerTimestamp)
            {
                return (int)data.TimerEnd - NetServerTime.inst.ServerTimestamp;
            }
        }

        if (obj is AllianceHospitalData)
        {
            AllianceHospitalData data = obj as AllianceHospitalData;
            if (data.TimerEnd > 0 && data.TimerEnd > NetServerTime.inst.ServerTimestamp)
            {
                return (int)data.TimerEnd - NetServerTime.inst.ServerTimestamp;
            }
        }

        if (obj is AllianceValhallaData)
        {
            AllianceValhallaData data = obj as AllianceValhallaData;
            if (data.TimerEND > 0 && data.TimerEND > NetServerTime.inst.ServerTimestamp)
            {
                return (int)data.TimerEND - NetServerTime.inst.ServerTimestamp;
            }
        }

        if (obj is AllianceTempleData)
        {
            AllianceTempleData data = obj as AllianceTempleData;
            long endTime = 0;
            // A demolishing temple uses the first valid march's endTime, clamped at 0, just like
            // GetBuildingJobLeftTime does for a fortress.
            if (data.State == "demolishing")
            {
                foreach (var troopID in data.Troops.Values)
                {
                    if (IsValidateMarch(troopID))
                    {
                        MarchData singleTroop = DB.DBManager.inst.DB_March.Get(troopID);

                        endTime = singleTroop.endTime;
                        break;
                    }
                }

                long leftTime = endTime - NetServerTime.inst.ServerTimestamp;
                if (leftTime < 0)
                {
                    leftTime = 0;
                }
                return leftTime;

            }
            else
            {
                if (data.FinishTime > 0 && data.FinishTime > NetServerTime.inst.ServerTimestamp)
                {
                    return (int)data.FinishTime - NetServerTime.inst.ServerTimestamp;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Picks the tile's data object for the type and hands it to the object overload. A fortress or
    /// an unlisted type passes null and so gives 0.
    /// </summary>
    internal static long GetBuildingJobRemainedTime(Coordinate cor, TileType tileType)
    {
        TileData tileData = PVPMapData.MapData.GetReferenceAt(cor);
        System.Object data = null;

        switch (tileType)
        {
            case TileType.AllianceWarehouse:
                data = tileData.WareHouseData;
                break;
            case TileType.AllianceSuperMine:
                data = tileData.SuperMineData;
                break;
            case TileType.AlliancePortal:
                data = tileData.PortalData;
                break;
            case TileType.AllianceHospital:
                data = tileData.HospitalData;
                break;
            case TileType.AllianceTemple:
                data = tileData.TempleData;
                break;
            case TileType.AllianceValhalla:
                data = tileData.ValhallaData;
                break;
        }

        return GetBuildingJobRemainedTime(data);
    }

    /// <summary>
    /// Demolition rights depend only on Utils.IsR5Member; no building data is looked at.
    /// </summary>
    internal static bool HasRightToDemolish()
    {
        return Utils.IsR5Member();
    }

    /// <summary>
    /// Checks the keys of both Troops and AcTroops for the host player's uid. Troops must not be
    /// null, while a null AcTroops is skipped.
    /// </summary>
    internal static bool HasMyTroop(AllianceFortressData afd)
    {
        if (afd == null)
        {
            return false;
        }

        foreach (var uid in afd.Troops.Keys)
        {
            if (uid == PlayerData.inst.hostPlayer.uid)
                return true;
        }

        if (afd.AcTroops != null)
        {
            foreach (var uid in afd.AcTroops.Keys)
            {
                if (uid == PlayerData.inst.hostPlayer.uid)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Temple counterpart of the fortress overload, with the same null rules.
    /// </summary>
    internal static bool HasMyTroop(AllianceTempleData atd)
    {
        if (atd == null)
        {
            return false;
        }

        foreach (var uid in atd.Troops.Keys)
        {
            if (uid == PlayerData.inst.hostPlayer.uid)
                return true;
        }

        if (atd.AcTroops != null)
        {
            foreach (var uid in atd.AcTroops.Keys)
            {
                if (uid == PlayerData.inst.hostPlayer.uid)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the host player's march id from Troops first, then from AcTroops, or 0 if neither
    /// holds the player.
    /// </summary>
    internal static long GetMyTroopId(AllianceFortressData afd)
    {
        foreach (var uid in afd.Troops.Keys)
        {
            if (uid == PlayerData.inst.hostPlayer.uid)
                return afd.Troops[uid];
        }

        if (afd.AcTroops != null)
        {
            foreach (var uid in afd.AcTroops.Keys)
            {
                if (uid == PlayerData.inst.hostPlayer.uid)
                    return afd.AcTroops[uid];
            }
        }

        return 0;
    }

    /// <summary>
    /// Compares the stored Durability, not the value extrapolated by the Calc methods, with the
    /// config maximum. The building is full when the stored value is at or above it.
    /// </summary>
    internal static bool IsFullDurability(object obj)
    {
        long fullDurability = 0;
        if (obj is AllianceFortressData)
        {
            fullDurability = GetFullDurability((obj as AllianceFortressData).ConfigId);
            if (fullDurability <= (obj as AllianceFortressData).Durability)
            {
                return true;
            }
        }

        if (obj is AllianceTempleData)
        {
            fullDurability = GetFullDurability((obj as AllianceTempleData).ConfigId);
            if (fullDurability <= (obj as AllianceTempleData).Durability)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The configured maximum durability, or 0 for an unknown config id.
    /// </summary>
    internal static long GetFullDurability(long allianceBuildingId)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(allianceBuildingId);
        if (info == null)
        {
            return 0;
        }
        return info.MaxDurability;
    }

    /// <summary>
    /// Counts only the stationed Troops; AcTroops are not considered.
    /// </summary>
    internal static bool HasTroop(AllianceFortressData afd)
    {
        return afd.Troops.Count != 0;
    }

    /// <summary>
    /// Asks DB_March for the march list of the given user, or of the player when userId is 0 or
    /// less. The result is true when that list is non-empty.
    /// </summary>
    internal static bool HasAcTroop(long userId = 0)
    {
        List<MarchData> march = DB.DBManager.inst.DB_March.GetMarchListByUserId(userId > 0 ? userId : PlayerData.inst.uid, true);

        if (march != null)
        {
            return march.Count > 0;
        }

        return false;
    }

    /// <summary>
    /// Remaining resources are Amount minus GatherRate times the seconds since Mtime, floored at 0.
    /// Amount 10000, rate 2 and 1000 seconds elapsed give 8000.
    /// </summary>
    internal static long GetSuperMineRemainingResources(long allianceBuildingId)
    {
        AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(allianceBuildingId);
        if (data != null)
        {
            long remaining = data.Amount - (long)(data.GatherRate * (NetServerTime.inst.ServerTimestamp - data.Mtime));
            remaining = remaining >= 0 ? remaining : 0;
            return remaining;
        }
        return 0;
    }

    /// <summary>
    /// Converts a march's carrying capacity into units of the mine's resource by dividing by that
    /// resource's per-unit load from the game config. An unknown march gives 0, and an unlisted
    /// resource type leaves the load undivided.
    /// </summary>
    internal static long GetTroopLoad(long allianceBuildingId, long marchId)
    {
        MarchData march = DBManager.inst.DB_March.Get(marchId);
        if (march == null)
        {
            return 0;
        }
        long load = march.CalculateTroopLoad();
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(allianceBuildingId);
        if (info != null)
        {
            switch (info.ResourceType)
            {
                case "food":
                    // Integer division truncates: a load of 50001 with food_load 5 gives 10000.
                    load /= ConfigManager.inst.DB_GameConfig.GetData("food_load").ValueInt;
                    break;
                case "wood":
                    load /= ConfigManager.inst.DB_GameConfig.GetData("wood_load").ValueInt;
                    break;
                case "ore":
                    load /= ConfigManager.inst.DB_GameConfig.GetData("ore_load").ValueInt;
                    break;
                case "silver":
                    load /= ConfigManager.inst.DB_GameConfig.GetData("silver_load").ValueInt;
                    break;
            }
        }
        // The result never exceeds the config's AmountStored, so a large march cannot claim more
        // than the mine holds.
        load = System.Math.Min(load, info.AmountStored);
        return load;
    }

    /// <summary>
    /// Estimates what the mine's current gathering march has collected so far. No mine record or no
    /// current march gives 0.
    /// </summary>
    internal static long GetSuperMineGatheredResources(long allianceBuildingId)
    {
        AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(allianceBuildingId);

        if (data == null)
        {
            return 0;
        }

        MarchData march = DB.DBManager.inst.DB_March.Get(data.CurrentTroopId);
        if (march == null)
        {
            return 0;
        }

        long load = GetTroopLoad(allianceBuildingId, data.CurrentTroopId);

        // The elapsed share of the march's duration times its load: started 300 seconds ago with
        // duration 1200 and load 10000, it gives 2500.
        long gatheredResources = (long)((NetServerTime.inst.ServerTimestamp - march.startTime) / (float)march.timeDuration.duration * load);
        return gatheredResources;
    }

    /// <summary>
    /// Sums the same elapsed-share estimate over every march in the mine's Troops, skipping ids
    /// without a record.
    /// </summary>
    internal static long GetSuperMineTotalGatheredResources(int allianceBuildingId)
    {
        AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(allianceBuildingId);
        long totalResources = 0;

        if (data != null)
        {
            foreach (var troop in data.Troops)
            {
                MarchData march = DB.DBManager.inst.DB_March.Get(troop.Value);
                if (march == null)
                {
                    continue;
                }

                long load = GetTroopLoad(allianceBuildingId, troop.Value);

                totalResources += (long)((NetServerTime.inst.ServerTimestamp - march.startTime) / (float)march.timeDuration.duration * load);
            }
        }

        return totalResources;
    }

    /// <summary>
    /// Same sum for a record already in hand, using its ConfigId to work out each march's load.
    /// </summary>
    internal static long GetSuperMineTotalGatheredResources(AllianceSuperMineData asmd)
    {
        long totalResources = 0;

        if (asmd != null)
        {
            foreach (var troop in asmd.Troops)
            {
                MarchData march = DB.DBManager.inst.DB_March.Get(troop.Value);
                if (march == null)
                {
                    continue;
                }

                long load = GetTroopLoad(asmd.ConfigId, troop.Value);

                totalResources += (long)((NetServerTime.inst.ServerTimestamp - march.startTime) / (float)march.timeDuration.duration * load);
            }
        }

        return totalResources;
    }


    /// <summary>
    /// Builds a text of the base rate in units per hour, followed by a coloured bonus for the
    /// current march. No mine record or no current march gives "0/h".
    /// </summary>
    internal static string GetSuperMineGatheringSpeed(long allianceBuildingId, Coordinate cor)
    {
        AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(allianceBuildingId);
        if (data == null)
        {
            return "0/h";
        }

        MarchData march = DBManager.inst.DB_March.Get(data.CurrentTroopId);
        if (march == null)
        {
            return "0/h";
        }

        long load = GetTroopLoad(allianceBuildingId, data.CurrentTroopId);
        // The load is capped at the amount left in the mine, so the speed shown cannot exceed what
        // is still there.
        if (load > data.Amount)
        {
            load = data.Amount;
        }

        float baseSpeed = GetSuperMineBaseGatherRate(allianceBuildingId);

        // The current speed starts as load per second of march duration, and is replaced by the
        // server's gather_rate from the march's battleLog when that entry is present.
        float currentSpeed = march.timeDuration.oneOverTimeDuration * load;
        if (march.battleLog != null && march.battleLog.ContainsKey("gather_rate"))
        {
            DB.DatabaseTools.UpdateData(march.battleLog["gather_rate"].ToString(), ref currentSpeed);
        }

        // A current speed of 0 or below base is lifted to base, so the bonus part never goes
        // negative.
        if (currentSpeed == 0 || currentSpeed < baseSpeed)
        {
            currentSpeed = baseSpeed;
        }

        // Base 0.5 per second gives 1800/h; a current speed of 0.75 gives a bonus of 900/h. The
        // +0.5f rounds the bonus to the nearest whole unit before truncation.
        long gatherSpeed = (long)(baseSpeed * 3600);
        string speedStr = string.Format("{0}/h", Utils.FormatThousands(gatherSpeed.ToString()));
        speedStr += string.Format("[43E024]+ {0}/h[-]", Utils.FormatThousands(((long)((currentSpeed - baseSpeed) * 3600 + 0.5f)).ToString()));
        return speedStr;
    }

    /// <summary>
    /// The config GatherRate after the benefit calculation "calc_alliance_resource_gather_speed"
    /// has been applied, in units per second; an unknown config gives 0.
    /// </summary>
    internal static float GetSuperMineBaseGatherRate(long allianceBuildingId)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(allianceBuildingId);
        if (info != null)
        {
            return ConfigManager.inst.DB_BenefitCalc.GetFinalData(info.GatherRate, "calc_alliance_resource_gather_speed");
        }
        return 0;
    }

    /// <summary>
    /// The boss counts as summoned when live boss data exists, or when the portal record carries a
    /// BossId above 0.
    /// </summary>
    internal static bool isAllianceBossSummoned()
    {
        AlliancePortalData dataBuilding = DB.DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        AllianceBossData dataActived = DBManager.inst.DB_AllianceBoss.GetAllianceBossData();

        if (dataActived != null)
        {
            return true;
        }
        else if (dataBuilding != null && dataBuilding.BossId > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Derives the portal's boss state from the boss data, the portal's cooldown and its energy; no
    /// portal and no boss gives INVALID.
    /// </summary>
    internal static AlliancePortalData.BossSummonState GetAlliancePortalBossSummonState()
    {
        AlliancePortalData data = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        // alliance_boss_donate_energy_max is read up front, so it must exist in the game config
        // even when the boss is already summoned.
        int bossEnergy = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_donate_energy_max").ValueInt;

        if (isAllianceBossSummoned())
        {
            AllianceBossData dataActived = DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
            if (dataActived != null)
            {
                int duration = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_duration").ValueInt;

                // ACTIVATED_TO_RALLY while the boss is younger than alliance_boss_duration
                // minutes. Duration 30, CTime 10000 and now 11000 give 10000 + 1800 - 11000 = 800,
                // which is still positive.
                if (dataActived.CTime + duration * 60 - NetServerTime.inst.ServerTimestamp > 0)
                {
                    return AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY;
                }
            }

            // A boss past its duration, or one marked only through the portal's BossId, reports
            // ACTIVATED.
            return AlliancePortalData.BossSummonState.ACTIVATED;
        }
        else
        {
            if (data != null)
            {
                // Not summoned: before CDTime the portal is cooling down. After it, the state is
                // CAN_ACTIVATE once CurrentEnergy has reached the maximum, and COOLING_DOWN_OVER
                // otherwise.
                int delta = NetServerTime.inst.ServerTimestamp - (int)data.CDTime;

                if (delta >= 0)
                {
                    if (data.CurrentEnergy >= bossEnergy)
                    {
                        return AlliancePortalData.BossSummonState.CAN_ACTIVATE;
                    }
                    else
                    {
                        return AlliancePortalData.BossSummonState.COOLING_DOWN_OVER;
                    }
                }
                else
                {
                    return AlliancePortalData.BossSummonState.COOLING_DOWN;
                }
            }
        }

        return AlliancePortalData.BossSummonState.INVALID;
    }

    /// <summary>
    /// Maps the boss state to a localization key and translates it; both activated states share the
    /// opened text.
    /// </summary>
    internal static string GetAllianceBossSummonState()
    {
        AlliancePortalData.BossSummonState state = GetAlliancePortalBossSummonState();

        string stateDesc = string.Empty;

        switch (state)
        {
            case  AlliancePortalData.BossSummonState.ACTIVATED:
            case AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY:
                stateDesc = "alliance_portal_status_opened";
                break;

            case AlliancePortalData.BossSummonState.CAN_ACTIVATE:
                stateDesc = "alliance_portal_status_ready";
                break;

            case AlliancePortalData.BossSummonState.COOLING_DOWN:
                stateDesc = "alliance_portal_status_cooldown";
                break;

            case AlliancePortalData.BossSummonState.COOLING_DOWN_OVER:
                stateDesc = "alliance_portal_status_cooldown_finished";
                break;
        }

        return Utils.XLAT(stateDesc);
    }


    /// <summary>
    /// Fills the localized tip for the current boss state with a formatted time. Active states get
    /// the seconds until the boss expires; the ready and cooldown-finished tips get a time of 0.
    /// </summary>
    internal static string GetAllianceBossSummonDesc()
    {
        AllianceBossData bossData =  DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
        AlliancePortalData portalData = DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();

        AlliancePortalData.BossSummonState state = GetAlliancePortalBossSummonState();

        string descTips = string.Empty;

        long time = 0;

        switch (state)
        {
            case AlliancePortalData.BossSummonState.ACTIVATED:
            case AlliancePortalData.BossSummonState.ACTIVATED_TO_RALLY:
                if (bossData != null)
                {
                    int duration = ConfigManager.inst.DB_GameConfig.GetData("alliance_boss_duration").ValueInt;
                    time = (bossData.CTime + duration * 60 - NetServerTime.inst.ServerTimestamp);
                }
                descTips = "alliance_portal_close_time";
                break;

            case AlliancePortalData.BossSummonState.CAN_ACTIVATE:
                descTips = "alliance_portal_ready_tip";
                break;

            case AlliancePortalData.BossSummonState.COOLING_DOWN:
                if (portalData != null)
                {
                    // Math.Abs turns the negative offset before CDTime into the seconds of
                    // cooldown still remaining.
                    time = Math.Abs(NetServerTime.inst.ServerTimestamp - portalData.CDTime);
                }
                descTips = "alliance_portal_cooldown_time";
                break;

            case AlliancePortalData.BossSummonState.COOLING_DOWN_OVER:
                descTips = "alliance_portal_dust_tip";
                break;

            default:
                break;
        }

        return string.Format(Utils.XLAT(descTips), Utils.FormatTime(time, true, false, true));
    }

    /// <summary>
    /// The alliance id owning the AcTroops of a fortress or temple tile; other tile types or
    /// missing data give 0.
    /// </summary>
    public static long GetAcOwnerAllianceId(TileData tileData)
    {
        switch (tileData.TileType)
        {
            case TileType.AllianceFortress:
                if (tileData.FortressData != null)
                {
                    return tileData.FortressData.AcOwnerAllianceID;
                }
                break;
            case TileType.AllianceTemple:
                if (tileData.TempleData != null)
                {
                    return tileData.TempleData.AcOwnerAllianceID;
                }
                break;
            default:
                break;
        }
        return 0;
    }

    /// <summary>
    /// The building config id of a fortress or temple tile, or 0 for a null tile, another tile type
    /// or missing data.
    /// </summary>
    public static long GetBuildingConfigId(TileData tileData)
    {
        long configId = 0;
        if (tileData != null)
        {
            if (tileData.TileType == TileType.AllianceFortress)
            {
                configId = tileData.FortressData != null ? tileData.FortressData.ConfigId : 0;
            }
            else if (tileData.TileType == TileType.AllianceTemple)
            {
                configId = tileData.TempleData != null ? tileData.TempleData.ConfigId : 0;
            }
        }

        return configId;
    }

    /// <summary>
    /// Looks up the icon path for the building type number in allIconpath.
    /// </summary>
    public static string GetIconPathByAllianceBuildingType(int type)
    {
       string iconPath =  "Texture/Alliance/tiles_alliance_fortress";

        allIconpath.TryGetValue(type,out iconPath);
        return iconPath;
    }

#endregion

#region 建筑公用方法

    /// <summary>
    /// Prefers the custom Name on the player's alliance record for the building. It falls back to
    /// the config's LocalName when there is no record, the name is empty, or the type is dragon,
    /// Valhalla or not listed. The config id must exist.
    /// </summary>
    public static string GetBuildName(long buildConfigID)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildConfigID);
        switch ((Building_Type)info.type)
        {

            case Building_Type.WatchTower:
            case Building_Type.Fortress:
                {
                    AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(buildConfigID);
                    if (data != null && !string.IsNullOrEmpty(data.Name))
                    {
                        return data.Name;
                    }
                    break;
                }
            case Building_Type.Warehouse:
                {
                    AllianceWareHouseData data = DB.DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(buildConfigID);
                    if (data != null && !string.IsNullOrEmpty(data.Name))
                    {
                        return data.Name;
                    }
                    break;
                }
            case Building_Type.Farm:
            case Building_Type.Sawmill:
            case Building_Type.Mine:
            case Building_Type.SilverMine:
                {
                    AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(buildConfigID);
                    if (data != null && !string.IsNullOrEmpty(data.Name))
                    {
                        return data.Name;
                    }
                    break;
                }
            case Building_Type.Hospital:
                {
                    AllianceHospitalData data = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(buildConfigID);
                    if (data != null && !string.IsNullOrEmpty(data.Name))
                    {
                        return data.Name;
                    }
                    break;
                }
            case Building_Type.Portal:
                {
                    // The portal name comes from the alliance's portal record, fetched without the
                    // config id.
                    AlliancePortalData data = DB.DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
                    if (data != null && !string.IsNullOrEmpty(data.Name))
                    {
                        return data.Name;
                    }
                    break;
                }
            case Building_Type.Dragon:
                return info.LocalName;
        }
        return info.LocalName;
    }

    /// <summary>
    /// Returns the Location of the player's alliance record for the building type, or (0,0,0) when
    /// there is none or the type is not listed. The config id must exist.
    /// </summary>
    public static Coordinate GetBuildCoordinate(long allianceBuildingConfigId)
    {
        Coordinate cord = new Coordinate(0, 0, 0);
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(allianceBuildingConfigId);
        switch ((Building_Type)info.type)
        {
            case Building_Type.WatchTower:
            case Building_Type.Fortress:
                {
                    AllianceFortressData data = DB.DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(allianceBuildingConfigId);
                    if (data != null)
                    {
                        cord = data.Location;
                    }
                    break;
                }
            case Building_Type.Warehouse:
                {
                    AllianceWareHouseData data = DB.DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(allianceBuildingConfigId);
                    if (data != null)
                    {
                        cord = data.Location;
                    }
                    break;
                }
            case Building_Type.Farm:
            case Building_Type.Sawmill:
            case Building_Type.Mine:
            case Building_Type.SilverMine:
                {
                    AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(allianceBuildingConfigId);
                    if (data != null)
                    {
                        cord = data.Location;
                    }
                    break;
                }
            case Building_Type.Portal:
                {
                    AlliancePortalData data = DB.DBManager.inst.DB_AlliancePortal.GetAlliancePortalDataByBuildingConfigId(allianceBuildingConfigId);
                    if (data != null)
                    {
                        cord = data.Location;
                    }
                    break;
                }
            case Building_Type.Dragon:
                {
                    AllianceTempleData data = DB.DBManager.inst.DB_AllianceTemple.GetAllianceTempleDataByBuildingConfigId(allianceBuildingConfigId);
                    if (data != null)
                    {
                        cord = data.Location;
                    }
                    break;
                }
            case Building_Type.Hospital:
                {
                    AllianceHospitalData data = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(allianceBuildingConfigId);
                    if (data != null)
                    {
                        cord = data.Location;
                    }
                    break;
                }
            case Building_Type.Valhalla:
                {
                    AllianceValhallaData data = DB.DBManager.inst.DB_AllianceValhalla.GetMyValhallaDataByBuildingConfigId(allianceBuildingConfigId);
                    if (data != null)
                    {
                        cord = data.Location;
                    }
                    break;
                }
        }
        return cord;
    }


    /// <summary>
    /// The same coordinate as GetBuildCoordinate, turned into its short display string.
    /// </summary>
    public static string GetBuildCoordinatesDesc(long allianceBuildingConfigId)
    {
        return GetBuildCoordinate(allianceBuildingConfigId).ToShortString();
    }

    /// <summary>
    /// Returns a two-line description for a warehouse, a resource mine or Valhalla, or a hospital.
    /// Other types and unknown config ids return null.
    /// </summary>
    public static string GetBuildDesc(long buildingConfigId)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (info != null)
        {
            switch ((Building_Type)info.type)
            {
                case Building_Type.Warehouse:
                    {
                        AllianceWareHouseData data = DB.DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(buildingConfigId);
                        if (data != null)
                        {
                            // Only a complete or frozen warehouse shows its stored resource
                            // weight; one still building or unfinished falls through to null.
                            if (data.CurrentState == AllianceWareHouseData.State.Complete || data.CurrentState == AllianceWareHouseData.State.Freeze)
                            {
                                return string.Format("{0}\r\n{1}", ScriptLocalization.Get("alliance_storehouse_total_resources_stored", true),
                                    Utils.FormatThousands(data.TotalResourceWeightStored.ToString()));
                            }
                        }
                        break;
                    }
                case Building_Type.Farm:
                case Building_Type.Sawmill:
                case Building_Type.Mine:
                case Building_Type.SilverMine:
                case Building_Type.Valhalla:
                    {
                        return GetSuperMineBuildDesc(buildingConfigId);
                    }
                case Building_Type.Hospital:
                    {
                        return GetHospitalBuildDesc(buildingConfigId);
                    }
            }
        }
        return null;
    }

    /// <summary>
    /// The lock check comes first: a building not yet unlocked by the alliance level gets the
    /// not-unlocked text and sets redColor. Otherwise the type-specific description is returned,
    /// and only the frozen warehouse sets redColor. An unknown config returns empty.
    /// </summary>
    public static string GetBuildStateDesc(long buildingConfigId,ref bool redColor)
    {
        redColor = false;
        string buildStateDesc = string.Empty;
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (info != null)
        {
            if (CheckBuildIsLock(buildingConfigId))
            {
                redColor = true;
                Alliance_LevelInfo levelData = ConfigManager.inst.DB_Alliance_Level.GetData(info.ReqAllianceLev);

                Dictionary<string, string> term = new Dictionary<string, string>();
                // The required level is filled into the localized text's parameter "0", taken from
                // the Alliance_Level of the ReqAllianceLev record.
                term.Add("0", levelData.Alliance_Level.ToString());
                buildStateDesc = ScriptLocalization.GetWithPara("alliance_fort_status_not_unlocked", term, true);
                return buildStateDesc;
            }

            switch ((Building_Type)info.type)
            {
                case Building_Type.WatchTower:
                case Building_Type.Fortress:
                    return GetFortressStateDesc(buildingConfigId);
                case Building_Type.Portal:
                    return GetAlliancePortalStateDesc(buildingConfigId);
                case Building_Type.Dragon:
                    return GetAllianceTempleStateDescByConfigId(buildingConfigId);
                case Building_Type.Warehouse:
                    return GetWarehouseStateDesc(buildingConfigId, ref redColor);
                case Building_Type.Farm:
                case Building_Type.Sawmill:
                case Building_Type.Mine:
                case Building_Type.SilverMine:
                    return GetSuperMineStateDesc(buildingConfigId);
                case Building_Type.Hospital:
                    return GetHospitalStateDesc(buildingConfigId);
                case Building_Type.Valhalla:
                    return GetValhallaStateDesc(buildingConfigId);
            }
        }
        return buildStateDesc;
    }

    /// <summary>
    /// Fills addTroopParam with the building's rally capacity and the troops the player already has
    /// there, then calls callback once the capacity has arrived. Wonder towers and wonders go
    /// through WonderUtils, fortresses through LoadMaxTroopCount, and other tiles through
    /// LoadAllianceBuildingMaxTroopCount.
    /// </summary>
    public static void LoadAddTroopCapacity(TileData tileData, AddTroopPopup.Parameter addTroopParam,bool isAcMarch, System.Action callback)
    {
        if (tileData.WonderTowerData != null && tileData.TileType == TileType.WonderTower)
        {
            DB.WonderTowerData towerData = tileData.WonderTowerData;
            WonderUtils.LoadWonderTowerCapacity(towerData.WORLD_ID, towerData.TOWER_ID, (long capacity) =>
            {
                addTroopParam.ownerRallyCapacity = capacity;
                addTroopParam.myCurrentTroopCount = GetMyTroopCount(towerData.Troops);
                if (callback != null)
                {
                    callback();
                }
            });
        }
        else if (tileData.WonderData != null && tileData.TileType == TileType.Wonder)
        {
            DB.WonderData wonderData = tileData.WonderData;
            WonderUtils.LoadWonderCapacity(wonderData.WORLD_ID, (long capacity) =>
            {
                addTroopParam.ownerRallyCapacity = capacity;
                addTroopParam.myCurrentTroopCount = GetMyTroopCount(wonderData.Troops);
                if (callback != null)
                {
                    callback();
                }
            });
        }
        else if (tileData.TileType == TileType.AllianceFortress)
        {
            DB.AllianceFortressData fortressData = tileData.FortressData;
            if (fortressData != null)
            {
                // LoadMaxTroopCount calls back even after a failed request, so the parameter then
                // gets whatever MaxTroopsCount the fortress already held.
                AllianceBuildUtils.LoadMaxTroopCount(fortressData, isAcMarch, delegate ()
                {
                    // isAcMarch decides both which capacity is requested and which troop list the
                    // player's current count is read from.
                    Dictionary<long, long> troops = isAcMarch ? fortressData.AcTroops : fortressData.Troops;
                    addTroopParam.ownerRallyCapacity = fortressData.MaxTroopsCount;
                    addTroopParam.myCurrentTroopCount = GetMyTroopCount(troops);
                    if (callback != null)
                    {
                        callback();
                    }
                });
            }

        }
        else
        {
            // This delegate runs only after a successful request, and the caller's callback only
            // when the tile's data for its type is present. A failed request or an unlisted type
            // does not call back.
            AllianceBuildUtils.LoadAllianceBuildingMaxTroopCount(tileData.Location, tileData.TileType,isAcMarch, delegate ()
            {
                switch (tileData.TileType)
                {
                    case TileType.AllianceHospital:
                        if (tileData.HospitalData != null)
                        {
                            addTroopParam.ownerRallyCapacity = tileData.HospitalData.MaxTroopsCount;
                            addTroopParam.myCurrentTroopCount = GetMyTroopCount(tileData.HospitalData.Troops);
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        break;
                    case TileType.AlliancePortal:
                        if (tileData.PortalData != null)
                        {
                            addTroopParam.ownerRallyCapacity = tileData.PortalData.MaxTroopsCount;
                            addTroopParam.myCurrentTroopCount = GetMyTroopCount(tileData.PortalData.Troops);
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        break;
                    case TileType.AllianceSuperMine:
                        if (tileData.SuperMineData != null)
                        {
                            addTroopParam.ownerRallyCapacity = tileData.SuperMineData.MaxTroopsCount;
                            addTroopParam.myCurrentTroopCount = GetMyTroopCount(tileData.SuperMineData.Troops);
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        break;
                    case TileType.AllianceTemple:
                        if (tileData.TempleData != null)
                        {
                            // As with the fortress, the temple reads the player's count from
                            // AcTroops or Troops depending on isAcMarch.
                            Dictionary<long, long> troops = isAcMarch ? tileData.TempleData.AcTroops : tileData.TempleData.Troops;
                            addTroopParam.ownerRallyCapacity = tileData.TempleData.MaxTroopsCount;
                            addTroopParam.myCurrentTroopCount = GetMyTroopCount(troops);
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        break;
                    case TileType.AllianceValhalla:
                        if (tileData.ValhallaData != null)
                        {
                            addTroopParam.ownerRallyCapacity = tileData.ValhallaData.MaxTroopsCount;
                            addTroopParam.myCurrentTroopCount = GetMyTroopCount(tileData.ValhallaData.Troops);
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        break;
                    case TileType.AllianceWarehouse:
                        if (tileData.WareHouseData != null)
                        {
                            addTroopParam.ownerRallyCapacity = tileData.WareHouseData.MaxTroopsCount;
                            addTroopParam.myCurrentTroopCount = GetMyTroopCount(tileData.WareHouseData.Troops);
                            if (callback != null)
                            {
                                callback();
                            }
                        }
                        break;
                    default:
                        break;
                }
            });
        }
    }

    /// <summary>
    /// Total troops of the player's march in the given uid-to-march map, or 0 when the player has
    /// none. A march record must exist whenever the uid is present.
    /// </summary>
    private static long GetMyTroopCount(Dictionary<long, long> troops)
    {
        long marchId = 0;
        if (troops.ContainsKey(PlayerData.inst.uid))
        {
            marchId = troops[PlayerData.inst.uid];
            MarchData march = DBManager.inst.DB_March.Get(marchId);
            return march.troopsInfo.totalCount;
        }
        return 0;
    }

    /// <summary>
    /// Sums the troops of every march that has a record, except those owned by leaderUID. Unlike
    /// the ExcludeLeader overloads above, rally_attack marches are not dropped.
    /// </summary>
    public static long GetTargetOwnedTroopCountExcludeLeader(Dictionary<long, long> troops, long leaderUID)
    {
        long count = 0;

        foreach (var marchID in troops.Values)
        {
            MarchData marchData = DB.DBManager.inst.DB_March.Get(marchID);
            if (marchData != null && marchData.ownerUid != leaderUID)
            {
                count += marchData.troopsInfo.totalCount;
            }
        }
        return count;
    }

    /// <summary>
    /// Maps the fortress's State string to a localization key. No record gives the not-built text.
    /// </summary>
    protected static string GetFortressStateDesc(long buildingConfigId)
    {
        DB.AllianceFortressData afd = DB.DBManager.inst.DB_AllianceFortress.GetMyFortressDataByBuildingConfigId(buildingConfigId);
        AllianceBuildingStaticInfo config = ConfigManager.inst.DB_AllianceBuildings.Get(buildingConfigId);
        if (afd == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }

        string localString = string.Empty;
        switch (afd.State)
        {
            case "unComplete":
                localString = "alliance_fort_status_not_complete";
                break;
            case "building":
                localString = "alliance_fort_player_status_constructing";
                break;
            case "unDefend":
                localString = "alliance_fort_status_not_garrisoned";
                break;
            case "defending":
                localString = "alliance_fort_player_status_defending";
                break;
            case "broken":
                localString = "alliance_fort_status_damaged";
                break;
            case "demolishing":
                localString = "alliance_fort_status_demolishing";
                break;
            default:
                break;

        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// No record gives the not-built text, and ClearAway set gives the closed text, both before the
    /// state is looked at. Of all the states, only Freeze turns redColor on.
    /// </summary>
    protected static string GetWarehouseStateDesc(long buildingConfigId, ref bool redColor)
    {
        redColor = false;
        DB.AllianceWareHouseData data = DB.DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseDataByBuildingConfigId(buildingConfigId);
        if (data == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }

        if (data.ClearAway != 0)
        {
            return Utils.XLAT("alliance_building_already_closed");
        }

        string localString = string.Empty;
        switch (data.CurrentState)
        {
            case AllianceWareHouseData.State.Building:
                localString = "alliance_fort_status_under_construction";
                break;
            case AllianceWareHouseData.State.Complete:
                localString = "alliance_storehouse_status_storing";
                break;
            case AllianceWareHouseData.State.Freeze:
                localString = "alliance_storehouse_status_frozen";
                redColor = true;
                break;
            case AllianceWareHouseData.State.UnComplete:
                localString = "alliance_fort_status_unfinished";
                break;
            default:
                break;
        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// Maps a resource mine's CurrentState to a localization key; a complete mine is labelled as
    /// gathering, and no record gives the not-built text.
    /// </summary>
    protected static string GetSuperMineStateDesc(long buildingConfigId)
    {
        DB.AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(buildingConfigId);
        if (data == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }

        string localString = string.Empty;
        switch (data.CurrentState)
        {
            case AllianceSuperMineData.State.BUILDING:
                localString = "alliance_fort_status_under_construction";
                break;
            case AllianceSuperMineData.State.COMPLETE:
                localString = "alliance_resource_building_status_gathering";
                break;
            case AllianceSuperMineData.State.FREEZE:
                localString = "alliance_storehouse_status_frozen";
                break;
            case AllianceSuperMineData.State.UNCOMPLETE:
                localString = "alliance_fort_status_unfinished";
                break;
            default:
                break;
        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// A complete portal is described by its boss summon state instead of a building state; no
    /// record gives the not-built text.
    /// </summary>
    protected static string GetAlliancePortalStateDesc(long buildingConfigId)
    {
        DB.AlliancePortalData data = DB.DBManager.inst.DB_AlliancePortal.GetAlliancePortalDataByBuildingConfigId(buildingConfigId);
        if (data == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }

        string localString = string.Empty;
        switch (data.CurrentState)
        {
            case AlliancePortalData.State.BUILDING:
                localString = "alliance_fort_status_under_construction";
                break;
            case AlliancePortalData.State.COMPLETE:
                return AllianceBuildUtils.GetAllianceBossSummonState();
            case AlliancePortalData.State.FREEZE:
                localString = "alliance_storehouse_status_frozen";
                break;
            case AlliancePortalData.State.UNCOMPLETE:
                localString = "alliance_fort_status_unfinished";
                break;
            default:
                break;
        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// Like the warehouse, a closed hospital gets the closed text first; a complete one reuses the
    /// storing label.
    /// </summary>
    protected static string GetHospitalStateDesc(long buildingConfigId)
    {
        DB.AllianceHospitalData data = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(buildingConfigId);
        if (data == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }
        if (data.ClearAway != 0)
        {
            return Utils.XLAT("alliance_building_already_closed");
        }

        string localString = string.Empty;
        switch (data.CurrentState)
        {
            case AllianceHospitalData.State.BUILDING:
                localString = "alliance_fort_status_under_construction";
                break;
            case AllianceHospitalData.State.COMPLETE:
                localString = "alliance_storehouse_status_storing";
                break;
            case AllianceHospitalData.State.FREEZE:
                localString = "alliance_storehouse_status_frozen";
                break;
            case AllianceHospitalData.State.UNCOMPLETE:
                localString = "alliance_fort_status_unfinished";
                break;
            default:
                break;
        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// Valhalla has no frozen label here; a complete one gets the ready text, and a closed one the
    /// closed text.
    /// </summary>
    protected static string GetValhallaStateDesc(long buildingConfigId)
    {
        DB.AllianceValhallaData data = DB.DBManager.inst.DB_AllianceValhalla.GetMyValhallaDataByBuildingConfigId(buildingConfigId);
        if (data == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }
        if (data.ClearAway != 0)
        {
            return Utils.XLAT("alliance_building_already_closed");
        }

        string localString = string.Empty;
        switch (data.CurrentState)
        {
            case AllianceValhallaData.State.BUILDING:
                localString = "alliance_fort_status_under_construction";
                break;
            case AllianceValhallaData.State.COMPLETE:
                localString = "alliance_hero_hall_status_ready";
                break;
            case AllianceValhallaData.State.UNCOMPLETE:
                localString = "alliance_fort_status_unfinished";
                break;
            default:
                break;
        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// Temple states use the same string-to-key mapping as the fortress, found by config id within
    /// the player's alliance.
    /// </summary>
    protected static string GetAllianceTempleStateDescByConfigId(long buildingConfigId)
    {
        DB.AllianceTempleData afd = DB.DBManager.inst.DB_AllianceTemple.GetAllianceTempleDataByBuildingConfigId(buildingConfigId);
        if (afd == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }

        string localString = string.Empty;
        switch (afd.State)
        {
            case "unComplete":
                localString = "alliance_fort_status_not_complete";
                break;
            case "building":
                localString = "alliance_fort_player_status_constructing";
                break;
            case "unDefend":
                localString = "alliance_fort_status_not_garrisoned";
                break;
            case "defending":
                localString = "alliance_fort_player_status_defending";
                break;
            case "broken":
                localString = "alliance_fort_status_damaged";
                break;
            case "demolishing":
                localString = "alliance_fort_status_demolishing";
                break;
            default:
                break;
        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// The same mapping, but found by temple record id, as GetAllianceBuildingStateString uses for
    /// a temple tile.
    /// </summary>
    protected static string GetAllianceTempleStateDescByBuildingId(long buildingId)
    {
        DB.AllianceTempleData afd = DB.DBManager.inst.DB_AllianceTemple.Get(buildingId);
        if (afd == null)
        {
            return ScriptLocalization.Get("alliance_fort_status_not_built", true);
        }

        string localString = string.Empty;
        switch (afd.State)
        {
            case "unComplete":
                localString = "alliance_fort_status_not_complete";
                break;
            case "building":
                localString = "alliance_fort_player_status_constructing";
                break;
            case "unDefend":
                localString = "alliance_fort_status_not_garrisoned";
                break;
            case "defending":
                localString = "alliance_fort_player_status_defending";
                break;
            case "broken":
                localString = "alliance_fort_status_damaged";
                break;
            case "demolishing":
                localString = "alliance_fort_status_demolishing";
                break;
            default:
                break;
        }
        return ScriptLocalization.Get(localString, true);
    }

    /// <summary>
    /// A complete mine shows the remaining-resources label with the extrapolated remainder on the
    /// next line, and a frozen mine shows the frozen text. Unfinished or building mines and missing
    /// records show an empty string.
    /// </summary>
    protected static string GetSuperMineBuildDesc(long buildingConfigId)
    {
        DB.AllianceSuperMineData data = DB.DBManager.inst.DB_AllianceSuperMine.GetSuperMineDataByBuildingConfigId(buildingConfigId);
        if (data == null)
        {
            return string.Empty;
        }
        long remainResource = AllianceBuildUtils.GetSuperMineRemainingResources(buildingConfigId);
        switch (data.CurrentState)
        {
            case AllianceSuperMineData.State.UNCOMPLETE:
            case AllianceSuperMineData.State.BUILDING:
                return string.Empty;
            case AllianceSuperMineData.State.COMPLETE:
                string complete = ScriptLocalization.Get("alliance_resource_building_resources_remaining", true);
                complete += "\n" + Utils.FormatThousands(remainResource.ToString());
                return complete;
            case AllianceSuperMineData.State.FREEZE:
                return ScriptLocalization.Get("alliance_storehouse_status_frozen", true);
            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// A complete hospital shows the wounded-troops label with GetInjuredTroopCount on the next
    /// line, and a frozen one shows the frozen text. Other states and missing records show an empty
    /// string.
    /// </summary>
    private static string GetHospitalBuildDesc(long buildingConfigId)
    {
        DB.AllianceHospitalData data = DB.DBManager.inst.DB_AllianceHospital.GetMyHospitalDataByBuildingConfigId(buildingConfigId);
        if (data == null)
        {
            return string.Empty;
        }
        switch (data.CurrentState)
        {
            case AllianceHospitalData.State.UNCOMPLETE:
            case AllianceHospitalData.State.BUILDING:
                return string.Empty;
            case AllianceHospitalData.State.COMPLETE:
                return string.Format("{0}\r\n{1}", ScriptLocalization.Get("alliance_hospital_wounded_troops", true),
                    Utils.FormatThousands(data.GetInjuredTroopCount().ToString()));
            case AllianceHospitalData.State.FREEZE:
                return ScriptLocalization.Get("alliance_storehouse_status_frozen", true);
            default:
                return string.Empty;
        }
    }


#endregion
}
