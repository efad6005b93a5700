/*
 * Gives rally and reinforcement screens one view over the buildings a rally can target: alliance
 * fortresses, alliance temples, the wonder and wonder towers. The static Create methods choose the
 * subclass from map coordinates or from a rally record. Each subclass looks up its database record
 * lazily, by id or otherwise by coordinates, and caches it once found. MaxCount is refreshed by
 * Ready: fortresses and temples go through AllianceBuildUtils, while the wonder and towers request
 * their capacity and owner capacity from the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;
using System;

public class RallyBuildingData
{
    /// <summary>
    /// 0 when built from coordinates unless Create sets it afterwards; the subclasses test id &gt;
    /// 0 to choose between a lookup by id and one by x and y.
    /// </summary>
    protected long id;

    /// <summary>
    /// Backing value for the base Location, which towers use as-is and on which their record key
    /// depends.
    /// </summary>
    private Coordinate coordinate = Coordinate.zero;

    /// <summary>
    /// Stays -1 when the object is built from an id.
    /// </summary>
    protected long x = -1;

    protected long y = -1;

    public RallyBuildingData(long x, long y)
    {
        this.x = x;
        this.y = y;
        
    }

    public RallyBuildingData(long id)
    {
        this.id = id;
    }

    public enum DataType
    {
        None = 0,
        Fortress,
        Temple,
        Wonder,
        Tower
    }

    /// <summary>
    /// A plain RallyBuildingData reports these defaults: an empty name, a null march list, owner 0,
    /// capacity 0 and type None.
    /// </summary>
    public virtual string BuildName
    {
        get
        {
            return string.Empty;
        }
    }

    public virtual List<MarchData> MarchList
    {
        get { return null; }
    }

    public virtual long OwnerID
    {
        get
        {
            return 0;
        }
    }

    public virtual long MaxCount
    {
        get
        {
            return 0;
        }
    }

    public virtual Coordinate Location
    {
        get
        {
            return coordinate;
        }
        set
        {
            coordinate = value;
        }
    }

    public virtual MarchAllocDlg.MarchType ReinforceMarchType
    {
        get
        {
            return MarchAllocDlg.MarchType.reinforce;
        }
    }

    public virtual DataType Type
    {
        get
        {
            return DataType.None;
        }
    }

    /// <summary>
    /// Loads whatever the building needs before MaxCount is read and then calls callBack; the base
    /// version never calls it.
    /// </summary>
    public virtual void Ready(Action callBack)
    {

    }

    public long ID
    {
        get
        {
            return id;
        }
    }

    /// <summary>
    /// Only fortresses and temples count, so a wonder or tower location returns false.
    /// </summary>
    public static bool TargetIsBuilding(int x, int y)
    {
        var fortData = DBManager.inst.DB_AllianceFortress.Get(x, y);
        var templeData = DBManager.inst.DB_AllianceTemple.Get(x, y);

        return fortData != null || templeData != null;
    }

    public static bool TargetIsBuilding(long id)
    {
        var fortData = DBManager.inst.DB_AllianceFortress.Get(id);
        var templeData = DBManager.inst.DB_AllianceTemple.Get(id);

        return fortData != null || templeData != null;
    }

    /// <summary>
    /// The fortress is checked before the temple, so a coordinate holding both gives a fortress.
    /// The id is copied onto the result so that later lookups go by id and not by coordinates;
    /// returns null when neither building exists.
    /// </summary>
    public static RallyBuildingData Create(long x, long y)
    {
        var fortData = DBManager.inst.DB_AllianceFortress.Get(x, y);
        if (fortData != null)
        {
            RallyBuildingData bData = new RallyFortressData(x, y);
            bData.id = fortData.fortressId;
            return bData;
        }

        var templeData = DBManager.inst.DB_AllianceTemple.Get(x, y);
        if (templeData != null)
        {
            RallyBuildingData bData = new RallyTempleData(templeData.templeId);
            bData.id = templeData.templeId;
            return bData;
        }

        return null;
    }

    /// <summary>
    /// Resolves the building that a rally targets. The rally's fortressId is tried first as a
    /// fortress id and then as a temple id; otherwise the rally location decides between the
    /// wonder, whose id is the location's K, and a tower. A tower also needs an altar id from the
    /// alliance war manager's map, which only war list or detail replies fill, so a tower rally
    /// read before them gives null.
    /// </summary>
    public static RallyBuildingData Create(long rallyId)
    {
        var rallyData = DBManager.inst.DB_Rally.Get(rallyId);
        if (rallyData == null)
        {
            return null;
        }

        var fortData = DBManager.inst.DB_AllianceFortress.Get(rallyData.fortressId);
        if (fortData != null)
        {
            return new RallyFortressData(rallyData.fortressId);
        }

        var templeData = DBManager.inst.DB_AllianceTemple.Get(rallyData.fortressId);
        if (templeData != null)
        {
            return new RallyTempleData(rallyData.fortressId);
        }

        if (WonderUtils.IsWonder(rallyData.location))
        {
            return new RallyWonderData(rallyData.location.K);
        }
        else if (WonderUtils.IsWonderTower(rallyData.location))
        {
            long altarId = PlayerData.inst.allianceWarManager.GetRallyWonderData(rallyData.rallyId);
            if (altarId > -1)
            {
                // Location is set in the initializer because the tower record key is built from
                // Location.K the first time Tower is read.
                return new RallyTowerData(altarId)
                {
                    Location = rallyData.location
                };
            }
        }
        return null;
    }
}

public class RallyFortressData : RallyBuildingData
{
    private AllianceFortressData _fortressData;
    public RallyFortressData(long x, long y)
        : base(x, y)
    {
    }

    public RallyFortressData(long id)
        : base(id)
    {
    }

    /// <summary>
    /// The record is cached only once it is found; a null result is looked up again on the next
    /// access.
    /// </summary>
    private AllianceFortressData FortressData
    {
        get
        {
            if (_fortressData == null)
            {
                if (id > 0)
                {
                    _fortressData = DBManager.inst.DB_AllianceFortress.Get(id);
                }
                else
                {
                    _fortressData = DBManager.inst.DB_AllianceFortress.Get(x, y);
                }
            }
            return _fortressData;
        }
    }

    public override string BuildName
    {
        get
        {
            // These getters read FortressData without a null check and assume the fortress record
            // exists locally.
            return AllianceBuildUtils.GetFortressName(FortressData.fortressId);
        }
    }

    public override long MaxCount
    {
        get
        {
            return FortressData.MaxTroopsCount;
        }
    }

    public override long OwnerID
    {
        get
        {
            return AllianceBuildUtils.GetFortressOwner(FortressData.fortressId);
        }
    }

    public override DataType Type
    {
        get
        {
            return DataType.Fortress;
        }
    }

    public override Coordinate Location
    {
        get
        {
            return FortressData.Location;
        }
    }

    public override List<MarchData> MarchList
    {
        get { return AllianceBuildUtils.GetMarchsByFortressID(FortressData.fortressId); }
    }

    public override MarchAllocDlg.MarchType ReinforceMarchType
    {
        get
        {
            return MarchAllocDlg.MarchType.fortressReinforce;
        }
    }

    /// <summary>
    /// Hands the cached record, false and callBack to AllianceBuildUtils.LoadMaxTroopCount.
    /// </summary>
    public override void Ready(Action callBack)
    {
        AllianceBuildUtils.LoadMaxTroopCount(FortressData, false, callBack);
    }
}

public class RallyTempleData:RallyBuildingData
{
    private AllianceTempleData _templeData;
    public RallyTempleData(int x, int y)
        : base(x, y)
    {
    }
    public RallyTempleData(long id)
        : base(id)
    {
    }

    /// <summary>
    /// Same lazy lookup as the fortress: by id when it is positive, otherwise by x and y, cached
    /// once found.
    /// </summary>
    private AllianceTempleData TempleData
	{
        get
        {
            if (_templeData == null)
            {
                if (id > 0)
                {
                    _templeData = DBManager.inst.DB_AllianceTemple.Get(id);
                }
                else
                {
                    _templeData = DBManager.inst.DB_AllianceTemple.Get(x, y);
                }
            }
            return _templeData;
        }
    }

    public override void Ready(Action callBack)
    {
        AllianceBuildUtils.LoadMaxTroopCount(TempleData, callBack);
    }

    public override string BuildName
    {
        get
        {
            return AllianceBuildUtils.GetAllianceTempleName(TempleData.templeId);
        }
    }

    public override Coordinate Location
    {
        get
        {
            return TempleData.Location;
        }
    }

    public override List<MarchData> MarchList
    {
        get { return AllianceBuildUtils.GetMarchsByAllianceTempID(TempleData.templeId); }
    }

    public override long OwnerID
    {
        get
        {
            return AllianceBuildUtils.GetDragonAltarOwner(TempleData.templeId);
        }
    }

    public override DataType Type
    {
        get
        {
            return DataType.Temple;
        }
    }

    public override long MaxCount
    {
        get
        {
            return TempleData.MaxTroopsCount;
        }
    }

    public override MarchAllocDlg.MarchType ReinforceMarchType
    {
        get
        {
            return MarchAllocDlg.MarchType.templeReinforce;
        }
    }
}

/// <summary>
/// A wonder tower; id holds the altar id from the rally-to-altar map, and the record key combines
/// it with Location.K.
/// </summary>
public class RallyTowerData:RallyBuildingData
{
    private WonderTowerData _tower;
    public RallyTowerData(int x,int y)
        : base(x,y)
    {
    }
    public RallyTowerData(long id)
        : base(id)
    {
    }

    private WonderTowerData Tower
    {
        get
        {
            if (_tower == null)
            {
                // The key comes from the altar id and the K of Location, so Location has to be set
                // before the first access.
                long key = DBManager.inst.DB_WonderTower.GetWonderTowerTableKey(id, Location.K);
                _tower = DBManager.inst.DB_WonderTower.Get(key);
            }
            return _tower;
        }
    }

    public override string BuildName
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get("throne_minwonder_name", true);
        }
    }

    public override long MaxCount
    {
        get
        {
            return Tower.MaxTroopsCount;
        }
    }

    public override List<MarchData> MarchList
    {
        get { 
            // Rebuilds the key from the record's own tower and world ids, not from id and
            // Location.
            long key = DBManager.inst.DB_WonderTower.GetWonderTowerTableKey(Tower.TOWER_ID, Tower.WORLD_ID);
               return DBManager.inst.DB_WonderTower.GetMarchsByWonderTowerKey(key); }
    }

    /// <summary>
    /// Asks the server for the tower's capacity and leader capacity and stores them on the cached
    /// record. A value that is missing, empty or not numeric leaves the record unchanged. callBack
    /// runs after the reply whether or not the request succeeded.
    /// </summary>
    public override void Ready(Action callBack)
    {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("world_id", Tower.WORLD_ID);
        postData.Add("tower_id", Tower.TOWER_ID);

        RequestManager.inst.SendRequest("wonder:getWonderCapacity", postData, (ret, orgData) =>
        {
            if (ret)
            {
                Hashtable data = orgData as System.Collections.Hashtable;
                string capacityStr = string.Empty;
                if (data != null && data.ContainsKey("capacity"))
                {
                    capacityStr = data["capacity"].ToString();
                }
                if (Tower != null && !string.IsNullOrEmpty(capacityStr))
                {
                    long capacity = 0;
                    if (long.TryParse(capacityStr, out capacity))
                    {
                        Tower.MaxTroopsCount = capacity;
                    }

                    // A capacity of -5 is stored and then raised to 0.
                    if (Tower.MaxTroopsCount < 0)
                        Tower.MaxTroopsCount = 0;
                }

                string ownerCapacityStr = string.Empty;
                if (data != null && data.ContainsKey("ownerCapacity"))
                {
                    ownerCapacityStr = data["ownerCapacity"].ToString();
                }
                if (Tower != null && !string.IsNullOrEmpty(ownerCapacityStr))
                {
                    long ownerCapacity = 0;
                    if (long.TryParse(ownerCapacityStr, out ownerCapacity))
                    {
                        Tower.LeaderTroopsCount = ownerCapacity;
                    }
                    if (Tower.LeaderTroopsCount < 0)
                        Tower.LeaderTroopsCount = 0;
                }
            }
            if (callBack != null)
            {
                callBack();
            }
        }, true);
    }

    public override MarchAllocDlg.MarchType ReinforceMarchType
    {
        get
        {
            return MarchAllocDlg.MarchType.wonderReinforce;
        }
    }

    public override DataType Type
    {
        get
        {
            return DataType.Tower;
        }
    }
}

/// <summary>
/// The wonder itself; id is the K of its location, as passed by Create, and also the key for the
/// wonder record.
/// </summary>
public class RallyWonderData : RallyBuildingData
{
    private WonderData _wonder;
    public RallyWonderData(int x, int y)
        : base(x, y)
    {

    }
    public RallyWonderData(long id)
        : base(id)
    {

    }

    private WonderData Wonder
    {
        get
        {
            if (_wonder == null)
            {
                _wonder = DB.DBManager.inst.DB_Wonder.Get(id);
            }
            return _wonder;
        }
    }

    public override string BuildName
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get("throne_wonder_name", true);
        }
    }

    /// <summary>
    /// Built on each read from the shared wonder location with K replaced by id, so id 3 gives the
    /// wonder coordinate with K = 3.
    /// </summary>
    public override Coordinate Location
    {
        get
        {
            Coordinate loca = WonderUtils.GetWonderLocation();
            loca.K = (int)id;
            return loca;
        }
    }

    public override List<MarchData> MarchList
    {
        get { return DBManager.inst.DB_Wonder.GetMarchsByWonderID(Wonder.WORLD_ID); }
    }

    public override long MaxCount
    {
        get
        {
            return Wonder.MaxTroopsCount;
        }
    }

    /// <summary>
    /// Always -1: the wonder reports no owner id through this property.
    /// </summary>
    public override long OwnerID
    {
        get
        {
            return -1;
        }
    }

    /// <summary>
    /// Same capacity request as the tower, but keyed only by the wonder's world id. The results go
    /// to the cached wonder record with the same clamp to 0, and callBack runs whether or not the
    /// request succeeded.
    /// </summary>
    public override void Ready(Action callBack)
    {
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData.Add("world_id", Wonder.WORLD_ID);

        RequestManager.inst.SendRequest("wonder:getWonderCapacity", postData, (ret, orgData) =>
        {
            if (ret)
            {
                Hashtable data = orgData as System.Collections.Hashtable;
                string capacityStr = string.Empty;
                if (data != null && data.ContainsKey("capacity"))
                {
                    capacityStr = data["capacity"].ToString();
                }
                if (Wonder != null && !string.IsNullOrEmpty(capacityStr))
                {
                    long capacity = 0;
                    if (long.TryParse(capacityStr, out capacity))
                    {
                        Wonder.MaxTroopsCount = capacity;
                    }

                    if (Wonder.MaxTroopsCount < 0)
                        Wonder.MaxTroopsCount = 0;
                }

                string ownerCapacityStr = string.Empty;
                if (data != null && data.ContainsKey("ownerCapacity"))
                {
                    ownerCapacityStr = data["ownerCapacity"].ToString();
                }
                if (Wonder != null && !string.IsNullOrEmpty(ownerCapacityStr))
                {
                    long ownerCapacity = 0;
                    if (long.TryParse(ownerCapacityStr, out ownerCapacity))
                    {
                        Wonder.LeaderTroopsCount = ownerCapacity;
                    }
                    if (Wonder.LeaderTroopsCount < 0)
                        Wonder.LeaderTroopsCount = 0;
                }
            }
            if (callBack != null)
            {
                callBack();
            }
        }, true);
    }

    public override MarchAllocDlg.MarchType ReinforceMarchType
    {
        get
        {
            return MarchAllocDlg.MarchType.wonderReinforce;
        }
    }

    public override DataType Type
    {
        get
        {
            return DataType.Wonder;
        }
    }
}
