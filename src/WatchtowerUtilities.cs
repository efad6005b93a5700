using System;
using System.Collections.Generic;
using DB;

/// <summary>
/// The watchtower: the incoming marches and the rallies aimed at the player, rebuilt from the march
/// and rally tables whenever they change (and on a "teleport" push, since a move changes what
/// aims at the city); Init asks for them ("PVP:getWatchTowerEvents"). The watchtower's level decides
/// how much the rows show.
/// </summary>
public static class WatchtowerUtilities
{
    public const string BUILDING_TYPE = "watchtower";

    static readonly List<WatchEntity> s_Entities = new List<WatchEntity>();
    static bool s_Initialized;

    public static event Action onChanged;

    public static List<WatchEntity> Entities
    {
        get { return s_Entities; }
    }

    /// <summary>
    /// Asks the server (in the login's background loads) for the marches coming at the city, then
    /// follows the march and rally tables.
    /// </summary>
    public static void Init()
    {
        if (!s_Initialized)
        {
            RequestManager.inst.SendLoader("PVP:getWatchTowerEvents", null);
            DBManager.inst.DB_March.onDataChanged += OnMarchChanged;
            DBManager.inst.DB_March.onDataRemove += OnMarchChanged;
            DBManager.inst.DB_Rally.onRallyDataChanged += OnMarchChanged;
            DBManager.inst.DB_Rally.onRallyDataRemove += OnMarchChanged;
            s_Initialized = true;
        }
        Update();
    }

    public static void Dispose()
    {
        if (s_Initialized && DBManager.inst != null)
        {
            DBManager.inst.DB_March.onDataChanged -= OnMarchChanged;
            DBManager.inst.DB_March.onDataRemove -= OnMarchChanged;
            DBManager.inst.DB_Rally.onRallyDataChanged -= OnMarchChanged;
            DBManager.inst.DB_Rally.onRallyDataRemove -= OnMarchChanged;
        }
        s_Initialized = false;
        s_Entities.Clear();
    }

    /// <summary>
    /// Level of the player's watchtower, 0 when it has none.
    /// </summary>
    public static int GetWatchtowerLevel()
    {
        if (CityManager.inst == null)
        {
            return 0;
        }
        return CityManager.inst.GetHighestBuildingLevelFor(BUILDING_TYPE);
    }

    public static void Update()
    {
        s_Entities.Clear();
        if (DBManager.inst == null || !GameEngine.IsAvailable || GameEngine.Instance.PlayerData == null)
        {
            return;
        }
        long uid = PlayerData.inst.uid;
        List<long> marchIds = DBManager.inst.DB_March.othersMarch;
        for (int i = 0; i < marchIds.Count; i++)
        {
            MarchData march = DBManager.inst.DB_March.Get(marchIds[i]);
            if (march != null && march.ownerUid != uid && march.targetUid == uid && march.state == MarchData.MarchState.marching)
            {
                s_Entities.Add(new WatchEntity(WatchEntity.EntityType.March, march.marchId));
            }
        }
        AddRallies(DBManager.inst.DB_Rally.GetAllRallyes(false), uid);
        AddRallies(DBManager.inst.DB_Rally.GetAllRallyes(true), uid);
        if (onChanged != null)
        {
            onChanged();
        }
    }

    static void AddRallies(List<RallyData> rallies, long uid)
    {
        if (rallies == null)
        {
            return;
        }
        for (int i = 0; i < rallies.Count; i++)
        {
            RallyData rally = rallies[i];
            if (rally != null && rally.ownerUid != uid && rally.targetUid == uid)
            {
                s_Entities.Add(new WatchEntity(WatchEntity.EntityType.Rally, rally.rallyId));
            }
        }
    }

    static void OnMarchChanged(long id)
    {
        Update();
    }
}
