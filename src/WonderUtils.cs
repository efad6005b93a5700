/*
 * Collects helpers for the kingdom wonder and its four towers: fixed map coordinates with lookups
 * by location, server requests that read a capacity value, localized tower names, tower prefab
 * names, and opening the kingdom treasury popup. The request helpers pass their result to the
 * given callback only when the request succeeds.
 */
using UnityEngine;
using System.Collections;
using System;
using DB;
using I2.Loc;

public static class WonderUtils {


    static Action<bool, object> dog;
    /// <summary>
    /// Only X and Y of these points are compared below, so the remaining field of a location never
    /// affects a match.
    /// </summary>
    static readonly Coordinate WONDER = new Coordinate(0, 640, 1274);
    static readonly Coordinate TOWER1 = new Coordinate(0, 640, 1270);
    static readonly Coordinate TOWER2 = new Coordinate(0, 648, 1278);
    static readonly Coordinate TOWER3 = new Coordinate(0, 640, 1286);
    static readonly Coordinate TOWER4 = new Coordinate(0, 632, 1278);
    public static bool IsWonder(Coordinate location)
    {

        // Example: (640, 1274) is the wonder, while (640, 1270) is tower 1 and not the wonder.
        return location.X == WONDER.X && location.Y == WONDER.Y;
    }

    public static Coordinate GetWonderLocation()
    {
        return WONDER;
    }

    public static bool IsWonderTower(Coordinate location)
    {

        // True for exactly the four tower points; the wonder point itself gives false.
        return (location.X == TOWER1.X && location.Y == TOWER1.Y)
            || (location.X == TOWER2.X && location.Y == TOWER2.Y)
            || (location.X == TOWER3.X && location.Y == TOWER3.Y)
            || (location.X == TOWER4.X && location.Y == TOWER4.Y);
    }

    public static long GetWonderTowerID(Coordinate location)
    {
        // Returns 1 to 4 by matching one of the tower points, else 0; for example, (648, 1278)
        // gives 2.
        if (location.X == TOWER1.X)
            if (location.Y == TOWER1.Y)
                return 1;

        if (location.X == TOWER2.X)
            if (location.Y == TOWER2.Y)
                return 2;

        if (location.X == TOWER3.X)
            if (location.Y == TOWER3.Y)
                return 3;

        if (location.X == TOWER4.X)
            if (location.Y == TOWER4.Y)
                return 4;

        return 0;
    }

    /// <summary>
    /// 获得世界最大行军队伍数
    /// </summary>
    public static void LoadWonderMaxTroopCount(long kingdomId,Action<long> callback)
    {

        Hashtable hash = new Hashtable();
        hash.Add("kingdom_id", kingdomId);
        // count stays 0 when the reply is not a Hashtable or has no capacity entry, and the reply
        // is also handed to WonderFlagManager. On a failed request the callback is not called.
        RequestManager.inst.SendRequest("wonder:loadWonderData", hash, (ret, data) => {
            if (ret)
            {
                long count = 0;
                Hashtable h = data as Hashtable;
                if (h != null)
                {
                    DatabaseTools.UpdateData(h, "capacity", ref count);
                    WonderFlagManager.Instance.Parse(h);
                }

                if (callback != null)
                {
                    callback(count);
                }
            }
        });
    }

    public static void LoadWonderTowerMaxTroopCount(long kingdomId,long towerId,Action<long> callback)
    {

        Hashtable hash = new Hashtable();
        hash.Add("kingdom_id", kingdomId);
        hash.Add("tower_id", towerId);

        // Same as the wonder load, but on the tower endpoint with tower_id added; flags are not
        // parsed here.
        RequestManager.inst.SendRequest("wonder:loadWonderTowerData", hash, (ret, data) => {
            if(ret)
            {
                long count = 0;
                Hashtable h = data as Hashtable;
                if (h != null)
                {
                    DatabaseTools.UpdateData(h, "capacity", ref count);
                }

                if (callback != null)
                {
                    callback(count);
                }
            }
        });
    }


    public static void LoadWonderCapacity(long kingdomID, Action<long> callback)
    {
        Hashtable hash = new Hashtable();
        // The capacity endpoint is keyed by world_id rather than kingdom_id.
        hash.Add("world_id", kingdomID);
        RequestManager.inst.SendRequest("wonder:getWonderCapacity", hash, (ret, data) => {
            if (ret)
            {
                long count = 0;
                Hashtable h = data as Hashtable;
                if (h != null)
                {
                    DatabaseTools.UpdateData(h, "capacity", ref count);
                }

                if (callback != null)
                {
                    callback(count);
                }
            }
        });
    }

    public static void LoadWonderTowerCapacity(long kingdomID,long towerID, Action<long> callback)
    {
        Hashtable hash = new Hashtable();
        hash.Add("world_id", kingdomID);
        hash.Add("tower_id", towerID);
        // Uses the same endpoint as LoadWonderCapacity, adding tower_id to the request.
        RequestManager.inst.SendRequest("wonder:getWonderCapacity", hash, (ret, data) => {
            if (ret)
            {
                long count = 0;
                Hashtable h = data as Hashtable;
                if (h != null)
                {
                    DatabaseTools.UpdateData(h, "capacity", ref count);
                }

                if (callback != null)
                {
                    callback(count);
                }
            }
        });
    }

    public static string GetWonderTowerName(int towerId)
    {
        // Ids 1 to 4 map to localization keys such as throne_miniwonder_3_name; any other id gives
        // an empty string.
        if(towerId >= 1 && towerId <= 4)
        {
            return Utils.XLAT("throne_miniwonder_" + towerId + "_name");
        }

        return string.Empty;
    }

    public static string GetWonderTowerPrefabName(int towerId)
    {
        switch (towerId)
        {
            case 1:
                return "tower_northern01_01";
            case 2:
                return "tower_northern01_02";
            case 3:
                return "tower_northern02_01";
            case 4:
                return "tower_northern02_02";
            // Any id outside 1 to 4 gets the tower 1 prefab.
            default:
                return "tower_northern01_01";
        }

    }

    public static void ShowKingdomTreasury(long kingdomId)
    {

        Hashtable hash = new Hashtable();
        hash.Add("kingdom_id", kingdomId);
        // The popup opens only on success, with the raw reply passed as its treasury data.
        RequestManager.inst.SendRequest("king:loadTreasuryHouseData", hash, (ret, data) => {
            if (ret)
            {
                KingdomTreasuryPopup.Parameter dlgParam = new KingdomTreasuryPopup.Parameter();
                dlgParam.kingdomTreasuryData = data as Hashtable;
                UI.UIManager.inst.OpenPopup("Wonder/KingdomTreasuryPopup", dlgParam);
            }
        });
    }
}
