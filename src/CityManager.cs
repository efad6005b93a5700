using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>
/// The player's own city: its id, name and location, its buildings (the "city_map" rows of the
/// city in DBManager, one BuildingItem each), their levels and build queues, the resource income
/// and storage of the resource buildings, and the build and upgrade requests. PlayerData makes the
/// one instance (PlayerData.CityData) and calls Init, then LoadCityIDs and LoadCityData with the
/// login data.
/// </summary>
public class CityManager
{
    /// <summary>
    /// Resources of the city, gold last.
    /// </summary>
    public enum ResourceTypes
    {
        FOOD,
        WOOD,
        SILVER,
        ORE,
        GOLD,
    }

    /// <summary>
    /// One building of the player's city: a view of its "city_map" row, so its fields always show
    /// the row as the server last sent it. Its job is the build job while it is constructed,
    /// upgraded or demolished, and the training job (troops, healing, a resource boost) otherwise.
    /// </summary>
    public class BuildingItem
    {
        private CityMapData _data;

        public BuildingItem(CityMapData data)
        {
            _data = data;
        }

        internal CityMapData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public long mID
        {
            get { return _data.buildingId; }
        }

        public long mBuildingId
        {
            get { return _data.buildingId; }
        }

        public long mCityId
        {
            get { return _data.cityId; }
        }

        public string mType
        {
            get { return _data.type; }
        }

        public long mLevel
        {
            get { return _data.level; }
        }

        public long mSlotId
        {
            get { return _data.slotId; }
        }

        public long mGloryLevel
        {
            get { return _data.gloryLevel; }
        }

        /// <summary>
        /// The building's job while it is a construction or demolition, otherwise 0.
        /// </summary>
        public long mBuildingJobID
        {
            get { return IsBuildJob(_data.jobId) ? _data.jobId : 0; }
        }

        /// <summary>
        /// The building's job when it is no construction or demolition (training, healing, a
        /// resource boost), otherwise 0.
        /// </summary>
        public long mTrainingJobID
        {
            get { return _data.jobId != 0 && !IsBuildJob(_data.jobId) ? _data.jobId : 0; }
        }

        /// <summary>
        /// True while finished troops (or a finished item) wait in the building to be collected.
        /// </summary>
        public bool mInBuilding
        {
            get { return _data.inBuildingData.Count > 0; }
        }

        public List<InBuildingData> inBuildingData
        {
            get { return _data.inBuildingData; }
        }

        /// <summary>
        /// Config id of the building's current level, e.g. "barracks_5".
        /// </summary>
        public string mTypeId
        {
            get { return _data.typeId; }
        }

        /// <summary>
        /// True while the building job runs.
        /// </summary>
        public bool IsInFlux
        {
            get { return JobManager.Instance.GetUnfinishedJob(mBuildingJobID) != null; }
        }

        private static bool IsBuildJob(long jobId)
        {
            if (jobId == 0)
            {
                return false;
            }
            JobHandle job = JobManager.Instance.GetJob(jobId);
            if (job == null)
            {
                return false;
            }
            JobEvent evt = job.GetJobEvent();
            return evt == JobEvent.JOB_BUILDING_CONSTRUCTION || evt == JobEvent.JOB_BUILDING_DECONSTRUCTION;
        }

        /// <summary>
        /// The building type of a config id: "barracks" for "barracks_5". The building table is
        /// asked first; an id it does not know loses its level suffix.
        /// </summary>
        public static string GetBuildingTypeByTypeId(string typeId)
        {
            if (string.IsNullOrEmpty(typeId))
            {
                return string.Empty;
            }
            if (ConfigManager.inst != null && ConfigManager.inst.DB_Building != null)
            {
                BuildingInfo info = ConfigManager.inst.DB_Building.GetData(typeId);
                if (info != null && !string.IsNullOrEmpty(info.Type))
                {
                    return info.Type;
                }
            }
            int sep = typeId.LastIndexOf('_');
            long level;
            if (sep > 0 && long.TryParse(typeId.Substring(sep + 1), out level))
            {
                return typeId.Substring(0, sep);
            }
            return typeId;
        }
    }

    private const string QUEUE_FREE = "free";
    private const string QUEUE_CHARGE = "charge";

    /// <summary>
    /// Building levels per icon (model) level: levels 1-4 use icon 1, 5-9 icon 2 and so on, up to
    /// the last icon.
    /// </summary>
    private const int LEVELS_PER_ICON = 5;
    private const int MAX_ICON_LEVEL = 7;

    private static CityManager _inst;

    private readonly List<long> _cityIds = new List<long>();
    private long _cityId;
    private readonly Dictionary<long, BuildingItem> _buildings = new Dictionary<long, BuildingItem>();
    private bool _listening;
    private CityMapData _removing;

    /// <summary>
    /// Food, wood, silver, ore and gold now, whenever the city's resources or the player's gold
    /// change.
    /// </summary>
    public event Action<long, long, long, long, long> onResourcesUpdated;

    /// <summary>
    /// A building came into the city (new row).
    /// </summary>
    public event Action<BuildingItem> onBuildingAdded;

    /// <summary>
    /// A building's row changed (level, job, what it holds).
    /// </summary>
    public event Action<BuildingItem> onBuildingUpdated;

    /// <summary>
    /// A building left the city (demolished).
    /// </summary>
    public event Action<BuildingItem> onBuildingRemoved;

    /// <summary>
    /// The instance PlayerData made.
    /// </summary>
    public static CityManager inst
    {
        get { return _inst; }
    }

    public void Init()
    {
        _inst = this;
    }

    public void Dispose()
    {
        StopListening();
        _buildings.Clear();
        _cityIds.Clear();
        _cityId = 0;
        if (_inst == this)
        {
            _inst = null;
        }
    }

    #region city

    /// <summary>
    /// Reads the player's city ids (a list, or a single id); the first is the player's city.
    /// </summary>
    public void LoadCityIDs(object orgData)
    {
        _cityIds.Clear();
        ArrayList list = orgData as ArrayList;
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                long id = 0;
                if (list[i] != null && long.TryParse(list[i].ToString(), out id) && id != 0)
                {
                    _cityIds.Add(id);
                }
            }
        }
        else if (orgData != null)
        {
            long id = 0;
            if (long.TryParse(orgData.ToString(), out id) && id != 0)
            {
                _cityIds.Add(id);
            }
        }
        _cityId = _cityIds.Count > 0 ? _cityIds[0] : 0;
    }

    /// <summary>
    /// Builds the building list from the city's "city_map" rows and follows their changes from
    /// now on.
    /// </summary>
    public void LoadCityData()
    {
        _buildings.Clear();
        if (DBManager.inst == null || DBManager.inst.DB_CityMap == null)
        {
            return;
        }
        List<CityMapData> rows = DBManager.inst.DB_CityMap.GetByUid_CityId(PlayerData.inst.uid, _cityId);
        for (int i = 0; i < rows.Count; i++)
        {
            _buildings[rows[i].buildingId] = new BuildingItem(rows[i]);
        }
        StartListening();
        PublishResources();
    }

    public int GetCityID()
    {
        return (int)_cityId;
    }

    public List<long> CityIDs
    {
        get { return _cityIds; }
    }

    /// <summary>
    /// The city's row in DBManager.
    /// </summary>
    public CityData MyCityData
    {
        get
        {
            if (DBManager.inst == null || DBManager.inst.DB_City == null)
            {
                return null;
            }
            return DBManager.inst.DB_City.Get(_cityId);
        }
    }

    /// <summary>
    /// Where the city stands on the world map (kingdom K, X, Y).
    /// </summary>
    public Coordinate Location
    {
        get
        {
            CityData city = MyCityData;
            return city != null ? city.cityLocation : new Coordinate();
        }
    }

    public string GetName()
    {
        CityData city = MyCityData;
        return city != null ? city.cityName : string.Empty;
    }

    /// <summary>
    /// Takes the new name at once after a rename the server accepted.
    /// </summary>
    public void SetCityName(string name)
    {
        CityData city = MyCityData;
        if (city != null && name != null)
        {
            city.cityName = name;
        }
    }

    /// <summary>
    /// Changes the home troop count of a troop id by amount, never below zero.
    /// </summary>
    public void OffsetTroopTypeCount(string troopId, int amount)
    {
        CityData city = MyCityData;
        if (city == null || string.IsNullOrEmpty(troopId))
        {
            return;
        }
        long count = 0;
        city.cityTroops.troops.TryGetValue(troopId, out count);
        count += amount;
        if (count < 0)
        {
            count = 0;
        }
        city.cityTroops.troops[troopId] = count;
    }

    #endregion

    #region buildings

    public BuildingItem mStronghold
    {
        get { return GetBuildingFromType("stronghold"); }
    }

    public BuildingItem mTavern
    {
        get { return GetBuildingFromType("tavern"); }
    }

    public Dictionary<long, BuildingItem> Buildings
    {
        get { return _buildings; }
    }

    public BuildingItem GetBuildingFromID(long buildingId)
    {
        BuildingItem item;
        _buildings.TryGetValue(buildingId, out item);
        return item;
    }

    /// <summary>
    /// The highest building of the type, or null when the city has none.
    /// </summary>
    public BuildingItem GetBuildingFromType(string type)
    {
        BuildingItem best = null;
        foreach (BuildingItem item in _buildings.Values)
        {
            if (item.mType == type && (best == null || item.mLevel > best.mLevel))
            {
                best = item;
            }
        }
        return best;
    }

    /// <summary>
    /// The buildings of the type, in building id order.
    /// </summary>
    public List<BuildingItem> GetBuildingsByType(string type)
    {
        List<BuildingItem> result = new List<BuildingItem>();
        foreach (BuildingItem item in _buildings.Values)
        {
            if (item.mType == type)
            {
                result.Add(item);
            }
        }
        result.Sort((a, b) => a.mID.CompareTo(b.mID));
        return result;
    }

    /// <summary>
    /// The building of the type whose own timer (training, healing) runs; null when none runs.
    /// </summary>
    public BuildingItem GetBuildingWithActionTimer(string type)
    {
        List<BuildingItem> items = GetBuildingsByType(type);
        for (int i = 0; i < items.Count; i++)
        {
            if (JobManager.Instance.GetUnfinishedJob(items[i].mTrainingJobID) != null)
            {
                return items[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Highest level of the type in the city, -1 when the city has none.
    /// </summary>
    public int GetHighestBuildingLevelFor(string type)
    {
        long level = -1;
        foreach (BuildingItem item in _buildings.Values)
        {
            if (item.mType == type && item.mLevel > level)
            {
                level = item.mLevel;
            }
        }
        return (int)level;
    }

    /// <summary>
    /// Highest level of the type, 0 when the city has none.
    /// </summary>
    public long GetBuildMaxLevel(string type)
    {
        int level = GetHighestBuildingLevelFor(type);
        return level < 0 ? 0 : level;
    }

    /// <summary>
    /// Number of buildings of the type; with finishedOnly, only those past their first
    /// construction (level 1 and up).
    /// </summary>
    public int GetBuildingCount(string type, bool finishedOnly = false)
    {
        int count = 0;
        foreach (BuildingItem item in _buildings.Values)
        {
            if (item.mType == type && (!finishedOnly || item.mLevel > 0))
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Number of buildings of the type at the level or above.
    /// </summary>
    public long GetBuildingCountOverLevel(long level, string type)
    {
        long count = 0;
        foreach (BuildingItem item in _buildings.Values)
        {
            if (item.mType == type && item.mLevel >= level)
            {
                count++;
            }
        }
        return count;
    }

    public bool CheckSlotHasBuilding(long slotId)
    {
        foreach (BuildingItem item in _buildings.Values)
        {
            if (item.mSlotId == slotId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fills the rural and urban lists with one StrongholdInfoDlg.BuildingLevelInfo (localization
    /// id, level) per building of that zone.
    /// </summary>
    public void GetBuildingLevelData(ArrayList ruralBuildings, ArrayList urbanBuildings)
    {
        foreach (BuildingItem item in SortedBuildings())
        {
            BuildingInfo info = ConfigManager.inst.DB_Building.GetData(item.mType, Math.Max(1, item.mLevel));
            if (info == null)
            {
                continue;
            }
            StrongholdInfoDlg.BuildingLevelInfo row = new StrongholdInfoDlg.BuildingLevelInfo(info.Building_LOC_ID, -1, item.mLevel);
            if (info.City_Zone == BuildingInfo.CITY_ZONE_RURAL)
            {
                if (ruralBuildings != null)
                {
                    ruralBuildings.Add(row);
                }
            }
            else if (urbanBuildings != null)
            {
                urbanBuildings.Add(row);
            }
        }
    }

    /// <summary>
    /// Fills the list with one StrongholdInfoDlg.BuildingLevelInfo (localization id, production per
    /// hour, level) per building of the type.
    /// </summary>
    public void GetBuildingLevelDataOfType(string type, ArrayList buildings)
    {
        if (buildings == null)
        {
            return;
        }
        foreach (BuildingItem item in GetBuildingsByType(type))
        {
            BuildingInfo info = ConfigManager.inst.DB_Building.GetData(item.mType, Math.Max(1, item.mLevel));
            string name = info != null ? info.Building_LOC_ID : item.mType;
            ResouceGenSpeedData speed = new ResouceGenSpeedData();
            speed.SetData(item);
            buildings.Add(new StrongholdInfoDlg.BuildingLevelInfo(name, (int)speed.GenerateSpeedInHour, item.mLevel));
        }
    }

    private List<BuildingItem> SortedBuildings()
    {
        List<BuildingItem> list = new List<BuildingItem>(_buildings.Values);
        list.Sort((a, b) => a.mID.CompareTo(b.mID));
        return list;
    }

    /// <summary>
    /// Icon (model) level of a building level: levels 1-4 use icon 1, 5-9 icon 2, and so on up to
    /// the last icon; level 0 (being built) uses icon 1.
    /// </summary>
    public int GetIconLevelFromBuildingLevel(long level, string type = null)
    {
        if (level < 1)
        {
            return 1;
        }
        int icon = (int)(level / LEVELS_PER_ICON) + 1;
        return Mathf.Clamp(icon, 1, MAX_ICON_LEVEL);
    }

    #endregion

    #region build queue

    /// <summary>
    /// Buildings whose build job runs now.
    /// </summary>
    public int GetBuildingsInFlux()
    {
        return GetFluxBuildings(null).Count;
    }

    /// <summary>
    /// Buildings being built in the standard (free) queue.
    /// </summary>
    public int GetBuildingsInNormalFlux()
    {
        return GetFluxBuildings(true).Count;
    }

    /// <summary>
    /// Buildings being built in the rented extra queue.
    /// </summary>
    public int GetBuildingsInAdditionlFlux()
    {
        return GetFluxBuildings(false).Count;
    }

    /// <summary>
    /// The building that holds the standard queue; without one, any building being built; null when
    /// nothing is built.
    /// </summary>
    public BuildingItem FindFreeBuildQueueFluxBuilding()
    {
        List<BuildingItem> normal = GetFluxBuildings(true);
        if (normal.Count > 0)
        {
            return normal[0];
        }
        List<BuildingItem> all = GetFluxBuildings(null);
        return all.Count > 0 ? all[0] : null;
    }

    /// <summary>
    /// The building being built that finishes first, or null.
    /// </summary>
    public BuildingItem FindShortestFluxBuilding()
    {
        BuildingItem best = null;
        long bestLeft = long.MaxValue;
        foreach (BuildingItem item in GetFluxBuildings(null))
        {
            JobHandle job = JobManager.Instance.GetUnfinishedJob(item.mBuildingJobID);
            long left = job != null ? job.LeftTime() : long.MaxValue;
            if (best == null || left < bestLeft)
            {
                best = item;
                bestLeft = left;
            }
        }
        return best;
    }

    /// <summary>
    /// Buildings being built: all (normalQueue null), those of the standard queue (true) or of the
    /// extra queue (false). A job's "queue" is "free" for the standard queue.
    /// </summary>
    private List<BuildingItem> GetFluxBuildings(bool? normalQueue)
    {
        List<BuildingItem> result = new List<BuildingItem>();
        foreach (BuildingItem item in SortedBuildings())
        {
            JobHandle job = JobManager.Instance.GetUnfinishedJob(item.mBuildingJobID);
            if (job == null)
            {
                continue;
            }
            if (normalQueue.HasValue && IsNormalQueueJob(job) != normalQueue.Value)
            {
                continue;
            }
            result.Add(item);
        }
        return result;
    }

    private static bool IsNormalQueueJob(JobHandle job)
    {
        Hashtable data = job.Data as Hashtable;
        if (data == null || data["queue"] == null)
        {
            return true;
        }
        return data["queue"].ToString() == QUEUE_FREE;
    }

    /// <summary>
    /// Seconds of a build job that may be finished for free (the free speed-up window after its
    /// benefits).
    /// </summary>
    public int GetFreeSpeedUpTime()
    {
        GameConfigInfo config = ConfigManager.inst.DB_GameConfig.GetData("default_free_speedup_time_value");
        if (config == null)
        {
            return 0;
        }
        return ConfigManager.inst.DB_BenefitCalc.GetFinalData(config.ValueInt, "calc_speedup_time");
    }

    /// <summary>
    /// Asks the server to put a new building of the type on the slot ("City:addObject"): instant
    /// pays gold for the whole build, otherwise buildTime goes into the standard queue when it is
    /// free, else into the extra queue; gold is what the player pays for missing resources.
    /// </summary>
    public void CreateBuilding(string type, long slotId, long level, bool instant, double buildTime, long gold = 0, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData["city_id"] = _cityId;
        postData["type"] = type;
        postData["slot_id"] = slotId;
        postData["level"] = level;
        AddBuildParams(postData, instant, buildTime, gold);
        MessageHub.inst.GetPortByAction("City:addObject").SendRequest(postData, callback, true);
    }

    /// <summary>
    /// Asks the server to raise the building one level ("City:upgradeObject"), with the same queue
    /// and gold rules as CreateBuilding. The reply's new row raises the level in the city scene.
    /// </summary>
    public void UpgradeBuilding(long buildingId, bool instant, double buildTime, long gold = 0, Action<bool, object> callback = null)
    {
        BuildingItem item = GetBuildingFromID(buildingId);
        Hashtable postData = new Hashtable();
        postData["city_id"] = _cityId;
        postData["building_id"] = buildingId;
        if (item != null)
        {
            postData["level"] = item.mLevel + 1;
        }
        AddBuildParams(postData, instant, buildTime, gold);
        MessageHub.inst.GetPortByAction("City:upgradeObject").SendRequest(postData, callback, true);
    }

    /// <summary>
    /// Asks the server to demolish the building ("City:deconstructObject"); instant pays gold.
    /// </summary>
    public void DeconstructBuilding(long buildingId, bool instant, long gold = 0, Action<bool, object> callback = null)
    {
        Hashtable postData = new Hashtable();
        postData["city_id"] = _cityId;
        postData["building_id"] = buildingId;
        postData["instant"] = instant;
        postData["gold"] = gold;
        postData["queue"] = BuildQueueManager.Instance.IsNormalQueueFull() ? QUEUE_CHARGE : QUEUE_FREE;
        MessageHub.inst.GetPortByAction("City:deconstructObject").SendRequest(postData, callback, true);
    }

    /// <summary>
    /// Cancels the building's running build job ("City:cancelBuild").
    /// </summary>
    public void CancelBuild(long buildingId, Action<bool, object> callback = null)
    {
        BuildingItem item = GetBuildingFromID(buildingId);
        Hashtable postData = new Hashtable();
        postData["city_id"] = _cityId;
        postData["building_id"] = buildingId;
        if (item != null)
        {
            JobHandle job = JobManager.Instance.GetJob(item.mBuildingJobID);
            postData["job_id"] = job != null && job.ServerJobID > 0 ? job.ServerJobID : item.mBuildingJobID;
        }
        MessageHub.inst.GetPortByAction("City:cancelBuild").SendRequest(postData, callback, true);
    }

    private void AddBuildParams(Hashtable postData, bool instant, double buildTime, long gold)
    {
        postData["instant"] = instant;
        postData["gold"] = gold;
        if (!instant)
        {
            postData["queue"] = BuildQueueManager.Instance.IsNormalQueueFull() ? QUEUE_CHARGE : QUEUE_FREE;
            postData["time"] = (long)buildTime;
        }
    }

    #endregion

    #region resources

    /// <summary>
    /// Production per hour of all buildings of the resource, after benefits.
    /// </summary>
    public long GetTotalIncomeForResourceOfType(ResourceTypes type)
    {
        string buildingType = GetResourceBuildingType(type);
        if (buildingType == null)
        {
            return 0;
        }
        double sum = 0;
        foreach (BuildingItem item in GetBuildingsByType(buildingType))
        {
            ResouceGenSpeedData speed = new ResouceGenSpeedData();
            speed.SetData(item);
            sum += speed.GenerateSpeedInHour;
        }
        return (long)sum;
    }

    /// <summary>
    /// What all buildings of the resource hold before collection, after benefits.
    /// </summary>
    public long GetTotalCapacityForResourceOfType(ResourceTypes type)
    {
        string buildingType = GetResourceBuildingType(type);
        if (buildingType == null)
        {
            return 0;
        }
        double sum = 0;
        foreach (BuildingItem item in GetBuildingsByType(buildingType))
        {
            ResouceGenSpeedData speed = new ResouceGenSpeedData();
            speed.SetData(item);
            sum += speed.Storage;
        }
        return (long)sum;
    }

    /// <summary>
    /// The building type that produces the resource, null for gold.
    /// </summary>
    public static string GetResourceBuildingType(ResourceTypes type)
    {
        switch (type)
        {
            case ResourceTypes.FOOD:
                return "farm";
            case ResourceTypes.WOOD:
                return "lumber_mill";
            case ResourceTypes.ORE:
                return "mine";
            case ResourceTypes.SILVER:
                return "house";
            default:
                return null;
        }
    }

    /// <summary>
    /// The resource a building type produces; GOLD for a type that produces none.
    /// </summary>
    public static ResourceTypes GetResourceTypeOfBuilding(string buildingType)
    {
        switch (buildingType)
        {
            case "farm":
                return ResourceTypes.FOOD;
            case "lumber_mill":
                return ResourceTypes.WOOD;
            case "mine":
                return ResourceTypes.ORE;
            case "house":
                return ResourceTypes.SILVER;
            default:
                return ResourceTypes.GOLD;
        }
    }

    /// <summary>
    /// The city's amount of a resource now; gold is the player's gold.
    /// </summary>
    public long GetCurrentResource(ResourceTypes type)
    {
        if (type == ResourceTypes.GOLD)
        {
            return PlayerData.inst.userData != null ? PlayerData.inst.userData.currency.gold : 0;
        }
        CityData city = MyCityData;
        if (city == null)
        {
            return 0;
        }
        switch (type)
        {
            case ResourceTypes.FOOD:
                return (long)city.resources.GetCurrentResource(CityResourceInfo.ResourceType.FOOD);
            case ResourceTypes.WOOD:
                return (long)city.resources.GetCurrentResource(CityResourceInfo.ResourceType.WOOD);
            case ResourceTypes.ORE:
                return (long)city.resources.GetCurrentResource(CityResourceInfo.ResourceType.ORE);
            default:
                return (long)city.resources.GetCurrentResource(CityResourceInfo.ResourceType.SILVER);
        }
    }

    private void PublishResources()
    {
        if (onResourcesUpdated != null)
        {
            onResourcesUpdated(GetCurrentResource(ResourceTypes.FOOD), GetCurrentResource(ResourceTypes.WOOD),
                GetCurrentResource(ResourceTypes.SILVER), GetCurrentResource(ResourceTypes.ORE),
                GetCurrentResource(ResourceTypes.GOLD));
        }
    }

    #endregion

    #region data changes

    private void StartListening()
    {
        if (_listening)
        {
            return;
        }
        DBManager.inst.DB_CityMap.onDataChanged += OnCityMapChanged;
        DBManager.inst.DB_CityMap.onDataRemove += OnCityMapRemoved;
        DBManager.inst.DB_City.onDataChanged += OnCityChanged;
        DBManager.inst.DB_User.onDataChanged += OnUserChanged;
        _listening = true;
    }

    private void StopListening()
    {
        if (!_listening || DBManager.inst == null)
        {
            return;
        }
        DBManager.inst.DB_CityMap.onDataChanged -= OnCityMapChanged;
        DBManager.inst.DB_CityMap.onDataRemove -= OnCityMapRemoved;
        DBManager.inst.DB_City.onDataChanged -= OnCityChanged;
        DBManager.inst.DB_User.onDataChanged -= OnUserChanged;
        _listening = false;
    }

    private bool IsMine(CityMapData data)
    {
        return data != null && data.uid == PlayerData.inst.uid && data.cityId == _cityId;
    }

    private void OnCityMapChanged(CityMapData data)
    {
        if (!IsMine(data))
        {
            return;
        }
        // A removal reports through onDataRemove first and then through onDataChanged, while the
        // row is still stored; that second report is no change.
        if (ReferenceEquals(data, _removing))
        {
            _removing = null;
            return;
        }
        BuildingItem item;
        if (_buildings.TryGetValue(data.buildingId, out item))
        {
            item.Data = data;
            if (onBuildingUpdated != null)
            {
                onBuildingUpdated(item);
            }
        }
        else
        {
            item = new BuildingItem(data);
            _buildings.Add(data.buildingId, item);
            if (onBuildingAdded != null)
            {
                onBuildingAdded(item);
            }
        }
    }

    private void OnCityMapRemoved(CityMapData data)
    {
        if (!IsMine(data))
        {
            return;
        }
        _removing = data;
        BuildingItem item;
        if (_buildings.TryGetValue(data.buildingId, out item))
        {
            _buildings.Remove(data.buildingId);
            if (onBuildingRemoved != null)
            {
                onBuildingRemoved(item);
            }
        }
    }

    private void OnCityChanged(long cityId)
    {
        if (cityId == _cityId)
        {
            PublishResources();
        }
    }

    private void OnUserChanged(long uid)
    {
        if (uid == PlayerData.inst.uid)
        {
            PublishResources();
        }
    }

    #endregion
}
