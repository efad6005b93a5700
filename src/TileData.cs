/*
 * Keeps the client copy of one world-map tile inside a BlockData: ids, owner, level, value, magic
 * ids, reference coordinates and the database record that matches its tile type. It also holds a
 * lazily built PVPTile view and an optional fortress border view. UpdateServerData merges a server
 * hashtable into these fields, looks up records by the new resource id and type, and redraws
 * through Regenerate, which delays the redraw while a former monster or city plays out. Reset
 * clears all of it, stops pending delayed calls and disposes the border.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using System;

/// <summary>
/// for defination of tile data
/// </summary>
public class TileData
{
    /// <summary>
    /// Magic must exist before Reset, which calls Magic.Reset. Each tile built this way takes the
    /// next value of the static counter as m_GUID.
    /// </summary>
    public TileData(BlockData block)
    {
        Container = block;
        Magic = new TileMagic(this);
        Reset();

        m_GUID= DEBUG_GUID++;
    }

    /// <summary>
    /// Wraps an alliance fortress or temple record directly. Any other object sets no type and no
    /// record.
    /// </summary>
    public TileData(System.Object data)
    {
        if (data is DB.AllianceFortressData)
        {
            m_Type = TileType.AllianceFortress;
            m_FortressData = data as DB.AllianceFortressData;
            DataInvalid = (m_FortressData == null);
        }
        else if (data is DB.AllianceTempleData)
        {
            m_Type = TileType.AllianceTemple;
            m_TempleData = data as DB.AllianceTempleData;
        }
    }

    public const int INVALID_LEVEL               = 0;
    public const int INVALID_VALUE               = 0;
    public const string TILE_KEY                 = "kingdom_map";
    /// <summary>
    /// Marks a reference coordinate as unset; UseReference and the DataInvalid report check compare
    /// against it.
    /// </summary>
    public const int INVALID_REFERENCE           = -1;

    #region Public Data Defination

    /// <summary>
    /// The container block for Tile
    /// </summary>
    public BlockData Container { get; protected set; }

    /// <summary>
    /// Shared by every tile, so each location's missing-fortress error is logged and reported only
    /// once while the list lives.
    /// </summary>
    static List<Coordinate> _allCoordinateReported = new List<Coordinate>();

    protected bool DataInvalid 
    { 
        get
        {
            return _dataInvalid;
        }
        set
        {
            _dataInvalid = value;
            // Reports only when the flag turns true on a tile with both references unset and a
            // location not yet in the shared list. Setting it false, as Reset does, never reports.
            if(_dataInvalid && ReferenceX == INVALID_REFERENCE && ReferenceY == INVALID_REFERENCE && !_allCoordinateReported.Contains(Location))
            {
                string msg = string.Format("K,X,Y({0},{1},{2}) Fortress Without FotressData", Location.K,Location.X, Location.Y);
                Logger.Error(msg);
                NetWorkDetector.Instance.SaveRUMData("tile_dirty", msg, string.Empty);
                _allCoordinateReported.Add(Location);
            }
        }
    }

    /// <summary>
    /// Filled from the keys of the server's magic_id table.
    /// </summary>
    public BetterList<long> MagicIds = new BetterList<long>();

    public long TileID;
    public long OwnerID;
    public long SuperDefend;
    public long AcSuperDefend;
    public long MarchID;
    public long CityID;
    public long Level;
    public long Value;
    public int ResourceId;

    public TileMagic Magic;

    public Coordinate Location;
    public WorldCoordinate WorldLocation;
    public Vector3 Position;

    public int ReferenceX;
    public int ReferenceY;

    /// <summary>
    /// WasMonster and WasCity record the previous type so Regenerate can delay the redraw. They
    /// return to false only in Reset, the delayed callbacks, or, for WasCity, UpdateServerData when
    /// the tile is a city again.
    /// </summary>
    private bool WasMonster        = false;
    public bool WasCity            = false;

    protected bool _dataInvalid 	= false;

    /// <summary>
    /// Pending delayed calls started by Regenerate; Hide stops all three.
    /// </summary>
    private Coroutine m_AttackCoroutine;
    private Coroutine m_DeathCoroutine;
    private Coroutine m_TeleportCoroutine;

    #region Public Functions

    /// <summary>
    /// Returns the tile to empty: CityID becomes -1 rather than 0, both references become unset and
    /// the type becomes None. Hide then stops any pending delayed redraw so it cannot draw the
    /// cleared tile, and the border view is disposed.
    /// </summary>
    public void Reset()
    {
        TileID = 0;
        m_TerrainTileID = 0;
        SuperDefend = 0;
        AcSuperDefend = 0;
        OwnerID = 0;
        MarchID = 0;
        CityID = -1;
        Level = INVALID_LEVEL;
        Value = INVALID_VALUE;
        m_UserData = null;
        m_CityData = null;
        m_FortressData = null;
        m_WareHouseData = null;
        m_SuperMineData = null;
        m_PortalData = null;
        m_ValhallaData = null;
        m_HospitalData = null;
        m_TempleData = null;
        m_WorldBossData = null;
        m_KingdomBossData = null;
        m_WonderTowerData = null;
        m_WonderData = null;
        m_DigSiteData = null;
        m_ScoutCacheData = null;
        ResourceId = 0;
        MagicIds.Clear();
        Magic.Reset();
        ReferenceX = INVALID_REFERENCE;
        ReferenceY = INVALID_REFERENCE;

        m_Type = TileType.None;
        m_spellAbleState = SpellAbleState.SpellAbleNone;
        WasMonster = false;
        WasCity = false;
        DataInvalid = false;

        Hide();
        OnDestroyFortress();
    }

    /// <summary>
    /// A tile counts as valid once it has any type other than None.
    /// </summary>
    public bool IsValid()
    {
        return (m_Type != TileType.None);
    }

    public bool IsOnBorder
    {
        get
        {
            return Location.X == 0 || Location.Y == 0;
        }
    }

    public bool Teleporting
    {
        // True only while the tile's city record is teleporting; Show skips drawing then.
        get
        {
            return m_CityData != null && m_CityData.teleporting;
        }
    }

    /// <summary>
    /// Skips drawing while the data is invalid, a city teleports, or a former city waits for its
    /// delayed redraw. The delayed callback clears WasCity before redrawing, so this check then
    /// passes. The view is created on first use and hidden again when the position is outside the
    /// viewport.
    /// </summary>
    public void Show()
    {
        if (DataInvalid)
            return;

        if (Teleporting)
        {
            return;
        }

        if (WasCity)
        {
            return;
        }

        if (m_TileView == null)
        {
            m_TileView = new PVPTile(this);
        }
        UpdateUI();
        if (Container.Viewport.Contains(Position, true))
        {
            m_TileView.Show();
        }
        else
        {
            //current not in view port, just hide
            Magic.Hide();
            m_TileView.Hide();
        }
    }

    public void Hide()
    {
        if (m_TileView != null)
        {
            Magic.Hide();
            m_TileView.Hide();
        }
        if (m_AttackCoroutine != null)
        {
            Utils.StopCoroutine(m_AttackCoroutine);
            m_AttackCoroutine = null;
        }
        if (m_DeathCoroutine != null)
        {
            Utils.StopCoroutine(m_DeathCoroutine);
            m_DeathCoroutine = null;
        }
        if (m_TeleportCoroutine != null)
        {
            Utils.StopCoroutine(m_TeleportCoroutine);
            m_TeleportCoroutine = null;
        }
    }

    /// <summary>
    /// Defaults to 1 by 1 and returns false when there is no view or asset to read a size from.
    /// </summary>
    public bool GetMultiTileSize(out int outSizeX, out int outSizeY)
    {
        outSizeX = 1;
        outSizeY = 1;
        if (m_TileView != null && m_TileView.TileAsset != null)
        {
            outSizeX = m_TileView.TileAsset.xSize;
            outSizeY = m_TileView.TileAsset.ySize;
            return true;
        }
        return false;
    }

    public bool IsCenter
    {
        get
        {
            if (m_TileView != null && m_TileView.TileAsset != null)
                return m_TileView.TileAsset.IsCenter;
            return false;
        }
    }

    /// <summary>
    /// Always stores the terrain id, but applies it only when no server tile id is set and the tile
    /// currently shows terrain.
    /// </summary>
    public void UpdateTerrain(long tileID)
    {
        m_TerrainTileID = tileID;
        if (TileID == 0 && IsTerrainType)
        {
            ResetToTerrain(false);
        }
    }

    /// <summary>
    /// Records what the tile was before changing it, so Regenerate can delay the redraw. If the
    /// tileset has no entry for the terrain id, the old type is kept.
    /// </summary>
    public void ResetToTerrain(bool resetRefs)
    {
        CheckWhatItWas();

        if (resetRefs)
        {
            ReferenceX = INVALID_REFERENCE;
            ReferenceY = INVALID_REFERENCE;
        }

        TileID = m_TerrainTileID;
        TileDefinition definition = null;
        Container.MapData.Tileset.TryGetValue(TileID, out definition);
        if (definition != null)
        {
            m_Type = definition.TileType;
        }
        Regenerate();
    }

    /// <summary>
    /// Does the same lookup as ResetToTerrain, but without recording the old type or clearing
    /// references. It redraws at once instead of going through Regenerate's delays.
    /// </summary>
    public void ForceResetToTerrain()
    {
        TileID = m_TerrainTileID;
        TileDefinition definition = null;
        Container.MapData.Tileset.TryGetValue(TileID, out definition);
        if (definition != null)
        {
            m_Type = definition.TileType;
        }
        InternalRegenerate();
    }

    bool IsMonster
    {
        get
        {
            return m_Type == TileType.Encounter || m_Type == TileType.WorldBoss || m_Type == TileType.KingdomBoss;
        }
    }

    /// <summary>
    /// Both flags only move to true here; once set they stay set. WasCity also turns true when the
    /// tile at the reference coordinates, in the same K, is a city or was one.
    /// </summary>
    void CheckWhatItWas()
    {
        if (!WasMonster)
        {
            WasMonster = IsMonster;
        }

        if (!WasCity)
        {
            WasCity = m_Type == TileType.City;

            if (UseReference)
            {
                TileData td = Container.MapData.GetTileAt(Location.K, ReferenceX, ReferenceY);
                if(td!=null)
                {
                    WasCity |= (td.TileType == TileType.City);
                    WasCity |= td.WasCity;
                }
            }
        }
    }

    public void UpdateServerData(Hashtable ht)
    {
        // Runs first so the type before this update is recorded; scout_info further down is
        // replaced or cleared on every call.
        CheckWhatItWas();

        DatabaseTools.UpdateData(ht, "owner_id", ref OwnerID);
        DatabaseTools.UpdateData(ht, "super_defend", ref SuperDefend);
        DatabaseTools.UpdateData(ht, "ac_super_defend", ref AcSuperDefend);
        // OwnerID and CityID are updated before their records are looked up, so each lookup uses
        // the new id.
        m_UserData = DBManager.inst.DB_User.Get(OwnerID);
        DatabaseTools.UpdateData(ht, "city_id", ref CityID);
        m_CityData = DBManager.inst.DB_City.Get(CityID);
        DatabaseTools.UpdateData(ht, "march_id", ref MarchID);
        DatabaseTools.UpdateData(ht, "resource_level", ref Level);
        DatabaseTools.UpdateData(ht, "resource_amt", ref Value);


        // The list is cleared only when the key is present. Keys that do not parse as long are
        // skipped.
        if (ht.ContainsKey("magic_id"))
        {
            MagicIds.Clear();
            Hashtable hash = ht["magic_id"] as Hashtable;
            if (hash != null)
            {
                IDictionaryEnumerator em = hash.GetEnumerator();
                while (em.MoveNext())
                {
                    long id = 0;
                    if (long.TryParse(em.Key.ToString(), out id))
                    {
                        MagicIds.Add(id);
                    }
                }
            }
        }

        bool doRegenerate = false;

        // A changed reference triggers a redraw. A value that does not parse is stored as 0, not
        // -1, since TryParse sets its output to 0 on failure. Example: ReferenceX -1 and X_REF
        // "12" set ReferenceX to 12 and doRegenerate to true.
        int xref = INVALID_REFERENCE;
        if (ht.ContainsKey("X_REF"))
        {
            int.TryParse(ht["X_REF"].ToString(), out xref);
            doRegenerate |= ReferenceX != xref;
            ReferenceX = xref;
        }

        int yref = INVALID_REFERENCE;
        if (ht.ContainsKey("Y_REF"))
        {
            int.TryParse(ht["Y_REF"].ToString(), out yref);
            doRegenerate |= ReferenceY != yref;
            ReferenceY = yref;
        }

        // resource_id is read before resource_type so the record lookups in the switch use the new
        // id.
        int resourceId = 0;
        if (ht.ContainsKey("resource_id"))
        {
            int.TryParse(ht["resource_id"].ToString(), out resourceId);
            doRegenerate |= ResourceId != resourceId;
            ResourceId = resourceId;
        }

        if (ht.ContainsKey("resource_type"))
        {
            // Every case, including default, asks for a redraw; the cases differ only in which
            // record is fetched. A fortress with no record marks the data invalid, which keeps
            // Show from drawing it.
            m_Type = (TileType)Utils.TryParseLong(ht, "resource_type");
            switch (m_Type)
            {
                case TileType.Camp:
                case TileType.Resource1:
                case TileType.Resource2:
                case TileType.Resource3:
                case TileType.Resource4:
                case TileType.PitMine:
                    doRegenerate = true;
                    break;
                case TileType.AllianceFortress:
                    m_FortressData = DBManager.inst.DB_AllianceFortress.Get(ResourceId);
                    DataInvalid = m_FortressData == null;
                    doRegenerate = true;
                    break;
                case TileType.AllianceWarehouse:
                    m_WareHouseData = DBManager.inst.DB_AllianceWarehouse.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.AllianceSuperMine:
                    m_SuperMineData = DBManager.inst.DB_AllianceSuperMine.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.AlliancePortal:
                    m_PortalData = DBManager.inst.DB_AlliancePortal.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.AllianceHospital:
                    m_HospitalData = DBManager.inst.DB_AllianceHospital.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.AllianceValhalla:
                    m_ValhallaData = DBManager.inst.DB_AllianceValhalla.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.AllianceTemple:
                    m_TempleData = DBManager.inst.DB_AllianceTemple.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.WorldBoss:
                    m_WorldBossData = DBManager.inst.DB_WorldBossDB.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.KingdomBoss:
                    m_KingdomBossData = DBManager.inst.DB_KingdomBossDB.Get(ResourceId);
                    doRegenerate = true;
                    break;
                case TileType.WonderTower:
                    // Tower records are fetched by resource id and K; the wonder record is fetched
                    // by K alone.
                    m_WonderTowerData = DBManager.inst.DB_WonderTower.Get(ResourceId, Location.K);
                    doRegenerate = true;
                    break;
                case TileType.Wonder:
                    m_WonderData = DBManager.inst.DB_Wonder.Get(Location.K);
                    doRegenerate = true;
                    break;
                case TileType.Digsite:
                    m_DigSiteData = DBManager.inst.DB_DigSite.Get(ResourceId);
                    doRegenerate = true;
                    break;
                default:
                    doRegenerate = true;
                    break;
            }
        }

        if (ht.ContainsKey("scout_info"))
        {
            m_ScoutCacheData = new ScoutCacheData();
            m_ScoutCacheData.Decode(ht["scout_info"] as Hashtable);
        }
        else
        {
            m_ScoutCacheData = null;
        }

        // A tile that is a city now drops the former-city flag, so it is not held back by the
        // three-second delay.
        WasCity &= (m_Type != TileType.City);

        if (doRegenerate)
        {
            Regenerate();
        }
        OnUpdate();
    }

    /// <summary>
    /// Any pending attack delay is cancelled and may be restarted. A monster tile that turned into
    /// something else waits 10 seconds, plays Kill, waits 5 more, then clears WasMonster and
    /// redraws. A former city waits 3 seconds, clears WasCity and redraws; anything else redraws
    /// now.
    /// </summary>
    void Regenerate()
    {
        if (m_AttackCoroutine != null)
        {
            Utils.StopCoroutine(m_AttackCoroutine);
            m_AttackCoroutine = null;
        }
        if (WasMonster && !IsMonster)
        {
            m_AttackCoroutine = Utils.ExecuteInSecs(10f, () =>
            {
                m_AttackCoroutine = null;
                Kill();
                m_DeathCoroutine = Utils.ExecuteInSecs(5f, () =>
                {
                    m_DeathCoroutine = null;
                    WasMonster = false;
                    InternalRegenerate();
                });
            });
        }
        else if (WasCity)
        {
            m_TeleportCoroutine = Utils.ExecuteInSecs(3f, () =>
            {
                m_TeleportCoroutine = null;
                WasCity = false;
                InternalRegenerate();
            });
        }
        else
        {
            InternalRegenerate();
        }
    }

    /// <summary>
    /// Only redraws an existing view, by hiding it and calling Show again; before the first Show
    /// nothing happens.
    /// </summary>
    void InternalRegenerate()
    {
        if (m_TileView != null)
        {
            Magic.Hide();
            m_TileView.Hide();
            Show();
        }
    }

    /// <summary>
    /// Refreshes the tile view and the fortress border colour when they exist.
    /// </summary>
    void OnUpdate()
    {
        if (m_TileView != null)
        {
            m_TileView.UpdateUI();
        }
        
        if (m_FortressView != null)
        {
            m_FortressView.UpdateZoneBorderColor();
        }
    }

    public void UpdateUI()
    {
        OnUpdate();
    }

    /// <summary>
    /// PitMine counts as a resource, while Camp does not.
    /// </summary>
    public bool IsResourceType
    {
        get
        {
            return (TileType == TileType.Resource1 ||
                TileType == TileType.Resource2 ||
                TileType == TileType.Resource3 ||
                TileType == TileType.Resource4 ||
                TileType == TileType.PitMine);
        }
    }

    /// <summary>
    /// None counts as terrain, so an empty tile still takes terrain updates.
    /// </summary>
    public bool IsTerrainType
    {
        get
        {
            return (TileType == TileType.None ||
                   TileType == TileType.Terrain ||
                   TileType == TileType.StaticTerrain);
        }
    }
    #endregion

    #region Transient View

    /// <summary>
    /// These transient calls forward to the tile view and do nothing before it exists.
    /// </summary>
    public void ResetMonster()
    {
        if (m_TileView != null)
        {
            m_TileView.ResetMonster();
        }
    }

    public void AddAttacker(long marchId)
    {
        if (m_TileView != null)
        {
            m_TileView.AddAttacker(marchId);
        }
    }

    public void RemoveAttacker(long marchId)
    {
        if (m_TileView != null)
        {
            m_TileView.RemoveAttacker(marchId);
        }
    }

    public void Kill()
    {
        if (m_TileView != null)
        {
            m_TileView.Kill();
        }
    }
    #endregion

    #region Fortress View

    /// <summary>
    /// Creates the border view on first use. OnDestroyFortress disposes it, and Reset calls that.
    /// </summary>
    public void BuildZoneBorderMesh(ZoneBorderData borderData)
    {
        if (m_FortressView == null)
        {
            m_FortressView = new PVPFortressBorder();
        }
        m_FortressView.BuildZoneBorderMesh(borderData);
    }

    public void OnDestroyFortress()
    {
        if (m_FortressView != null)
        {
            m_FortressView.Dispose();
        }
        m_FortressView = null;
    }
    #endregion
    #endregion

    #region View
    private PVPFortressBorder m_FortressView;
    private PVPTile m_TileView;
    #endregion

    #region Data Access

    public enum SpellAbleState : int
    {
        SpellAbleNone = 0,
        SpellAbleTrue,
        SpellAbleFalse
    }

    /// <summary>
    /// Refreshes the views only when the value actually changes.
    /// </summary>
    public SpellAbleState CurrentSpellAbleState
    {
        get
        {
            return m_spellAbleState;
        }
        set
        {
            if(m_spellAbleState== value)
                return;

            m_spellAbleState = value;
            OnUpdate();
        }
    }

    public TileType TileType { get { return m_Type; } }
    public PVPTile TileView { get { return m_TileView; } }

    long m_TerrainTileID;

    DB.UserData m_UserData;
    DB.CityData m_CityData;
    DB.AllianceFortressData m_FortressData;
    DB.AllianceWareHouseData m_WareHouseData;
    DB.AllianceSuperMineData m_SuperMineData;
    DB.AlliancePortalData m_PortalData;
    DB.AllianceHospitalData m_HospitalData;
    DB.AllianceValhallaData m_ValhallaData;
    DB.AllianceTempleData m_TempleData;
    DB.WorldBossData m_WorldBossData;
    DB.KingdomBossData m_KingdomBossData;
    DB.WonderTowerData m_WonderTowerData;
    DB.WonderData m_WonderData;
    DB.DigSiteData m_DigSiteData;
    ScoutCacheData m_ScoutCacheData;

    TileType m_Type;

    protected SpellAbleState m_spellAbleState = SpellAbleState.SpellAbleNone;

    #region Get Tile Data Components
    /// <summary>
    /// Prefers the owning user's alliance and falls back to the building records.
    /// </summary>
    public long AllianceID
    {
        get 
        {
            if (m_UserData != null)
            {
                return m_UserData.allianceId;
            }
            else
            {
                return BuildingAllianceID;
            }
        }
    }

    /// <summary>
    /// Checks the records in a fixed order and returns the first one found, or 0 when the tile
    /// holds none of them.
    /// </summary>
    public long BuildingAllianceID
    {
        get
        {
            if (m_FortressData != null)
            {
                return m_FortressData.allianceId;
            }
            else if (m_WareHouseData != null)
            {
                return m_WareHouseData.AllianceId;
            }
            else if (m_SuperMineData != null)
            {
                return m_SuperMineData.AllianceId;
            }
            else if (m_PortalData != null)
            {
                return m_PortalData.AllianceId;
            }
            else if (m_HospitalData != null)
            {
                return m_HospitalData.AllianceID;
            }
            else if (m_ValhallaData != null)
            {
                return m_ValhallaData.AllianceID;
            }
            else if (m_TempleData != null)
            {
                return m_TempleData.allianceId;
            }
            else if (m_WonderTowerData != null)
            {
                return m_WonderTowerData.OWNER_ALLIANCE_ID;
            }
            return 0;
        }
    }
    
    public string OwnerName
    {
        get 
        {
            if (m_UserData != null)
                return m_UserData.userName;
            return string.Empty;
        }
    }

    public DB.UserData UserData
    {
        get
        {
            return m_UserData;
        }
    }

    /// <summary>
    /// True only when both references are set and point somewhere other than this tile. Example: a
    /// tile at (10,20) with references (10,20) gives false, and with (9,20) gives true.
    /// </summary>
    public bool UseReference
    {
        get
        {
            return ((ReferenceX != INVALID_REFERENCE) && (ReferenceY != INVALID_REFERENCE) && !(ReferenceX == Location.X && ReferenceY == Location.Y));
        }
    }

    public DB.CityData CityData
    {
        get
        {
            return m_CityData;
        }
    }

    public DB.AllianceFortressData FortressData
    {
        get
        {
            return m_FortressData;
        }
    }

    public DB.AllianceWareHouseData WareHouseData
    {
        get
        {
            return m_WareHouseData;
        }
    }

    public DB.AllianceSuperMineData SuperMineData
    {
        get
        {
            return m_SuperMineData;
        }
    }

    public DB.KingdomBossData KingdomBossData
    {
        get
        {
            return m_KingdomBossData;
        }
    }

    public DB.AlliancePortalData PortalData
    {
        get
        {
            return m_PortalData;
        }
    }

    public DB.AllianceHospitalData HospitalData
    {
        get { return m_HospitalData; }
    }

    public DB.AllianceValhallaData ValhallaData
    {
        get { return m_ValhallaData; }
    }

    public DB.AllianceTempleData TempleData
    {
        get
        {
            return m_TempleData;
        }
    }

    public DB.WorldBossData WorldBossData
    {
        get
        {
            return m_WorldBossData;
        }
    }

    public DB.WonderTowerData WonderTowerData
    {
        get
        {
            return m_WonderTowerData;
        }
    }

    public DB.WonderData WonderData
    {
        get
        {
            return m_WonderData;
        }
    }

    public DB.DigSiteData DigSiteData
    {
        get
        {
            return m_DigSiteData;
        }
    }

    public ScoutCacheData ScoutData
    {
        get
        {
            return m_ScoutCacheData;
        }
    }
    #endregion
    #endregion

    /// <summary>
    /// Taken from the static counter in the BlockData constructor; tiles built from a record keep
    /// 0.
    /// </summary>
    int m_GUID;
    static int DEBUG_GUID=0;
}

public struct WorldCoordinate
{
    public int X;
    public int Y;

    public WorldCoordinate(int x, int y)
    {
        X = x;
        Y = y;
    }

    public void Set(int x, int y)
    {
        X = x;
        Y = y;
    }

    /// <summary>
    /// Squared, so no square root is taken. Example: (3,4) and (0,0) give 9 + 16 = 25.
    /// </summary>
    public static int DistanceSquared(WorldCoordinate a, WorldCoordinate b)
    {
        int dx = a.X - b.X;
        int dy = a.Y - b.Y;
        return dx * dx + dy * dy;
    }

    public override string ToString()
    {
        return string.Format("X:{0} Y:{1}", X, Y);
    }

    /// <summary>
    /// Hashes the formatted text, so coordinates with the same X and Y hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return ToString().GetHashCode();
    }

    public bool Equals(WorldCoordinate other)
    {
        return X == other.X && Y == other.Y;
    }
}
