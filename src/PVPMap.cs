using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

/// <summary>
/// The world map component under the PVPSystem root: it follows the tile camera, keeps the map
/// data's blocks around the camera centre and culls the tiles to the view, turns taps into tile
/// selections (the touch circle or the tile's detail dialog), and switches between the normal
/// mode, teleport/placement mode (the TeleportHighlight marker) and the spell targeting modes.
/// The tile views are parented under the layer transforms (Terrains, Water, ...). Drawing is the
/// engine's; this keeps the state and the objects.
/// </summary>
public class PVPMap : MonoBehaviour
{
    public enum Mode
    {
        Normal,
        Teleport,
        SingleSpell,
        MultipleSpell,
        PlaceTurret
    }

    public const string TELEPORT_HIGHLIGHT_PATH = "Prefab/Kingdom/TeleportHighlight";
    public const string TILE_HIGHLIGHT_PATH = "Prefab/Kingdom/TileHighlight";
    public const string SPELL_DIALOG_PATH = "Prefab/Kingdom/SingleCastSpellDialog";
    public const string SPELL_SELECTION_PATH = "Prefab/Kingdom/SingleCastSpellSelection";
    public const string TASK_MARKER_PATH = "Prefab/Kingdom/KingdomTaskMarker";

    /// <summary>
    /// Radius, in tiles, of the area around a kingdom's centre (the wonder) where foreigners may
    /// fight monsters and bosses.
    /// </summary>
    public const int HEITUDI_RADIUS = 30;

    public Transform Terrains;
    public Transform Water;
    public Transform Resources;
    public Transform Cities;
    public Transform Fortress;
    public Transform Monsters;
    public Transform Wonders;
    public Transform Bannar;

    /// <summary>
    /// A location to show once the map is up (set by screens that switch to the map first).
    /// Coordinate.zero means none.
    /// </summary>
    public static Coordinate PendingGotoRequest = Coordinate.zero;

    /// <summary>
    /// Set to make the next frame recompute the centre and the view even if the camera did not
    /// move.
    /// </summary>
    public bool ForceUpdate;

    DynamicMapData m_MapData;
    TileCamera m_TileCamera;
    Coordinate m_CurrentKXY;
    TileData m_SelectedTile;
    Mode m_Mode = Mode.Normal;
    Vector3 m_LastCameraPosition;
    Rect m_LastViewport;
    bool m_ShowCircleOnEnter;
    Coordinate m_CircleLocation;

    TeleportHighlight m_TeleportHighlight;
    GameObject m_Highlight;
    SingleCastSpellDialog m_SpellDialog;
    SingleCastSpellSelection m_SpellSelection;
    TempleSkillInfo m_SpellSkill;
    KingSkillInfo m_KingSkill;
    Coordinate m_SpellCenter;
    GameObject m_TaskMarker;
    static bool s_KingdomTaskMarkerPending;

    public Coordinate CurrentKXY
    {
        get { return m_CurrentKXY; }
        set { m_CurrentKXY = value; }
    }

    public TileData SelectedTile
    {
        get { return m_SelectedTile; }
    }

    public Mode CurrentMode
    {
        get { return m_Mode; }
    }

    public DynamicMapData MapData
    {
        get { return m_MapData; }
    }

    /// <summary>
    /// Inside the wonder area of a kingdom's centre, where foreigners may attack.
    /// </summary>
    public static bool InHeitudi(Coordinate location)
    {
        DynamicMapData mapData = MapUtils.IsPitWorld(location.K) ? PitMapData.MapData : PVPMapData.MapData;
        long centerX = (long)(mapData.TilesPerKingdom.x / 2);
        long centerY = (long)(mapData.TilesPerKingdom.y / 2);
        // Tile Y steps are half as long as X steps on screen, so Y counts half.
        long dx = System.Math.Abs(location.X - centerX);
        long dy = System.Math.Abs(location.Y - centerY);
        return dx + dy / 2 <= HEITUDI_RADIUS;
    }

    /// <summary>
    /// The player looks at a kingdom other than the one it belongs to.
    /// </summary>
    public bool IsForeigner()
    {
        UserData user = PlayerData.inst.userData;
        return user != null && user.IsForeigner;
    }

    public void Setup(DynamicMapData mapData)
    {
        m_MapData = mapData;
        m_TileCamera = UIManager.inst != null ? UIManager.inst.tileCamera : null;

        float scale = GameEngine.IsAvailable ? GameEngine.Instance.tileMapScale : 0.01f;
        transform.localScale = new Vector3(scale, scale, scale);

        Terrains = EnsureLayer(Terrains, "Terrains");
        Water = EnsureLayer(Water, "Water");
        Resources = EnsureLayer(Resources, "Resources");
        Cities = EnsureLayer(Cities, "Cities");
        Fortress = EnsureLayer(Fortress, "Fortress");
        Monsters = EnsureLayer(Monsters, "Monsters");
        Wonders = EnsureLayer(Wonders, "Wonders");
        Bannar = EnsureLayer(Bannar, "Bannar");

        if (m_TileCamera != null)
        {
            m_TileCamera.SetXYPlane(new Plane(Vector3.back, transform.position));
        }
        m_Mode = Mode.Normal;
        m_SelectedTile = null;
        ForceUpdate = true;
        // The circle's buttons are bound to the controller and map of the setup that built them:
        // a new map builds them again on its first tap.
        KingdomCircleBtnCollection.Instance.CircleBtnPair.Clear();
    }

    public void Shutdown()
    {
        EnterNormalMode();
        HideHighlight();
        if (m_TaskMarker != null)
        {
            Destroy(m_TaskMarker);
            m_TaskMarker = null;
        }
        if (m_MapData != null)
        {
            m_MapData.OnEnterKingdomBlock -= OnEnterBlockShowCircle;
        }
        m_SelectedTile = null;
        m_MapData = null;
    }

    void Update()
    {
        // A restart disposes the map data and clears the engine at once; the map, gone at the end of
        // that frame, loads nothing more.
        if (m_MapData == null || !GameEngine.IsAvailable)
        {
            return;
        }

        if (!PendingGotoRequest.Equals(Coordinate.zero))
        {
            Coordinate target = PendingGotoRequest;
            PendingGotoRequest = Coordinate.zero;
            GotoLocation(target, false);
        }

        RefreshView();
        m_MapData.CullAndShow(transform);
    }

    /// <summary>
    /// Recomputes the centre tile and the view from the camera when it moved (or ForceUpdate is
    /// set) and hands them to the map data, which loads blocks and culls tiles.
    /// </summary>
    void RefreshView()
    {
        Vector3 cameraPosition = m_TileCamera != null ? m_TileCamera.transform.position : CenterWorldPosition();
        Rect viewport = GetClipViewport();
        if (!ForceUpdate && cameraPosition == m_LastCameraPosition && viewport == m_LastViewport)
        {
            return;
        }
        ForceUpdate = false;
        m_LastCameraPosition = cameraPosition;
        m_LastViewport = viewport;

        if (m_TileCamera != null)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(cameraPosition.x, cameraPosition.y, transform.position.z));
            WorldCoordinate center = m_MapData.ConvertPixelPositionToWorldCoordinate(new Vector2(local.x, local.y));
            m_CurrentKXY = m_MapData.ConvertWorldCoordinateToKXY(center);
            m_MapData.UpdateCenter(center);
        }
        else
        {
            m_MapData.UpdateCenter(m_MapData.ConvertTileKXYToWorldCoordinate(m_CurrentKXY));
        }
        m_MapData.UpdateViewport(viewport);
        // The HUD names the kingdom the map looks at.
        UIManager.inst.publicHUD.SetKingdomInfo(m_MapData.FindKingdomByID(m_CurrentKXY.K));
    }

    Vector3 CenterWorldPosition()
    {
        return transform.TransformPoint(m_MapData.ConvertTileKXYToPixelPosition(m_CurrentKXY));
    }

    /// <summary>
    /// The part of the map the camera shows, in map pixels: x/y is the top-left corner and the
    /// height is negative (pixel Y falls southwards), as the blocks and tiles test it.
    /// </summary>
    public Rect GetClipViewport()
    {
        Rect world;
        if (m_TileCamera != null)
        {
            world = m_TileCamera.GetViewport();
        }
        else
        {
            Vector3 center = m_MapData != null ? CenterWorldPosition() : transform.position;
            world = new Rect(center.x - 10f, center.y - 6f, 20f, 12f);
        }
        Vector3 min = transform.InverseTransformPoint(new Vector3(world.xMin, world.yMin, transform.position.z));
        Vector3 max = transform.InverseTransformPoint(new Vector3(world.xMax, world.yMax, transform.position.z));
        return new Rect(min.x, max.y, max.x - min.x, min.y - max.y);
    }

    public void GotoLocation(Coordinate location)
    {
        GotoLocation(location, false);
    }

    /// <summary>
    /// Centres the camera on the tile and loads the blocks around it; with showCircle the touch
    /// circle opens on the tile, at once when its block is loaded or else once it has been entered.
    /// </summary>
    public void GotoLocation(Coordinate location, bool showCircle)
    {
        if (m_MapData == null)
        {
            PendingGotoRequest = location;
            return;
        }

        m_CurrentKXY = location;
        if (s_KingdomTaskMarkerPending)
        {
            s_KingdomTaskMarkerPending = false;
            ShowKingdomTaskMarker(location);
        }
        Vector3 target = transform.TransformPoint(m_MapData.ConvertTileKXYToPixelPosition(location));
        if (m_TileCamera != null)
        {
            m_TileCamera.SetTargetLookPosition(target, false);
        }
        ForceUpdate = true;
        RefreshView();

        if (showCircle)
        {
            if (m_MapData.GetReferenceAt(location) != null && !m_MapData.NeedRequestEnterKingdom(location))
            {
                ShowCircleAt(location);
            }
            else
            {
                m_CircleLocation = location;
                m_MapData.OnEnterKingdomBlock -= OnEnterBlockShowCircle;
                m_MapData.OnEnterKingdomBlock += OnEnterBlockShowCircle;
            }
        }
    }

    void OnEnterBlockShowCircle()
    {
        if (m_MapData != null)
        {
            m_MapData.OnEnterKingdomBlock -= OnEnterBlockShowCircle;
        }
        ShowCircleAt(m_CircleLocation);
    }

    /// <summary>
    /// Moves the camera so the world position sits over the screen widget (the empty part of the
    /// dialog that shows the tile); without a widget the position is centred.
    /// </summary>
    public void FocusTile(Vector3 worldPosition, UIWidget focusTarget, float duration = 0.3f)
    {
        Vector3 target = worldPosition;
        if (focusTarget != null && m_TileCamera != null)
        {
            UICamera ui = UICamera.current;
            Camera uiCamera = ui != null ? ui.cachedCamera : null;
            Camera tileCamera = m_TileCamera.GetComponent<Camera>();
            if (uiCamera != null && tileCamera != null)
            {
                Vector3 screen = uiCamera.WorldToScreenPoint(focusTarget.transform.position);
                Vector3 hit = m_TileCamera.GetWorldHitPoint(screen);
                Vector3 offset = m_TileCamera.transform.position - hit;
                target = worldPosition + new Vector3(offset.x, offset.y, 0f);
            }
        }
        if (m_TileCamera != null)
        {
            m_TileCamera.SetTargetLookPosition(target, duration > 0f);
        }
        ForceUpdate = true;
    }

    #region tiles and the touch circle

    /// <summary>
    /// A tap on the map: in a spell mode it picks the spell's target, in normal mode it opens the
    /// tapped tile. Teleport mode leaves taps to the marker.
    /// </summary>
    void OnTap(TapGesture gesture)
    {
        if (m_MapData == null || m_TileCamera == null)
        {
            return;
        }
        Vector3 hit = m_TileCamera.GetWorldHitPoint(gesture.Position);
        Vector3 local = transform.InverseTransformPoint(hit);
        Coordinate location = m_MapData.ConvertPixelPositionToTileKXY(new Vector2(local.x, local.y));
        switch (m_Mode)
        {
            case Mode.Normal:
                OnTileClicked(location);
                break;
            case Mode.SingleSpell:
            case Mode.MultipleSpell:
                SelectSpellTarget(location);
                break;
        }
    }

    /// <summary>
    /// In teleport mode a drag moves the marker; otherwise it pans the camera.
    /// </summary>
    void OnDrag(DragGesture gesture)
    {
        if (m_Mode == Mode.Teleport && m_TeleportHighlight != null)
        {
            switch (gesture.Phase)
            {
                case ContinuousGesturePhase.Started:
                    m_TeleportHighlight.StartDragging(gesture);
                    break;
                case ContinuousGesturePhase.Updated:
                    m_TeleportHighlight.UpdateDragging(gesture);
                    break;
                case ContinuousGesturePhase.Ended:
                    m_TeleportHighlight.StopDragging();
                    break;
            }
            return;
        }
        if (m_TileCamera != null && gesture.Phase == ContinuousGesturePhase.Updated)
        {
            Vector3 from = m_TileCamera.GetWorldHitPoint(gesture.Position - gesture.DeltaMove);
            Vector3 to = m_TileCamera.GetWorldHitPoint(gesture.Position);
            Vector3 delta = from - to;
            delta.z = 0f;
            m_TileCamera.Translate(delta);
            UIManager.inst.CloseKingdomTouchCircle();
        }
    }

    /// <summary>
    /// A tap on the tile: in a spell mode it picks the spell's target; otherwise monsters, bosses and
    /// the throne's towers open their detail dialog and every other tile opens the touch circle.
    /// </summary>
    public void OnTileClicked(Coordinate location)
    {
        if (m_Mode == Mode.SingleSpell || m_Mode == Mode.MultipleSpell)
        {
            SelectSpellTarget(location);
            return;
        }
        TileData tile = m_MapData.GetReferenceAt(location);
        if (tile == null)
        {
            return;
        }
        UIManager.inst.CloseKingdomTouchCircle();
        m_SelectedTile = tile;
        switch (tile.TileType)
        {
            case TileType.Encounter:
                UIManager.inst.OpenDlg("PVEMonsterDetailDialog", new PVEMonsterDetailDialog.Parameter { coordinate = tile.Location }, true, true, true);
                break;
            case TileType.WorldBoss:
                UIManager.inst.OpenDlg("WorldBossDetaillDlg", new WorldBossDetaillDlg.Parameter { coordinate = tile.Location }, true, true, true);
                break;
            case TileType.KingdomBoss:
                UIManager.inst.OpenDlg("KingdomBossDetailDlg", new KingdomBossDetailDlg.Parameter { coordinate = tile.Location }, true, true, true);
                break;
            case TileType.EventVisitNPC:
                UIManager.inst.OpenDlg("FestivalVisitDlg", new FestivalVisitDlg.Parameter { coordinate = tile.Location }, true, true, true);
                break;
            case TileType.WonderTower:
                UIManager.inst.OpenDlg("PopupTileInfoMiniWonder", new PopupTileInfoMiniWonder.Parameter { tileData = tile }, true, true, true);
                break;
            default:
                ShowCircleAt(tile.Location);
                break;
        }
    }

    /// <summary>
    /// Selects the tile (its owning tile for a part of a bigger object) and opens the touch circle
    /// over it with the actions that fit it.
    /// </summary>
    public void ShowCircleAt(Coordinate location)
    {
        if (m_MapData == null)
        {
            return;
        }
        TileData tile = m_MapData.GetReferenceAt(location);
        if (tile == null)
        {
            return;
        }
        m_SelectedTile = tile;

        KingdomCircleBtnCollection collection = KingdomCircleBtnCollection.Instance;
        if (collection.CircleBtnPair.Count == 0)
        {
            collection.Create();
        }
        List<CityCircleBtnPara> buttons = new List<CityCircleBtnPara>();
        List<string> keys = GetCircleButtons(tile);
        for (int i = 0; i < keys.Count; i++)
        {
            CityCircleBtnPara para;
            if (collection.CircleBtnPair.TryGetValue(keys[i], out para))
            {
                buttons.Add(para);
            }
        }
        AddMapButtons(tile, buttons);

        KingdomTouchCircle circle = KingdomTouchCircle.Instance;
        circle.Close();
        circle.Para = new KingdomTouchCircle.Parameter
        {
            tData = tile,
            title = GetTileTitle(tile),
            buttons = buttons
        };
        circle.transform.position = transform.TransformPoint(tile.Position);
        circle.Open(Bannar != null ? Bannar : transform);
        circle.transform.position = transform.TransformPoint(tile.Position);
    }

    string GetTileTitle(TileData tile)
    {
        if (tile.TileType == TileType.City)
        {
            return tile.OwnerID == PlayerData.inst.uid ? Utils.XLAT("id_my_city") : tile.OwnerName;
        }
        TileDefinition definition;
        if (tile.TileID != 0 && m_MapData.Tileset.TryGetValue(tile.TileID, out definition))
        {
            return Utils.XLAT(definition.PrefabName + "_name");
        }
        return MapUtils.GetCoordinateString(tile.Location.K, tile.Location.X, tile.Location.Y);
    }

    /// <summary>
    /// The touch circle's buttons (KingdomCircleBtnCollection ids) for the tile, by its type and
    /// by whose it is.
    /// </summary>
    List<string> GetCircleButtons(TileData tile)
    {
        List<string> keys = new List<string>();
        long uid = PlayerData.inst.uid;
        long allianceId = PlayerData.inst.allianceId;
        bool ownKingdom = tile.Location.K == PlayerData.inst.playerCityData.cityLocation.K;
        bool mine = tile.OwnerID != 0 && tile.OwnerID == uid;
        bool ally = !mine && tile.OwnerID != 0 && allianceId != 0 && tile.AllianceID == allianceId;

        switch (tile.TileType)
        {
            case TileType.City:
                if (mine)
                {
                    keys.Add("ownerProfile");
                    keys.Add("enter_city");
                    keys.Add("ownerBoost");
                }
                else if (ally)
                {
                    keys.Add("allyReinforce");
                    keys.Add("allyTradeKingdom");
                }
                else
                {
                    keys.Add("enemyProfile");
                    keys.Add("enemyScout");
                    keys.Add("enemyRally");
                    keys.Add("enemyAttack");
                }
                break;
            case TileType.Camp:
                if (mine)
                {
                    keys.Add("encampInfo");
                    keys.Add("encampRecall");
                }
                else if (!ally)
                {
                    keys.Add("enemyEncampInfo");
                    keys.Add("enemyEncampScout");
                    keys.Add("enemyEncampAttack");
                }
                break;
            case TileType.Resource1:
            case TileType.Resource2:
            case TileType.Resource3:
            case TileType.Resource4:
            case TileType.PitMine:
                if (mine)
                {
                    keys.Add("resTileInfo");
                    keys.Add("troopcallback");
                }
                else if (tile.OwnerID == 0)
                {
                    keys.Add("resTileInfo");
                    keys.Add(ownKingdom ? "gatherresource" : "occupyOtherKingdom");
                }
                else if (!ally)
                {
                    keys.Add("enemyScout");
                    keys.Add("enemyAttack");
                }
                else
                {
                    keys.Add("resTileInfo");
                }
                break;
            case TileType.Digsite:
                keys.Add("digsiteInfo");
                if (mine)
                {
                    keys.Add("troopcallback");
                }
                else if (tile.OwnerID == 0)
                {
                    keys.Add("dig");
                }
                else if (!ally)
                {
                    keys.Add("enemyAttack");
                }
                break;
            case TileType.GveCamp:
                keys.Add("gveCampInfo");
                keys.Add("gveCampAttack");
                break;
            case TileType.Mountain:
                keys.Add("teleport2Mountain");
                keys.Add("occupyMountain");
                break;
            case TileType.Water:
                keys.Add("teleport2Water");
                keys.Add("occupyWater");
                break;
            case TileType.Wonder:
            case TileType.WonderTower:
                if (HolderAllianceID(tile) != 0 && HolderAllianceID(tile) == allianceId)
                {
                    keys.Add("zhanlingWonder");
                }
                else
                {
                    keys.Add("enemyScout");
                    keys.Add("enemyRally");
                    keys.Add("enemyAttack");
                }
                break;
            case TileType.AllianceFortress:
            case TileType.AllianceTemple:
                if (tile.BuildingAllianceID != 0 && tile.BuildingAllianceID == allianceId)
                {
                    keys.Add("buildfortress");
                    keys.Add("guardfortress");
                    keys.Add("fortresstroopcallback");
                    keys.Add("takeBackFortress");
                }
                else
                {
                    keys.Add("enemyScout");
                    keys.Add("enemyRally");
                    keys.Add("enemyFortressAttack");
                }
                break;
            case TileType.AllianceWarehouse:
            case TileType.AllianceSuperMine:
            case TileType.AlliancePortal:
            case TileType.AllianceHospital:
            case TileType.AllianceValhalla:
                if (tile.BuildingAllianceID != 0 && tile.BuildingAllianceID == allianceId)
                {
                    if (tile.TileType == TileType.AllianceSuperMine)
                    {
                        keys.Add("gatherSuperMine");
                    }
                    if (tile.TileType == TileType.AlliancePortal)
                    {
                        keys.Add("enemyAllianceBossRally");
                    }
                    keys.Add("buildfortress");
                    keys.Add("fortresstroopcallback");
                    keys.Add("takeBackFortress");
                }
                break;
            case TileType.WonderTree:
                keys.Add("occupyWonder");
                break;
            default:
                // Free ground: move the city here or camp on it; a lord choosing a kingdom to move to
                // (server relocation) joins it here.
                if (!ownKingdom && ServerRelocationManager.Instance.IsRelocating)
                {
                    keys.Add("relocationTeleport");
                }
                else if (!ownKingdom)
                {
                    keys.Add(PlayerData.inst.userData != null && PlayerData.inst.userData.IsForeigner ? "crossbackteleport" : "crossteleport");
                    keys.Add("occupyOtherKingdom");
                }
                else
                {
                    keys.Add("teleport");
                    keys.Add("occupyTile");
                }
                break;
        }
        return keys;
    }

    /// <summary>
    /// The buttons the map adds itself: the throne's state and, on a throne the player's alliance
    /// holds, the troops in it (the collection's "troopdetail", which has no handler of its own); and
    /// on every tile the bookmark.
    /// </summary>
    void AddMapButtons(TileData tile, List<CityCircleBtnPara> buttons)
    {
        if (tile.TileType == TileType.Wonder)
        {
            buttons.Insert(0, new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_description", "kingdom_resource_info", new EventDelegate(this, "OnShowWonderState"), true));
            if (HolderAllianceID(tile) != 0 && HolderAllianceID(tile) == PlayerData.inst.allianceId)
            {
                buttons.Add(new CityCircleBtnPara(AtlasType.Gui_2, "icon_kingdom_profile", "march_troops", new EventDelegate(this, "OnShowWonderTroops"), true));
            }
        }
        buttons.Add(new CityCircleBtnPara(AtlasType.Gui_2, "bookmark_location", "kingdom_tile_bookmark", new EventDelegate(this, "OnBookmark"), true));
    }

    /// <summary>The alliance holding the tile's building: the throne's is its wonder row's holder.</summary>
    static long HolderAllianceID(TileData tile)
    {
        if (tile.TileType == TileType.Wonder)
        {
            return tile.WonderData != null ? tile.WonderData.OWNER_ALLIANCE_ID : 0;
        }
        return tile.BuildingAllianceID;
    }

    /// <summary>
    /// A highlight frame at the map position (map pixels), scaled; it stays until the next one or
    /// the next mode change.
    /// </summary>
    public void ShowHighlight(Vector3 position, Vector3 scale)
    {
        if (m_Highlight == null)
        {
            GameObject prefab = AssetManager.Instance.HandyLoad(TILE_HIGHLIGHT_PATH, typeof(GameObject)) as GameObject;
            m_Highlight = prefab != null ? Instantiate(prefab) : new GameObject("TileHighlight");
            m_Highlight.transform.SetParent(Bannar != null ? Bannar : transform, false);
        }
        m_Highlight.transform.localPosition = position;
        m_Highlight.transform.localScale = scale;
        m_Highlight.SetActive(true);
    }

    void HideHighlight()
    {
        if (m_Highlight != null)
        {
            Destroy(m_Highlight);
            m_Highlight = null;
        }
    }

    /// <summary>
    /// The next location the map goes to is the kingdom task's target (the sealed treasure map's
    /// dig site): the task marker is put over it.
    /// </summary>
    public static void EnableKingdomTaskMarker()
    {
        s_KingdomTaskMarkerPending = true;
    }

    void ShowKingdomTaskMarker(Coordinate location)
    {
        if (m_TaskMarker == null)
        {
            GameObject prefab = AssetManager.Instance.HandyLoad(TASK_MARKER_PATH, typeof(GameObject)) as GameObject;
            m_TaskMarker = prefab != null ? Instantiate(prefab) : new GameObject("KingdomTaskMarker");
            m_TaskMarker.transform.SetParent(Bannar != null ? Bannar : transform, false);
        }
        m_TaskMarker.transform.localPosition = m_MapData.ConvertTileKXYToPixelPosition(location);
        m_TaskMarker.SetActive(true);
    }

    #endregion

    #region modes

    /// <summary>
    /// Back to plain browsing: the teleport marker and the spell targeting go away.
    /// </summary>
    public void EnterNormalMode()
    {
        ResetTeleport();
        if (m_SpellDialog != null)
        {
            Destroy(m_SpellDialog.gameObject);
            m_SpellDialog = null;
        }
        if (m_SpellSelection != null)
        {
            Destroy(m_SpellSelection.gameObject);
            m_SpellSelection = null;
        }
        if (m_MapData != null)
        {
            ClearSpellAbleState();
        }
        m_SpellSkill = null;
        m_KingSkill = null;
        m_Mode = Mode.Normal;
    }

    public void EnterTeleportMode(Coordinate location, TeleportMode teleportMode)
    {
        EnterTeleportMode(location, teleportMode, 0, false);
    }

    /// <summary>
    /// Puts the teleport marker (city or building footprint) on the tile and lets the player drag
    /// it; the marker's buttons send the move. allianceBuildingID is the building or item config
    /// id of a placement.
    /// </summary>
    public void EnterTeleportMode(Coordinate location, TeleportMode teleportMode, long allianceBuildingID, bool keepTargetInCenter = false)
    {
        if (m_MapData == null)
        {
            return;
        }
        UIManager.inst.CloseKingdomTouchCircle();
        EnterNormalMode();

        GameObject prefab = AssetManager.Instance.HandyLoad(TELEPORT_HIGHLIGHT_PATH, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            return;
        }
        GameObject go = Instantiate(prefab);
        go.transform.SetParent(Bannar != null ? Bannar : transform, false);
        m_TeleportHighlight = go.GetComponent<TeleportHighlight>();
        if (m_TeleportHighlight == null)
        {
            Destroy(go);
            return;
        }
        m_Mode = Mode.Teleport;
        m_TeleportHighlight.InitCamera(m_TileCamera);
        m_TeleportHighlight.OnCancel = OnTeleportCancelled;
        m_TeleportHighlight.OnConfirm = OnTeleportConfirmed;
        WorldCoordinate target = m_MapData.ConvertTileKXYToWorldCoordinate(location);
        // The marker shows and takes the advanced teleport (artifact, owned item, buy-and-use) under BEGINNER_TELEPORT.
        m_TeleportHighlight.Setup(teleportMode == TeleportMode.ADVANCE_TELEPORT ? TeleportMode.BEGINNER_TELEPORT : teleportMode, m_MapData, go.transform.parent, target, allianceBuildingID, null, keepTargetInCenter);
    }

    /// <summary>
    /// Placing a defence turret uses the fortress footprint with the turret's building config.
    /// </summary>
    public void EnterPlaceTurretMode(Coordinate location, long buildingConfigId, bool keepTargetInCenter = false)
    {
        EnterTeleportMode(location, TeleportMode.PLACE_FORTRESS, buildingConfigId, keepTargetInCenter);
        if (m_Mode == Mode.Teleport)
        {
            m_Mode = Mode.PlaceTurret;
        }
    }

    void OnTeleportCancelled()
    {
        EnterNormalMode();
    }

    void OnTeleportConfirmed(Coordinate target)
    {
        EnterNormalMode();
    }

    /// <summary>
    /// Removes the teleport marker, unless it is an alliance war move that must still finish.
    /// </summary>
    public void ResetTeleport()
    {
        if (m_TeleportHighlight != null && m_TeleportHighlight.CanDestroy)
        {
            Destroy(m_TeleportHighlight.gameObject);
            m_TeleportHighlight = null;
            if (m_Mode == Mode.Teleport || m_Mode == Mode.PlaceTurret)
            {
                m_Mode = Mode.Normal;
            }
        }
    }

    /// <summary>
    /// Alliance war ended: its teleport marker goes away even though it cannot be cancelled.
    /// </summary>
    public void CancelAllianceWarTeleport()
    {
        if (m_TeleportHighlight != null)
        {
            TeleportMode mode = m_TeleportHighlight.GetTeleportMode();
            if (mode == TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT || mode == TeleportMode.ALLIANCE_WAR_TELEPORT || mode == TeleportMode.ALLIANCE_WAR_BACK_TELEPORT)
            {
                m_TeleportHighlight.CanDestroy = true;
                ResetTeleport();
            }
        }
    }

    public void EnterSingleSpellMode(TempleSkillInfo skillInfo)
    {
        EnterSpellMode(skillInfo, Mode.SingleSpell, m_CurrentKXY);
    }

    public void EnterMultipleSpellMode(TempleSkillInfo skillInfo)
    {
        EnterSpellMode(skillInfo, Mode.MultipleSpell, m_CurrentKXY);
    }

    /// <summary>
    /// Area spells start on the given tile.
    /// </summary>
    public void EnterMultipleSpellMode(TempleSkillInfo skillInfo, Coordinate center)
    {
        EnterSpellMode(skillInfo, Mode.MultipleSpell, center);
        SelectSpellTarget(center);
    }

    void EnterSpellMode(TempleSkillInfo skillInfo, Mode mode, Coordinate center)
    {
        EnterNormalMode();
        if (skillInfo == null)
        {
            return;
        }
        m_Mode = mode;
        m_SpellSkill = skillInfo;
        m_SpellCenter = center;
        ShowSpellDialog();
        if (m_SpellDialog != null)
        {
            m_SpellDialog.SetData(skillInfo);
        }
    }

    /// <summary>
    /// The king's skill on one city: the player picks the target on the map.
    /// </summary>
    public void EnterSingleSpellMode(KingSkillInfo skillInfo)
    {
        EnterNormalMode();
        if (skillInfo == null)
        {
            return;
        }
        m_Mode = Mode.SingleSpell;
        m_KingSkill = skillInfo;
        m_SpellCenter = m_CurrentKXY;
        ShowSpellDialog();
        if (m_SpellDialog != null)
        {
            m_SpellDialog.SetData(skillInfo);
        }
    }

    void ShowSpellDialog()
    {
        GameObject prefab = AssetManager.Instance.HandyLoad(SPELL_DIALOG_PATH, typeof(GameObject)) as GameObject;
        if (prefab != null)
        {
            GameObject go = Instantiate(prefab);
            if (UIManager.inst != null && UIManager.inst.uiRoot != null)
            {
                go.transform.SetParent(UIManager.inst.uiRoot.transform, false);
            }
            m_SpellDialog = go.GetComponent<SingleCastSpellDialog>();
        }
    }

    /// <summary>
    /// Marks the tiles the spell would hit and shows the cast button over the chosen tile.
    /// </summary>
    void SelectSpellTarget(Coordinate location)
    {
        if (m_MapData == null || (m_SpellSkill == null && m_KingSkill == null))
        {
            return;
        }
        TileData tile = m_MapData.GetReferenceAt(location);
        if (tile == null)
        {
            return;
        }
        m_SelectedTile = tile;
        m_SpellCenter = tile.Location;

        ClearSpellAbleState();
        string message = string.Empty;
        bool can = m_KingSkill != null ? m_KingSkill.MeetCondition(tile) : Utils.CanSpellToTargetTile(m_SpellSkill, tile, ref message);
        tile.CurrentSpellAbleState = can ? TileData.SpellAbleState.SpellAbleTrue : TileData.SpellAbleState.SpellAbleFalse;
        if (m_Mode == Mode.MultipleSpell && m_SpellSkill.TargetArea > 1)
        {
            int radius = m_SpellSkill.TargetArea / 2;
            for (int dx = -radius; dx <= radius; dx++)
            {
                for (int dy = -radius * 2; dy <= radius * 2; dy++)
                {
                    TileData other = m_MapData.GetTileAt(tile.Location.K, tile.Location.X + dx, tile.Location.Y + dy);
                    if (other != null && other != tile)
                    {
                        string otherMessage = string.Empty;
                        other.CurrentSpellAbleState = Utils.CanSpellToTargetTile(m_SpellSkill, other, ref otherMessage)
                            ? TileData.SpellAbleState.SpellAbleTrue : TileData.SpellAbleState.SpellAbleFalse;
                    }
                }
            }
        }

        if (m_SpellSelection == null)
        {
            GameObject prefab = AssetManager.Instance.HandyLoad(SPELL_SELECTION_PATH, typeof(GameObject)) as GameObject;
            GameObject go = prefab != null ? Instantiate(prefab) : new GameObject("SingleCastSpellSelection");
            go.transform.SetParent(Bannar != null ? Bannar : transform, false);
            m_SpellSelection = go.GetComponent<SingleCastSpellSelection>();
            if (m_SpellSelection == null)
            {
                m_SpellSelection = go.AddComponent<SingleCastSpellSelection>();
            }
        }
        m_SpellSelection.transform.localPosition = tile.Position;
        if (m_KingSkill != null)
        {
            m_SpellSelection.SetData(m_KingSkill, tile);
        }
        else
        {
            m_SpellSelection.SetData(m_SpellSkill, tile);
        }
        m_SpellSelection.gameObject.SetActive(true);
    }

    void ClearSpellAbleState()
    {
        if (m_SelectedTile != null)
        {
            long k = m_SpellCenter.K;
            int radius = m_SpellSkill != null ? System.Math.Max(1, m_SpellSkill.TargetArea / 2) : 1;
            for (long dx = -radius; dx <= radius; dx++)
            {
                for (long dy = -radius * 2; dy <= radius * 2; dy++)
                {
                    TileData other = m_MapData.GetTileAt(k, m_SpellCenter.X + dx, m_SpellCenter.Y + dy);
                    if (other != null)
                    {
                        other.CurrentSpellAbleState = TileData.SpellAbleState.SpellAbleNone;
                    }
                }
            }
        }
    }
    #endregion

    #region touch circle handlers (bound by name in KingdomCircleBtnCollection)

    /// <summary>
    /// Sends resources to the ally whose city is selected; it needs a marketplace, whose level
    /// sets how much one trade carries.
    /// </summary>
    public void OnTrade()
    {
        if (m_SelectedTile == null || m_SelectedTile.OwnerID == 0)
        {
            return;
        }
        int marketLevel = CityManager.inst.GetHighestBuildingLevelFor("marketplace");
        if (marketLevel <= 0)
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_trade_requires_marketplace"), null, 3f, true);
            return;
        }
        AllianceSendResources.Parameter p = new AllianceSendResources.Parameter();
        p.Uid = m_SelectedTile.OwnerID;
        BuildingInfo market = ConfigManager.inst.DB_Building.GetData("marketplace", marketLevel);
        float tradeTax = ConfigManager.inst.DB_BenefitCalc.GetFinalData(0f, "calc_tradetax");
        p.TaxPercent = System.Math.Round(tradeTax, 2);
        p.MaxResourceLoad = ConfigManager.inst.DB_BenefitCalc.GetFinalData(market != null ? (int)market.Benefit_Value_1 : 0, "calc_trade_capacity");
        p.TargetLocation = m_SelectedTile.Location;
        UIManager.inst.OpenPopup("AllianceSendTradePopup", p);
    }

    /// <summary>
    /// Loads the selected event camp's bosses, then shows them.
    /// </summary>
    public void OnShowGveInfo()
    {
        TileData tile = m_SelectedTile;
        if (tile == null)
        {
            return;
        }
        Hashtable postData = new Hashtable();
        postData["k"] = tile.Location.K;
        postData["x"] = tile.Location.X;
        postData["y"] = tile.Location.Y;
        MessageHub.inst.GetPortByAction("Map:loadGveCampInfo").SendRequest(postData, (ret, data) =>
        {
            if (!ret)
            {
                return;
            }
            GveCampData campData = new GveCampData();
            Hashtable reply = data as Hashtable;
            object campInfo = reply != null && reply.ContainsKey("gve_camp") ? reply["gve_camp"] : data;
            campData.Decode(campInfo, NetServerTime.inst.ServerTimestamp);
            UIManager.inst.OpenDlg("GveBossDetailDialog", new GveBossDetailDialog.Parameter { tileData = tile, gveCampData = campData }, true, true, true);
        }, true);
    }

    /// <summary>
    /// The selected throne's state: who holds it, its records and its hall of fame.
    /// </summary>
    public void OnShowWonderState()
    {
        if (m_SelectedTile == null)
        {
            return;
        }
        UIManager.inst.OpenPopup("Wonder/WonderStatePopup", new WonderStatePopup.Parameter { worldId = m_SelectedTile.Location.K });
    }

    /// <summary>
    /// The marches holding the selected throne.
    /// </summary>
    public void OnShowWonderTroops()
    {
        if (m_SelectedTile == null)
        {
            return;
        }
        UIManager.inst.OpenPopup("Wonder/KingdomWarMarchPopup", new KingdomWarMarchPopup.Parameter { tileData = m_SelectedTile, titleKey = "march_troops" });
    }

    /// <summary>
    /// Bookmarks the selected tile.
    /// </summary>
    public void OnBookmark()
    {
        if (m_SelectedTile == null)
        {
            return;
        }
        UIManager.inst.OpenPopup("Bookmark/BookmarkCreatePopup", new BookmarkCreatePopup.Parameter { tileData = m_SelectedTile });
    }

    public void OnShowFallenKnight()
    {
        UIManager.inst.OpenDlg("Activity/ActivityFallenKnightRewardDlg", null, true, true, true);
    }

    /// <summary>
    /// The camp's attack: its bosses are rallied from its boss list, each with its own index and
    /// spirit cost (a rally without a boss index sends nothing).
    /// </summary>
    public void OnGveAttack()
    {
        OnShowGveInfo();
    }

    /// <summary>
    /// Takes the selected alliance building back down (fortress and temple have their own
    /// actions).
    /// </summary>
    public void OnTakeBackFortress()
    {
        TileData tile = m_SelectedTile;
        if (tile == null)
        {
            return;
        }
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        string action;
        switch (tile.TileType)
        {
            case TileType.AllianceFortress:
                action = "Map:takeBackAllianceFortress";
                postData["fortress_id"] = tile.FortressData != null ? tile.FortressData.fortressId : 0;
                break;
            case TileType.AllianceTemple:
                action = "Map:takeBackAllianceTemple";
                postData["temple_id"] = tile.TempleData != null ? tile.TempleData.templeId : 0;
                break;
            default:
                action = "Map:takeBackAllianceBuilding";
                postData["building_id"] = tile.ResourceId;
                postData["building_type"] = (int)tile.TileType;
                break;
        }
        MessageHub.inst.GetPortByAction(action).SendRequest(postData, null, true);
    }
    #endregion

    Transform EnsureLayer(Transform layer, string layerName)
    {
        if (layer != null)
        {
            return layer;
        }
        GameObject go = new GameObject(layerName);
        go.transform.SetParent(transform, false);
        return go.transform;
    }
}
