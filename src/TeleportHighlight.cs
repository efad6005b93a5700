/*
 * Shows a draggable four-tile footprint on the world map so the player can pick a destination for
 * a teleport, an alliance-war move or the placement of an alliance building or world boss, then
 * sends the matching request. InitCamera must run first, then Setup stores the mode, places the
 * footprint, spawns a preview model and tells TeleportManager the mode. Drag gestures move
 * CityRoot with the cursor, and UpdateGrids snaps this object's own transform onto the Snap cell
 * under Response. Every frame UpdateWorldCoords works out the four tile coordinates, colours each
 * tile and sets which confirm button is shown and enabled for the mode. OnConfirmPressed converts
 * the top tile to kingdom coordinates and TakeAction routes it to the mode's popup and request.
 */
using System;

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using I2.Loc;

using DB;
using UI;

public class TeleportHighlight : MonoBehaviour
{
    /// <summary>
    /// Item identifiers passed to ItemBag. SHOPITEM_TELEPORT and KINGDOM_TELEPORT_BACK are looked
    /// up by shop ID, while ALLIANCE_TELEPORT and FORTRESS_TELEPORT are counted and used by plain
    /// item ID.
    /// </summary>
    public const string SHOPITEM_TELEPORT = "shopitem_targettele";
    public const string ALLIANCE_TELEPORT = "item_alliancetele";
    public const string FORTRESS_TELEPORT = "item_fortress_teleport";
    public const string KINGDOM_TELEPORT_BACK = "shopitem_excalibur_war_tele_back";
    /// <summary>
    /// POSITION_TOLERANCE is the smallest screen-space gesture move that UpdateDragging acts on.
    /// MOVEMENT_TOLERANCE is the margin inside the inset viewport at which IsWalkCross starts to
    /// slow dragging.
    /// </summary>
    private const float POSITION_TOLERANCE = 0.001f;
    private const float MOVEMENT_TOLERANCE= 0.001f;

    /// <summary>
    /// OnCancel is raised by the cancel button. OnConfirm gets the chosen kingdom coordinate.
    /// </summary>
    public delegate void OnCancelCallback();
    public delegate void OnConfirmCallback(Coordinate target);

    /// <summary>
    /// The four footprint tiles. Row1[0] is the top (target) tile and Row1[1] the right tile.
    /// Row2[0] is the left tile and Row2[1] the bottom tile. UpdateWorldCoords recolours their
    /// materials green or red every frame.
    /// </summary>
    public SpriteRenderer [] Row1;
    public SpriteRenderer [] Row2;
    /// <summary>
    /// Cells the footprint can snap to. UpdateGrids takes the first cell whose box contains
    /// Response's world position.
    /// </summary>
    public BoxCollider2D [] Snap;
    /// <summary>
    /// The footprint's own collider. It is hit-tested when a drag starts, gives the bounds that
    /// keep the camera following, and gives the point that is tested against the Snap cells.
    /// </summary>
    public BoxCollider2D Response;
    /// <summary>
    /// CityRoot is the part that follows the cursor while dragging and holds the preview model.
    /// CityOrigin is the reference point subtracted from a snap cell's position to get the snap
    /// offset.
    /// </summary>
    public GameObject CityRoot;
    public GameObject CityOrigin;
    public UIButton CancelButton;
    public UIButton UseTeleport;
    public UIButton UseArtifactTeleport;
    public UIButton BuyAndUseTeleport;
    public UIButton UseAllianceTeleport;
    public UIButton UseAllianceFortressTeleport;
    public UIButton PlaceFortress;
    public UIButton KingdomTeleport;
    public UIButton AllianceWarBackTeleportButton;
    public UIButton AllianceWarTeleportButton;
    public UILabel Price;
    public UILabel LabelAllianceWarLeft;
    public UILabel LabelAllianceWarRight;

    /// <summary>
    /// Scale applied to cursor movement while the footprint is at or past the inset viewport edge.
    /// At 0.5 the footprint moves half as far as the cursor, which gives the camera-follow in
    /// AdjustCamera room to catch up.
    /// </summary>
    public float WALK_CROSS_FACTOR = 0.5f;
    /// <summary>
    /// Insets in world units trimmed from the camera viewport by GetViewport. The footprint is kept
    /// inside the smaller rectangle that remains.
    /// </summary>
    public float VIEWPORT_TOP = 1.0f;
    public float VIEWPORT_BOTTOM = 2.1f;
    public float VIEWPORT_LEFT = 1.5f;
    public float VIEWPORT_RIGHT = 1.5f;
    /// <summary>
    /// Setup sets this to false for the three alliance-war modes. It is set back to true when the
    /// war back-teleport runs, when AllianceWarEnterTeleport or AllianceWarTeleport starts, or when
    /// OnTeleportCallback receives any server reply.
    /// </summary>
    public bool CanDestroy = true; 

    /// <summary>
    /// Callbacks set by the owner of this highlight. Both may stay null, and every call site checks
    /// them first.
    /// </summary>
    public OnCancelCallback OnCancel = null;
    public OnConfirmCallback OnConfirm = null;

    /// <summary>
    /// Tile coordinates of the footprint's four tiles in world-coordinate form. UpdateWorldCoords
    /// refreshes them each frame, and confirm and error handling read m_T as the chosen target.
    /// </summary>
    WorldCoordinate m_T;
    WorldCoordinate m_L;
    WorldCoordinate m_R;
    WorldCoordinate m_B;

    /// <summary>
    /// m_Dragging is true only while a drag began on Response. The two last positions are
    /// baselines: the world-space one gives the move delta, and the screen-space one gives the
    /// tolerance check.
    /// </summary>
    bool m_Dragging;
    Vector3 m_LastCursorPosition;
    Vector2 m_LastScreenPosition;

    TileCamera m_TileCamera;
    TeleportMode m_TeleportMode;
    DynamicMapData m_MapData;

    Transform m_Parent;
    /// <summary>
    /// Number of times the alliance or fortress teleport tip may still be shown. The flag stops a
    /// second toast from stacking on one that is still visible.
    /// </summary>
    int m_AllianceTeleportToastCount = 0;
    bool m_AllianceTeleportToastShowing = false;
    /// <summary>
    /// In the alliance-building placement modes this is the config ID passed to
    /// DB_AllianceBuildings and sent as config_id. In PLACE_WORLD_BOSS it is instead read as an
    /// item ID through DB_Items and sent as item_id.
    /// </summary>
    long m_AllianceBuildingID;
    /// <summary>
    /// Kingdom coordinate of the starting target. Only its K is used later, by GetConstraint, to
    /// bound dragging to that kingdom.
    /// </summary>
    Coordinate m_InitialLocation;

    /// <summary>
    /// Must be called before Setup, because SetLocation ends by calling Translate on this camera,
    /// and drag handling reads world hit points from it.
    /// </summary>
    public void InitCamera(TileCamera tileCamera)
    {
        this.m_TileCamera = tileCamera;
    }

    /// <summary>
    /// The fields are assigned first because everything after depends on them. SetLocation converts
    /// positions through m_MapData, UpdateWorldCoords reads m_TeleportMode, and GenerateBuilding
    /// spawns under m_Parent. Setting the preview model up after placement puts it at the final
    /// snapped position.
    /// </summary>
    public void Setup(TeleportMode teleportMode, DynamicMapData mapData, Transform parent, WorldCoordinate target, long allianceBuildingID, object data = null, bool keepTargetInCenter = false)
    {
        m_TeleportMode = teleportMode;
        m_MapData = mapData;
        m_Parent = parent;
        m_AllianceBuildingID = allianceBuildingID;
        m_InitialLocation = m_MapData.ConvertWorldCoordinateToKXY(target);

        // The alliance and fortress teleport modes allow three tip toasts in total: this one at
        // setup and up to two more on later drag attempts. A tip counts only once its toast has
        // finished.
        if (m_TeleportMode == TeleportMode.ALLIANCE_TELEPORT)
        {
            m_AllianceTeleportToastCount = 3;
            ShowAllianceTeleportToast();
        }
        else if (m_TeleportMode == TeleportMode.FORTRESS_TELEPORT)
        {
            m_AllianceTeleportToastCount = 3;
            ShowAllianceFortressTeleportToast();
        }
        // The three alliance-war modes start as not destroyable. CanDestroy turns true only
        // through the war teleport paths or a teleport reply.
        CanDestroy = teleportMode != TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT && teleportMode != TeleportMode.ALLIANCE_WAR_TELEPORT && teleportMode != TeleportMode.ALLIANCE_WAR_BACK_TELEPORT;
        // With keepTargetInCenter the camera is centred on the footprint. Otherwise the camera
        // moves only as far as needed to bring the footprint inside the inset viewport.
        SetLocation(target, keepTargetInCenter);
        GenerateBuilding(data);

        TeleportManager.Instance.SetTeleportMode(teleportMode);
    }

    public TeleportMode GetTeleportMode()
    {
        return m_TeleportMode;
    }

    /// <summary>
    /// Moves this object to the pixel position of the target tile and resets its rotation and
    /// scale. The world coordinates are recomputed before the camera is adjusted, so m_T matches
    /// the new position right away.
    /// </summary>
    void SetLocation(WorldCoordinate target, bool keepTargetInCenter = false)
    {
        this.transform.localPosition = m_MapData.ConvertWorldCoordinateToPixelPosition(target);
        this.transform.localRotation = Quaternion.identity;
        this.transform.localScale = Vector3.one;

        UpdateWorldCoords();

        if (keepTargetInCenter)
        {
            AdjustCameraToTargetCenter();
        }
        else
        {
            AdjustCamera();
        }
    }

    /// <summary>
    /// m_T is whatever UpdateWorldCoords last computed, which happens every frame. OnConfirm runs
    /// straight after TakeAction returns. In most modes TakeAction has only opened a confirmation
    /// popup by then, so OnConfirm fires before the player confirms and before any request is sent.
    /// </summary>
    public void OnConfirmPressed()
    {
        Coordinate targetLocation = m_MapData.ConvertWorldCoordinateToKXY(m_T);
        TakeAction(targetLocation);

        if (OnConfirm != null)
        {
            OnConfirm(targetLocation);
        }
    }

    /// <summary>
    /// Left alliance-war button. In enter mode it sends the PVP map back to the player's own city
    /// and hides the transition behind the cloud cover. In war-teleport mode it hands over to the
    /// PVP controller. Both modes then leave PVP teleport mode and clear the payload's teleport
    /// flag.
    /// </summary>
    public void OnAllianceWarBackTeleport()
    {
        CanDestroy = true;
        if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT)
        {
            PVPSystem.Instance.Map.CurrentKXY = PlayerData.inst.playerCityData.cityLocation;
            PVPSystem.Instance.Map.GotoLocation(PlayerData.inst.playerCityData.cityLocation, false);
            // Auto-zoom and 2D touch input come back only after the cloud has covered and then
            // been poked away, so the player cannot act during the transition.
            UIManager.inst.Cloud.CoverCloud(() =>
            {
                UIManager.inst.Cloud.PokeCloud(() =>
                {
                    UIManager.inst.tileCamera.StartAutoZoom();
                    UIManager.inst.EnableUI2DTouchAndMouse();
                });
            });
            UIManager.inst.publicHUD.ShowHUD();
        }
        else if(m_TeleportMode == TeleportMode.ALLIANCE_WAR_TELEPORT)
        {
            AllianceWarBackTeleport();
        }
        PVPSystem.Instance.Map.EnterNormalMode();
        AllianceWarPayload.Instance.IsInAllianceWarTeleport = false;
    }

    /// <summary>
    /// The right alliance-war button shares the normal confirm path, so TakeAction routes it by
    /// mode.
    /// </summary>
    public void OnAllianceWarTeleport()
    {
        OnConfirmPressed();
    }

    /// <summary>
    /// Used by the KingdomTeleport button. Unlike OnConfirmPressed it skips TakeAction, and
    /// OnConfirm runs only after the server reports success.
    /// </summary>
    public void OnWarTeleport()
    {
        Coordinate targetLocation = m_MapData.ConvertWorldCoordinateToKXY(m_T);
        KingdomTeleportAction(targetLocation);
    }

    /// <summary>
    /// Opens a one-button confirmation. On OK it sends the target's k, x and y to
    /// "city:placeInTargetKingdom". On failure it reads errno from a Hashtable reply, and for error
    /// 1400040 it refreshes the map block at the target.
    /// </summary>
    private void KingdomTeleportAction(Coordinate targetLocation)
    {
        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_teleport");
        msg.Content = ScriptLocalization.Get("teleport_adv_confirm");
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable data = new Hashtable();
            data["k"] = targetLocation.K;
            data["x"] = targetLocation.X;
            data["y"] = targetLocation.Y;
            MessageHub.inst.GetPortByAction("city:placeInTargetKingdom").SendRequest(data, (bool ret, object orgData) => {

                if (ret)
                {
                    if (OnConfirm != null)
                    {
                        OnConfirm(targetLocation);
                    }
                }
                else
                {
                    Hashtable orgdata = orgData as Hashtable;
                    if (orgdata == null)
                        return;
                    if (orgdata.ContainsKey("errno"))
                    {
                        int errno = 0;
                        // If errno is not numeric, TryParse leaves the value at 0, which reaches
                        // the empty default case.
                        int.TryParse(orgdata["errno"].ToString(), out errno);
                        switch (errno)
                        {
                            case 1400040:
                                Utils.RefreshBlock(targetLocation);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }, true);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    public void OnCancelButtonPressed()
    {
        if (OnCancel != null)
        {
            OnCancel();
        }
    }

    /// <summary>
    /// Tests whether a world point lies inside a box collider, including its rotation and scale.
    /// The point is moved into the collider's local space and checked against a rectangle centred
    /// on the collider's offset. For offset (0,0) and size (2,1), the rectangle runs from (-1,-0.5)
    /// to (1,0.5), so local point (0.9,0.4) is inside and (1.1,0) is outside.
    /// </summary>
    public static bool Box2DOverlapPoint(BoxCollider2D collider, Vector2 point)
    {
        // InverseTransformPoint returns a Vector3, and storing it back into the Vector2 parameter
        // drops z, so depth never affects the test.
        point = collider.transform.InverseTransformPoint(point);
        Rect r = new Rect();
        r.min = collider.offset - 0.5f * collider.size;
        r.size = collider.size;
        bool ret = r.Contains(point);
        return ret;
    }

    /// <summary>
    /// Converts a map tile to a world position and hit-tests it against the footprint collider.
    /// </summary>
    public bool IsCollide(WorldCoordinate location)
    {
        Vector3 wpt = m_MapData.ConvertWorldCoordinateToWorldPosition(location);
        return TeleportHighlight.Box2DOverlapPoint(this.Response, new Vector2(wpt.x, wpt.y));
    }

    /// <summary>
    /// Alliance-war modes lock the footprint in place. The alliance and fortress teleport modes
    /// also never start a drag and only show their tip, so m_Dragging keeps its last value. Every
    /// other mode records the start positions and drags only when the touch lands on the footprint.
    /// </summary>
    public void StartDragging(DragGesture gesture)
    {
        if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_BACK_TELEPORT || m_TeleportMode == TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT || m_TeleportMode == TeleportMode.ALLIANCE_WAR_TELEPORT)
            return;
        if (m_TeleportMode == TeleportMode.ALLIANCE_TELEPORT)
        {
            ShowAllianceTeleportToast();
        }
        else if (m_TeleportMode == TeleportMode.FORTRESS_TELEPORT)
        {
            ShowAllianceFortressTeleportToast();
        }
        else
        {
            m_LastScreenPosition = gesture.Position;
            m_LastCursorPosition = m_TileCamera.GetWorldHitPoint(gesture.Position);

            WorldCoordinate wct = m_MapData.ConvertWorldPositionToWorldCoordinate(m_LastCursorPosition);
            m_Dragging = IsCollide(wct);
        }
    }

    /// <summary>
    /// Shows the tip only while showings remain and no tip is on screen. The count drops in the
    /// finish callback, not here.
    /// </summary>
    private void ShowAllianceTeleportToast()
    {
        if (m_AllianceTeleportToastCount > 0 && !m_AllianceTeleportToastShowing)
        {
            m_AllianceTeleportToastShowing = true;
            string toast = ScriptLocalization.Get("alliance_teleport_tip");
            UIManager.inst.toast.Show(toast, OnAllianceTeleportToastFinished, 2f);
        }
    }
    /// <summary>
    /// Same rules as the alliance teleport tip and the same shared counter, with a different
    /// localized text.
    /// </summary>
    private void ShowAllianceFortressTeleportToast()
    {
        if (m_AllianceTeleportToastCount > 0 && !m_AllianceTeleportToastShowing)
        {
            m_AllianceTeleportToastShowing = true;
            string toast = ScriptLocalization.Get("alliance_fortress_teleport_tip");
            UIManager.inst.toast.Show(toast, OnAllianceTeleportToastFinished, 2f);
        }
    }

    /// <summary>
    /// Clears the showing flag and uses up one showing, so a later drag can display the tip again
    /// until the count reaches zero.
    /// </summary>
    void OnAllianceTeleportToastFinished()
    {
        m_AllianceTeleportToastShowing = false;
        m_AllianceTeleportToastCount--;
    }

    /// <summary>
    /// Moves CityRoot by the cursor's world-space movement since the last accepted update. Moves
    /// under POSITION_TOLERANCE in screen space are ignored and keep the old baselines. For
    /// example, a cursor moving from world (3,2) to (3.4,2) while IsWalkCross is true moves
    /// CityRoot by 0.2 in x. After the move it clamps, snaps, recomputes the tiles and lets the
    /// camera follow.
    /// </summary>
    public void UpdateDragging(DragGesture gesture)
    {
        if (m_Dragging)
        {
            Vector3 cursorPos = m_TileCamera.GetWorldHitPoint(gesture.Position);

            // The Vector2 positions are widened to Vector3 with z set to 0, so this is a plain 2D
            // screen distance.
            if (Vector3.Distance(m_LastScreenPosition, gesture.Position) > POSITION_TOLERANCE)
            {
                m_LastScreenPosition = gesture.Position;

                Vector3 delta = cursorPos - m_LastCursorPosition;
                m_LastCursorPosition = cursorPos;

                // IsWalkCross is tested before the move, using the footprint bounds from the
                // previous snap.
                float factor = IsWalkCross ? WALK_CROSS_FACTOR : 1.0f;
                Vector3 pos = CityRoot.transform.position + factor * delta;
                CityRoot.transform.position = pos;

                // This order matters. Clamping keeps CityRoot inside the kingdom, snapping turns
                // that into a grid-aligned transform, the coordinates are read from the snapped
                // transform, and the camera then follows the snapped bounds.
                ClampPosition();
                UpdateGrids();
                UpdateWorldCoords();
                AdjustCamera();
            }
        }
    }

    /// <summary>
    /// Moves the camera by the amount the footprint bounds stick out past the inset viewport on
    /// each axis. For example, with the viewport's x from 0 to 10 and the footprint's x from 9.5 to
    /// 10.8, adjust.x is 0.8. If the footprint sticks out on both sides of an axis, the right or
    /// top check is written last and wins. Nothing moves when the footprint fits.
    /// </summary>
    private void AdjustCamera()
    {
        Rect view = GetViewport();
        Rect range = CalculateRange();

        Vector3 adjust = Vector3.zero;

        float x0 = view.min.x;
        float x1 = view.max.x;
        float y0 = view.min.y;
        float y1 = view.max.y;

        if (range.min.x < x0)
        {
            adjust.x = range.min.x - x0;
        }
        if (range.max.x > x1)
        {
            adjust.x = range.max.x - x1;
        }
        if (range.min.y < y0)
        {
            adjust.y = range.min.y - y0;
        }
        if (range.max.y > y1)
        {
            adjust.y = range.max.y - y1;
        }
        m_TileCamera.Translate(adjust);
    }

    /// <summary>
    /// Translates the camera by the offset in x and y between the camera and the footprint
    /// collider, which centres the footprint on screen. z is zeroed so the camera's depth does not
    /// change.
    /// </summary>
    private void AdjustCameraToTargetCenter()
    {
        Vector3 camPos = m_TileCamera.transform.position;
        Vector3 targetPos = Response.transform.position;
        Vector3 offset = targetPos - camPos;
        offset.z = 0;
        m_TileCamera.Translate(offset);
    }

    /// <summary>
    /// True when any edge of the footprint bounds is within MOVEMENT_TOLERANCE of, or beyond, the
    /// matching edge of the inset viewport. UpdateDragging then slows the drag by
    /// WALK_CROSS_FACTOR.
    /// </summary>
    bool IsWalkCross
    {
        get
        {
            Rect view = GetViewport();
            Rect range = CalculateRange();

            float l = view.min.x;
            float r = view.max.x;
            float b = view.min.y;
            float t = view.max.y;

            bool ret = (range.min.x < l + MOVEMENT_TOLERANCE || range.max.x > r - MOVEMENT_TOLERANCE ||
                range.min.y < b + MOVEMENT_TOLERANCE || range.max.y > t - MOVEMENT_TOLERANCE);

            return ret;
        }
    }

    /// <summary>
    /// Shrinks the camera viewport by the four VIEWPORT insets. For example, a view from (0,0) to
    /// (20,12) becomes x 1.5 to 18.5 and y 2.1 to 11. With no camera it returns an all-zero
    /// rectangle.
    /// </summary>
    Rect GetViewport()
    {
        Rect ret = new Rect();
        if (m_TileCamera != null)
        {
            Rect view = m_TileCamera.GetViewport();

            float l = view.min.x + VIEWPORT_LEFT;
            float r = view.max.x - VIEWPORT_RIGHT;
            float b = view.min.y + VIEWPORT_BOTTOM;
            float t = view.max.y - VIEWPORT_TOP;

            ret.min = new Vector2(l, b);
            ret.max = new Vector2(r, t);
        }
        return ret;
    }

    /// <summary>
    /// When a drag ends, CityRoot goes back to the origin of its local frame. This object is then
    /// placed again through the tile coordinate of its snapped world position, so it lands exactly
    /// on a tile's pixel position and the camera adjusts once more. The flag is cleared in every
    /// case, including when no drag started.
    /// </summary>
    public void StopDragging()
    {
        if (m_Dragging)
        {
            CityRoot.transform.localPosition = Vector3.zero;
            WorldCoordinate target = m_MapData.ConvertWorldPositionToWorldCoordinate(transform.position);
            SetLocation(target);
        }
        m_Dragging = false;
    }

    /// <summary>
    /// Runs every frame even when nothing is being dragged. Tile colours and button states
    /// therefore follow inventory, currency and map data as they change.
    /// </summary>
    void Update()
    {
        UpdateGrids();
        UpdateWorldCoords();
    }

    /// <summary>
    /// A tile is usable when it exists, its X and Y are both non-zero, and it is Terrain or None.
    /// WonderTree tiles also count unless ignoreWonderArea is true, which the placement modes pass,
    /// so buildings cannot go on those tiles.
    /// </summary>
    bool CanTeleport(Coordinate location, bool ignoreWonderArea = false)
    {
        TileData referenceAt = m_MapData.GetReferenceAt(location);
        if (null == referenceAt || location.X == 0 || location.Y == 0)
            return false;
        return referenceAt.TileType == TileType.Terrain || (ignoreWonderArea == false && referenceAt.TileType == TileType.WonderTree) || referenceAt.TileType == TileType.None;
    }

    /// <summary>
    /// Snaps the footprint to the first Snap cell that contains Response's world position. The
    /// frame is shifted by that cell's position minus CityOrigin's. CityRoot's world position is
    /// read first and written back afterwards, so the dragged model keeps its place while only the
    /// frame moves. If no cell matches, both are placed at CityRoot's position.
    /// </summary>
    void UpdateGrids()
    {
        Vector3 data = CityRoot.transform.position;
        Vector3 position = Response.transform.position;
        BoxCollider2D emptyGrid = null;
        bool overlap = false;

        for (int i = 0; i < Snap.Length; i++)
        {
            emptyGrid = Snap[i];

            if (TeleportHighlight.Box2DOverlapPoint(emptyGrid, new Vector2(position.x, position.y)))
            {
                overlap = true;
                break;
            }
        }

        if (overlap)
        {
            Vector3 cityOffset = emptyGrid.transform.position - CityOrigin.transform.position;
            Vector3 targetPos = this.transform.position + cityOffset;
            this.transform.position = targetPos;
            CityRoot.transform.position = data;
        }
        else
        {
            this.transform.position = data;
            CityRoot.transform.position = data;
        }
    }

    /// <summary>
    /// Reads the top tile from this object's local pixel position and builds a diamond of four
    /// tiles from it. For top tile (10,20) the left tile is (9,21), the right tile is (11,21) and
    /// the bottom tile is (10,22). Each tile is converted to kingdom coordinates for the checks,
    /// the four sprites are coloured, and the buttons are set for the current mode.
    /// </summary>
    void UpdateWorldCoords()
    {
        m_T = m_MapData.ConvertPixelPositionToWorldCoordinate(this.transform.localPosition);
        m_L = new WorldCoordinate(m_T.X - 1, m_T.Y + 1);
        m_R = new WorldCoordinate(m_T.X + 1, m_T.Y + 1);
        m_B = new WorldCoordinate(m_T.X, m_T.Y + 2);

        Coordinate targetLocation = m_MapData.ConvertWorldCoordinateToKXY(m_T);
        Coordinate leftLocation = m_MapData.ConvertWorldCoordinateToKXY(m_L);
        Coordinate rightLocation = m_MapData.ConvertWorldCoordinateToKXY(m_R);
        Coordinate bottomLocation = m_MapData.ConvertWorldCoordinateToKXY(m_B);

        // Placement modes pass ignore=true to CanTeleport, which turns WonderTree tiles red for
        // them.
        bool ignore = m_TeleportMode == TeleportMode.PLACE_WORLD_BOSS || m_TeleportMode == TeleportMode.PLACE_FORTRESS || m_TeleportMode == TeleportMode.PLACE_WAREHOUSE
          || m_TeleportMode == TeleportMode.PLACE_FARM || m_TeleportMode == TeleportMode.PLACE_SAWMILL || m_TeleportMode == TeleportMode.PLACE_MINE
          || m_TeleportMode == TeleportMode.PLACE_HOUSE || m_TeleportMode == TeleportMode.PLACE_PORTAL || m_TeleportMode == TeleportMode.PLACE_HOSPITAL
          || m_TeleportMode == TeleportMode.PLACE_DRAGON_ALTAR || m_TeleportMode == TeleportMode.PLACE_VALHALLA;

        // Alliance-building placements other than fortress and world boss also need every tile
        // inside one of the alliance's zone borders. A tile that passes the terrain test but lies
        // outside the borders still shows red and disables PlaceFortress.
        if (m_TeleportMode == TeleportMode.PLACE_WAREHOUSE || m_TeleportMode == TeleportMode.PLACE_FARM || m_TeleportMode == TeleportMode.PLACE_SAWMILL || m_TeleportMode == TeleportMode.PLACE_MINE
         || m_TeleportMode == TeleportMode.PLACE_HOUSE || m_TeleportMode == TeleportMode.PLACE_PORTAL || m_TeleportMode == TeleportMode.PLACE_HOSPITAL 
         || m_TeleportMode == TeleportMode.PLACE_DRAGON_ALTAR || m_TeleportMode == TeleportMode.PLACE_VALHALLA)
        {
            Coordinate targetLocationn = m_MapData.ConvertWorldCoordinateToKXY(m_T);
            Coordinate leftLocationn = m_MapData.ConvertWorldCoordinateToKXY(m_L);
            Coordinate rightLocationn = m_MapData.ConvertWorldCoordinateToKXY(m_R);
            Coordinate bottomLocationn = m_MapData.ConvertWorldCoordinateToKXY(m_B);

            bool t = Contains(targetLocationn);
            bool l =  Contains(leftLocationn);
            bool r =  Contains(rightLocationn);
            bool b =  Contains(bottomLocationn);

            Row1[0].material.SetColor("_Color", (CanTeleport(targetLocation, ignore) && t) ? Color.green : Color.red);
            Row1[1].material.SetColor("_Color", (CanTeleport(rightLocation, ignore) && r) ? Color.green : Color.red);
            Row2[0].material.SetColor("_Color", (CanTeleport(leftLocation, ignore) && l) ? Color.green : Color.red);
            Row2[1].material.SetColor("_Color", (CanTeleport(bottomLocation, ignore) && b) ? Color.green : Color.red);

            // These placement modes use the PlaceFortress button as their confirm button. The
            // mode-specific branch below does not match them, so these settings stay in force.
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(true);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            bool canPlaceFortress = CanTeleport(targetLocation, ignore) && CanTeleport(leftLocation, ignore) && CanTeleport(rightLocation, ignore) && CanTeleport(bottomLocation, ignore);
            canPlaceFortress = canPlaceFortress && t && l && r && b;
            PlaceFortress.isEnabled = canPlaceFortress;
        }
        else
        {
            // Every mode outside the alliance-building placements colours tiles by the terrain
            // test only.
            Row1[0].material.SetColor("_Color", CanTeleport(targetLocation, ignore) ? Color.green : Color.red);
            Row1[1].material.SetColor("_Color", CanTeleport(rightLocation, ignore) ? Color.green : Color.red);
            Row2[0].material.SetColor("_Color", CanTeleport(leftLocation, ignore) ? Color.green : Color.red);
            Row2[1].material.SetColor("_Color", CanTeleport(bottomLocation, ignore) ? Color.green : Color.red);
        }

        // Button choice follows TakeAction's order. If an equipped, available artifact exists, the
        // artifact button shows. Otherwise an owned item shows the use button. If neither exists,
        // the buy button shows with the shop price, in red when the item cannot be bought.
        if (m_TeleportMode == TeleportMode.BEGINNER_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(HasAdvanceTeleport() && !HasArtifactTeleport());
            UseArtifactTeleport.gameObject.SetActive(HasArtifactTeleport());
            BuyAndUseTeleport.gameObject.SetActive(!HasAdvanceTeleport() && !HasArtifactTeleport());
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            // Confirming needs all four tiles to pass. A single red tile disables whichever button
            // is showing.
            bool canTeleport = CanTeleport(targetLocation, false) && CanTeleport(leftLocation, false) 
                                  && CanTeleport(rightLocation, false) && CanTeleport(bottomLocation, false);

            UseTeleport.isEnabled = canTeleport;
            UseArtifactTeleport.isEnabled = canTeleport;
            BuyAndUseTeleport.isEnabled = canTeleport;
            Price.color = CanBuyAdvancedTeleport() ? Color.white : Color.red;
            Price.text = ItemBag.Instance.GetShopItemPrice(SHOPITEM_TELEPORT).ToString();
        }
        else if (m_TeleportMode == TeleportMode.WORLD_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(true);
            CancelButton.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            bool canTeleport = CanTeleport(targetLocation) && CanTeleport(leftLocation)
                                  && CanTeleport(rightLocation) && CanTeleport(bottomLocation);

            KingdomTeleport.isEnabled = canTeleport;
        }
        else if (m_TeleportMode == TeleportMode.KINGDOM_TELEPORT_BACK)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(HasKingdomTeleportBack());
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(!HasKingdomTeleportBack());
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            bool canTeleport = CanTeleport(targetLocation, false) && CanTeleport(leftLocation, false)
                                  && CanTeleport(rightLocation, false) && CanTeleport(bottomLocation, false);

            UseTeleport.isEnabled = canTeleport;
            UseArtifactTeleport.isEnabled = canTeleport;
            BuyAndUseTeleport.isEnabled = canTeleport;
            Price.color = CanBuyKingdomTeleportBack() ? Color.white : Color.red;
            Price.text = ItemBag.Instance.GetShopItemPrice(KINGDOM_TELEPORT_BACK).ToString();
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(false);
            CancelButton.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(true);
            AllianceWarTeleportButton.gameObject.SetActive(true);
            AllianceWarBackTeleportButton.isEnabled = true;
            AllianceWarTeleportButton.isEnabled = true;
            LabelAllianceWarLeft.text = Utils.XLAT("id_uppercase_cancel");
            LabelAllianceWarRight.text = Utils.XLAT("id_uppercase_teleport");
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(false);
            CancelButton.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(true);
            AllianceWarTeleportButton.gameObject.SetActive(true);
            CityOrigin.SetActive(false);
            CitadelSystem.inst.ForceHide();
            AllianceWarBackTeleportButton.isEnabled = true;
            AllianceWarTeleportButton.isEnabled = true;
            LabelAllianceWarLeft.text = Utils.XLAT("id_uppercase_return_home");
            LabelAllianceWarRight.text = Utils.XLAT("alliance_fort_place_fort_button");
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_BACK_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(true);
            CancelButton.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);
            KingdomTeleport.isEnabled = true;
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(true);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            bool canTeleport = CanTeleport(targetLocation, false) && CanTeleport(leftLocation, false)
                                && CanTeleport(rightLocation, false) && CanTeleport(bottomLocation, false);

            UseAllianceTeleport.isEnabled = canTeleport && HasAllianceTeleport();
        }
        else if (m_TeleportMode == TeleportMode.FORTRESS_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(true);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            bool canTeleport = CanTeleport(targetLocation, false) && CanTeleport(leftLocation, false)
                                && CanTeleport(rightLocation, false) && CanTeleport(bottomLocation, false);

            UseAllianceFortressTeleport.isEnabled = canTeleport && HasFortressTeleport();
        }
        else if (m_TeleportMode == TeleportMode.PLACE_FORTRESS)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(true);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false); 

            bool canPlaceFortress = CanTeleport(targetLocation, ignore) && CanTeleport(leftLocation, ignore) && CanTeleport(rightLocation, ignore) && CanTeleport(bottomLocation, ignore);
            PlaceFortress.isEnabled = canPlaceFortress;
        }
        else if (m_TeleportMode == TeleportMode.PLACE_WORLD_BOSS)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(false);
            PlaceFortress.gameObject.SetActive(true);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            bool canPlaceBoss = CanTeleport(targetLocation, ignore) && CanTeleport(leftLocation, ignore) && CanTeleport(rightLocation, ignore) && CanTeleport(bottomLocation, ignore);
            PlaceFortress.isEnabled = canPlaceBoss;
        }
        else if(m_TeleportMode == TeleportMode.ADVANCE_PIT_TELEPORT)
        {
            UseAllianceTeleport.gameObject.SetActive(false);
            UseAllianceFortressTeleport.gameObject.SetActive(false);
            UseTeleport.gameObject.SetActive(false);
            UseArtifactTeleport.gameObject.SetActive(false);
            BuyAndUseTeleport.gameObject.SetActive(true);
            PlaceFortress.gameObject.SetActive(false);
            KingdomTeleport.gameObject.SetActive(false);
            AllianceWarBackTeleportButton.gameObject.SetActive(false);
            AllianceWarTeleportButton.gameObject.SetActive(false);

            bool canTeleport = CanTeleport(targetLocation, false) && CanTeleport(leftLocation, false)
                                  && CanTeleport(rightLocation, false) && CanTeleport(bottomLocation, false);

            UseTeleport.isEnabled = canTeleport;
            UseArtifactTeleport.isEnabled = canTeleport;
            BuyAndUseTeleport.isEnabled = canTeleport;
            Price.color = CanBuyAdvancePitTeleport() ? Color.white : Color.red;
            Price.text = PitExplorePayload.Instance.PitTeleportCost.ToString();
        }
    }

    /// <summary>
    /// True when any zone border of the player's current alliance contains the coordinate. An empty
    /// border list gives false, which makes every tile red in the border-checked modes.
    /// </summary>
    bool Contains(Coordinate p2)
    {
        var borders = DBManager.inst.DB_ZoneBorder.GetZoneBordersByAllianceID(PlayerData.inst.allianceId);
        for (int i = 0; i < borders.Count; i++)
        {
            var border = borders[i];
            if (border.Contains(p2))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Counts the advanced teleport item by its shop ID. Any count above zero means the player owns
    /// one.
    /// </summary>
    static bool HasAdvanceTeleport()
    {
        bool ret = ItemBag.Instance.GetItemCountByShopID(SHOPITEM_TELEPORT) > 0;
        return ret;
    }

    /// <summary>
    /// Needs the player's hero record, the artifact equipped on that hero, and the city reporting
    /// it as available. A missing hero record returns false.
    /// </summary>
    static bool HasArtifactTeleport()
    {
        long artifactId = PlayerData.inst.playerCityData.GetSpecificArtifact("space_sword");
        HeroData playerHero = DBManager.inst.DB_hero.Get(PlayerData.inst.uid);
        if (playerHero != null)
        {
            return playerHero.IsArtifactEquiped(artifactId) && PlayerData.inst.playerCityData.HasAvailableArtifact(artifactId);
        }

        return false;
    }

    /// <summary>
    /// Public so other code can check the alliance teleport item. True when at least one is owned.
    /// </summary>
    public static bool HasAllianceTeleport()
    {
        bool ret = ItemBag.Instance.GetItemCount(ALLIANCE_TELEPORT) > 0;
        return ret;
    }

    static bool HasKingdomTeleportBack()
    {
        bool ret = ItemBag.Instance.GetItemCountByShopID(KINGDOM_TELEPORT_BACK) > 0;
        return ret;
    }

    public static bool HasFortressTeleport()
    {
        bool ret = ItemBag.Instance.GetItemCount(FORTRESS_TELEPORT) > 0;
        return ret;
    }

    static bool CanBuyAdvancedTeleport()
    {
        return ItemBag.Instance.CheckCanBuyShopItem(SHOPITEM_TELEPORT);
    }

    static bool CanBuyKingdomTeleportBack()
    {
        return ItemBag.Instance.CheckCanBuyShopItem(KINGDOM_TELEPORT_BACK);
    }
    static bool CanBuyFortressTeleport()
    {
        return ItemBag.Instance.CheckCanBuyShopItem(FORTRESS_TELEPORT);
    }

    /// <summary>
    /// Compares the host player's currency directly with the pit teleport cost. Equal amounts count
    /// as affordable.
    /// </summary>
    public static bool CanBuyAdvancePitTeleport()
    {
        return PlayerData.inst.hostPlayer.Currency >= PitExplorePayload.Instance.PitTeleportCost;
    }

    /// <summary>
    /// The footprint collider's world-space bounds as a 2D rectangle, with z dropped. It is used as
    /// the range that must stay inside the viewport.
    /// </summary>
    Rect CalculateRange()
    {
        Rect ret = new Rect
        {
            min = Response.bounds.min,
            max = Response.bounds.max
        };

        return ret;
    }

    /// <summary>
    /// World rectangle that dragging is clamped to, between tile (1,1) and tile (1279,2559) in the
    /// starting kingdom. The far corner's y is taken as yMin and the near corner's y as yMax, which
    /// fits a mapping where larger tile Y gives smaller world y.
    /// </summary>
    Rect GetConstraint()
    {
        float tileMapScale = 0.01f;
        if(GameEngine.Instance)
        {
            tileMapScale = GameEngine.Instance.tileMapScale;
        }

        Coordinate botlLeft = m_InitialLocation;
        botlLeft.X = 1;
        botlLeft.Y = 1;
        Vector3 bl = m_MapData.ConvertTileKXYToWorldPosition(botlLeft);

        Coordinate topRight = m_InitialLocation;
        topRight.X = 1279;
        topRight.Y = 2559;
        Vector3 tr = m_MapData.ConvertTileKXYToWorldPosition(topRight);

        Rect ret = new Rect
        {
            xMin = bl.x,
            xMax = tr.x,
            yMin = tr.y,
            yMax = bl.y
        };

        return ret;
    }

    /// <summary>
    /// Clamps CityRoot's world x and y into GetConstraint's rectangle, leaving z unchanged. The
    /// footprint therefore cannot be dragged past the kingdom's edge.
    /// </summary>
    void ClampPosition()
    {
        Rect constraint = GetConstraint();
        Vector3 position = CityRoot.transform.position;
        position.x = Mathf.Clamp(position.x, constraint.min.x, constraint.max.x);
        position.y = Mathf.Clamp(position.y, constraint.min.y, constraint.max.y);
        CityRoot.transform.position = position;
    }

    /// <summary>
    /// Routes the confirmed coordinate by mode. Beginner teleports prefer the artifact, then an
    /// owned item, then buying. The kingdom return uses an owned item before buying. Modes with no
    /// branch here, such as WORLD_TELEPORT, do nothing on confirm.
    /// </summary>
    void TakeAction(Coordinate targetLocation)
    {
        if (m_TeleportMode == TeleportMode.BEGINNER_TELEPORT)
        {
            if (HasArtifactTeleport())
            {
                ArtifactTeleport(targetLocation);
            }
            else if (HasAdvanceTeleport())
            {
                AdvanceTeleport(targetLocation);
            }
            else
            {
                BuyAndAdvanceTeleport(targetLocation);
            }
        }
        else if (m_TeleportMode == TeleportMode.KINGDOM_TELEPORT_BACK)
        {
            if (HasKingdomTeleportBack())
            {
                KingdomTeleportBack(targetLocation);
            }
            else
            {
                BuyAndKingdomTeleportBack(targetLocation);
            }
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_TELEPORT)
        {
            AllianceTeleport(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.FORTRESS_TELEPORT)
        {
            FortressTeleport(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.PLACE_FORTRESS)
        {
            PlaceFortressAt(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.PLACE_WAREHOUSE)
        {
            PlaceWareHouseAt(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.PLACE_HOSPITAL)
        {
            PlaceHospitalAt(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.PLACE_VALHALLA)
        {
            PlaceValhallaAt(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.PLACE_FARM || m_TeleportMode == TeleportMode.PLACE_SAWMILL || m_TeleportMode == TeleportMode.PLACE_MINE
            || m_TeleportMode == TeleportMode.PLACE_HOUSE || m_TeleportMode == TeleportMode.PLACE_PORTAL || m_TeleportMode == TeleportMode.PLACE_HOSPITAL)
        {
            PlaceAllianceBuildingAt(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.PLACE_DRAGON_ALTAR)
        {
            PlaceAllianceDragonAltar(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.PLACE_WORLD_BOSS)
        {
            PlaceWorldBoss(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.ADVANCE_PIT_TELEPORT)
        {
            AdvancePitTeleport(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_TELEPORT)
        {
            AllianceWarTeleportAction();
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT) 
        {
            AllianceWarEnterTeleport(targetLocation);
        }
        else if (m_TeleportMode == TeleportMode.ALLIANCE_WAR_BACK_TELEPORT)
        {
            AllianceWarBackTeleportAction();
        }
    }

    /// <summary>
    /// Sends the enter request with the current opponent alliance and only the target's X and Y. A
    /// successful reply restarts the game in Lite load mode.
    /// </summary>
    private void AllianceWarEnterTeleport(Coordinate targetLocation)
    {
        CanDestroy = true;
        AllianceWarPayload.Instance.Enter(PlayerData.inst.uid, AllianceWarPayload.Instance.CurOppAllianceId,
            targetLocation.X, targetLocation.Y, (bool ret, object data) =>
            {
                if (ret)
                {
                    GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
                }
            });

    }

    private void AllianceWarBackTeleport()
    {
        PVPSystem.Instance.Controller.AllianceWarBackTeleport();
    }

    /// <summary>
    /// Checks the four tiles again to pick the popup text: the usual confirmation, or a notice that
    /// the location is unavailable. The OK button then runs AllianceWarTeleport.
    /// </summary>
    private void AllianceWarTeleportAction()
    {
        Coordinate targetLocation = m_MapData.ConvertWorldCoordinateToKXY(m_T);
        Coordinate leftLocation = m_MapData.ConvertWorldCoordinateToKXY(m_L);
        Coordinate rightLocation = m_MapData.ConvertWorldCoordinateToKXY(m_R);
        Coordinate bottomLocation = m_MapData.ConvertWorldCoordinateToKXY(m_B);

        bool canTeleport = CanTeleport(targetLocation, false) && CanTeleport(leftLocation, false)
                                 && CanTeleport(rightLocation, false) && CanTeleport(bottomLocation, false);

        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = Utils.XLAT("id_uppercase_teleport");
        msg.Content = Utils.XLAT(canTeleport ? "teleport_adv_confirm" : "toast_alliance_warfare_location_unavailable");
        msg.Okay = Utils.XLAT("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            AllianceWarTeleport();
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    private void AllianceWarBackTeleportAction()
    {
        AllianceWarTeleport();
    }

    /// <summary>
    /// The request does not use the dragged target. It takes an empty tile near the player's city,
    /// or else the city's own tile, and sends nothing if both lookups return null. OnConfirm
    /// receives that tile's location after OnTeleportCallback has handled the reply.
    /// </summary>
    private void AllianceWarTeleport()
    {
        CanDestroy = true;
        PVPSystem.Instance.Map.ResetTeleport();
        TileData data = PVPMapData.MapData.GetNearEmptyTileForCity(PlayerData.inst.playerCityData.cityLocation);
        if (data == null)
        {
            data = PVPMapData.MapData.GetReferenceAt(PlayerData.inst.playerCityData.cityLocation);
        }
        if (data != null)
        {
            TeleportManager.Instance.AllianceWarTeleport((bool ret, object data1) =>
            {
                OnTeleportCallback(ret, data1);
                if (OnConfirm != null)
                {
                    OnConfirm(data.Location);
                }
            });
        }
    }

    /// <summary>
    /// Pit teleports send only x and y. OnPitTeleportCallback handles the reply.
    /// </summary>
    private void AdvancePitTeleport(Coordinate targetLocation)
    {
        Hashtable data = Utils.Hash("x", targetLocation.X, "y", targetLocation.Y);
        MessageHub.inst.GetPortByAction("Abyss:teleport").SendRequest(data, OnPitTeleportCallback, true);
    }

    /// <summary>
    /// Uses an alliance teleport item with the kingdom and map coordinates, and sends no
    /// confirmation popup first.
    /// </summary>
    private void AllianceTeleport(Coordinate targetLocation)
    {
        Hashtable item = new Hashtable();
        item["kingdom_id"] = targetLocation.K;
        item["map_x"] = targetLocation.X;
        item["map_y"] = targetLocation.Y;
        ItemBag.Instance.UseItem(ALLIANCE_TELEPORT, item, OnTeleportCallback);
    }

    /// <summary>
    /// Same request shape as the alliance teleport, but it uses the fortress teleport item.
    /// </summary>
    private void FortressTeleport(Coordinate targetLocation)
    {
        Hashtable item = new Hashtable();
        item["kingdom_id"] = targetLocation.K;
        item["map_x"] = targetLocation.X;
        item["map_y"] = targetLocation.Y;
        ItemBag.Instance.UseItem(FORTRESS_TELEPORT, item, OnTeleportCallback);
    }

    /// <summary>
    /// Asks for confirmation, then uses the owned advanced teleport by its shop ID at the target.
    /// </summary>
    private void AdvanceTeleport(Coordinate targetLocation)
    {
        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_teleport");
        msg.Content = ScriptLocalization.Get("teleport_adv_confirm");
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable item = new Hashtable();
            item["kingdom_id"] = targetLocation.K;
            item["map_x"] = targetLocation.X;
            item["map_y"] = targetLocation.Y; 
            ItemBag.Instance.UseItemByShopItemID(SHOPITEM_TELEPORT, item, OnTeleportCallback);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    /// <summary>
    /// The artifact request names its fields differently from the item requests: world_id for the
    /// kingdom, plus the player uid and the artifact's ID, sent through RequestManager.
    /// </summary>
    private void ArtifactTeleport(Coordinate targetLocation)
    {
        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_teleport");
        msg.Content = ScriptLocalization.Get("teleport_adv_confirm");
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable data = new Hashtable();
            data["world_id"] = targetLocation.K;
            data["map_x"] = targetLocation.X;
            data["map_y"] = targetLocation.Y;
            data["uid"] = PlayerData.inst.uid;
            data["artifact_id"] = PlayerData.inst.playerCityData.GetSpecificArtifact("space_sword");
            RequestManager.inst.SendRequest("Artifact:castSkill", data, (bool ret, object data1) => { OnTeleportCallback(ret, data1); }, true);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    /// <summary>
    /// Asks for confirmation, then uses an owned kingdom-return item. OnKingdomTeleportCallback
    /// handles the reply and restarts the game on success.
    /// </summary>
    private void KingdomTeleportBack(Coordinate targetLocation)
    {
        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_teleport");
        msg.Content = ScriptLocalization.Get("teleport_adv_confirm");
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable item = new Hashtable();
            item["kingdom_id"] = targetLocation.K;
            item["map_x"] = targetLocation.X;
            item["map_y"] = targetLocation.Y;
            ItemBag.Instance.UseItemByShopItemID(KINGDOM_TELEPORT_BACK, item, OnKingdomTeleportCallback);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    /// <summary>
    /// Returns without any popup when the building config is missing. Otherwise it shows the
    /// building's localized name in the placement confirmation and sends the fortress placement
    /// with config_id.
    /// </summary>
    private void PlaceFortressAt(Coordinate targetLocation)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_AllianceBuildingID);
        if (info == null)
        {
            return;
        }
        string name = ScriptLocalization.Get(info.BuildName, true);
        string content = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_placement_description", true), name);

        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_confirm");
        msg.Content = content;
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable data = new Hashtable();
            data["k"] = targetLocation.K;
            data["x"] = targetLocation.X;
            data["y"] = targetLocation.Y;
            data["config_id"] = m_AllianceBuildingID;
            MessageHub.inst.GetPortByAction("Map:placeAllianceFortress").SendRequest(data, OnTeleportCallback, true);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    private void PlaceAllianceBuildingAt(Coordinate targetLocation)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_AllianceBuildingID);
        if (info == null)
        {
            return;
        }
        string name = ScriptLocalization.Get(info.BuildName, true);
        string content = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_placement_description", true), name);

        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_confirm");
        msg.Content = content;
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable data = new Hashtable();
            data["k"] = targetLocation.K;
            data["x"] = targetLocation.X;
            data["y"] = targetLocation.Y;
            data["config_id"] = m_AllianceBuildingID;
            MessageHub.inst.GetPortByAction("map:placeAllianceBuilding").SendRequest(data, OnTeleportCallback, true);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    /// <summary>
    /// With no warehouse yet, it falls back to the general placement request. If a warehouse exists
    /// and its ClearAway is non-zero, it sends a replace request carrying that warehouse's ID. A
    /// warehouse with ClearAway equal to zero leads to no action.
    /// </summary>
    private void PlaceWareHouseAt(Coordinate targetLocation)
    {
        AllianceWareHouseData data = DBManager.inst.DB_AllianceWarehouse.GetMyWarehouseData();
        if (data == null)
        {
            PlaceAllianceBuildingAt(targetLocation);
        }
        else if (data.ClearAway != 0)
        {
            AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_AllianceBuildingID);
            if (info == null)
            {
                return;
            }
            string name = ScriptLocalization.Get(info.BuildName, true);
            string content = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_placement_description", true), name);

            var msg = new MessageBoxWith1Button.Parameter();
            msg.Title = ScriptLocalization.Get("id_uppercase_confirm");
            msg.Content = content;
            msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
            msg.OkayCallback = () =>
            {
                Hashtable d = new Hashtable();
                d["k"] = targetLocation.K;
                d["x"] = targetLocation.X;
                d["y"] = targetLocation.Y;
                d["building_id"] = data.WarehouseId;
                d["config_id"] = m_AllianceBuildingID;
                MessageHub.inst.GetPortByAction("map:replaceAllianceBuilding").SendRequest(d, OnTeleportCallback, true);
            };
            UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
        }
    }

    /// <summary>
    /// Same three cases as the warehouse: place when none exists, replace by BuildingID when
    /// ClearAway is non-zero, otherwise do nothing.
    /// </summary>
    private void PlaceHospitalAt(Coordinate targetLocation)
    {
        AllianceHospitalData data = DBManager.inst.DB_AllianceHospital.GetMyHospitalData();
        if (data == null)
        {
            PlaceAllianceBuildingAt(targetLocation);
        }
        else if (data.ClearAway != 0)
        {
            AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_AllianceBuildingID);
            if (info == null)
            {
                return;
            }
            string name = ScriptLocalization.Get(info.BuildName, true);
            string content = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_placement_description", true), name);

            var msg = new MessageBoxWith1Button.Parameter();
            msg.Title = ScriptLocalization.Get("id_uppercase_confirm");
            msg.Content = content;
            msg.Okay = ScriptLocalization.Get("id_uppercase_confirm"); 
            msg.OkayCallback = () =>
            {
                Hashtable d = new Hashtable();
                d["k"] = targetLocation.K;
                d["x"] = targetLocation.X;
                d["y"] = targetLocation.Y;
                d["building_id"] = data.BuildingID;
                d["config_id"] = m_AllianceBuildingID;
                MessageHub.inst.GetPortByAction("map:replaceAllianceBuilding").SendRequest(d, OnTeleportCallback, true);
            };
            UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
        }
    }

    /// <summary>
    /// Same three cases again for Valhalla, using its BuildingID for the replace request.
    /// </summary>
    private void PlaceValhallaAt(Coordinate targetLocation)
    {
        AllianceValhallaData data = DBManager.inst.DB_AllianceValhalla.GetMyValhallaData();
        if (data == null)
        {
            PlaceAllianceBuildingAt(targetLocation);
        }
        else if (data.ClearAway != 0)
        {
            AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_AllianceBuildingID);
            if (info == null)
            {
                return;
            }
            string name = ScriptLocalization.Get(info.BuildName, true);
            string content = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_placement_description", true), name);

            var msg = new MessageBoxWith1Button.Parameter();
            msg.Title = ScriptLocalization.Get("id_uppercase_confirm");
            msg.Content = content;
            msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
            msg.OkayCallback = () =>
            {
                Hashtable d = new Hashtable();
                d["k"] = targetLocation.K;
                d["x"] = targetLocation.X;
                d["y"] = targetLocation.Y;
                d["building_id"] = data.BuildingID;
                d["config_id"] = m_AllianceBuildingID;
                MessageHub.inst.GetPortByAction("map:replaceAllianceBuilding").SendRequest(d, OnTeleportCallback, true);
            };
            UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
        }
    }

    /// <summary>
    /// Same confirmation as the other alliance buildings, but the placement goes to the temple
    /// placement action.
    /// </summary>
    private void PlaceAllianceDragonAltar(Coordinate targetLocation)
    {
        AllianceBuildingStaticInfo info = ConfigManager.inst.DB_AllianceBuildings.Get(m_AllianceBuildingID);
        if (info == null)
        {
            return;
        }
        string name = ScriptLocalization.Get(info.BuildName, true);
        string content = string.Format(ScriptLocalization.Get("alliance_buildings_confirm_placement_description", true), name);

        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_confirm");
        msg.Content = content;
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable data = new Hashtable();
            data["k"] = targetLocation.K;
            data["x"] = targetLocation.X;
            data["y"] = targetLocation.Y;
            data["config_id"] = m_AllianceBuildingID;
            MessageHub.inst.GetPortByAction("map:placeAllianceTemple").SendRequest(data, OnTeleportCallback, true);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    /// <summary>
    /// Reads m_AllianceBuildingID as an item, and that item's Param1 selects the world boss whose
    /// name fills the message. The request places one boss from the player's city and has no reply
    /// callback, so CanDestroy stays as it was.
    /// </summary>
    private void PlaceWorldBoss(Coordinate targetLocation)
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(m_AllianceBuildingID);
        if (item == null)
             return;
        WorldBossStaticInfo worldBossStaticInfo = ConfigManager.inst.DB_WorldBoss.GetData(item.Param1);
        if (worldBossStaticInfo == null)
            return;
        Dictionary<string, string> para = new Dictionary<string, string>();
        para.Add("0", worldBossStaticInfo.LocalName);
        string content = ScriptLocalization.GetWithPara("alliance_fort_confirm_placement_description", para, true);
        var msg = new MessageBoxWith1Button.Parameter();
        msg.Title = ScriptLocalization.Get("id_uppercase_confirm");
        msg.Content = content;
        msg.Okay = ScriptLocalization.Get("id_uppercase_confirm");
        msg.OkayCallback = () =>
        {
            Hashtable data = new Hashtable();
            data.Add("k", targetLocation.K);
            data.Add("x", targetLocation.X);
            data.Add("y", targetLocation.Y);
            data.Add("city_id", PlayerData.inst.cityId);
            data.Add("amount", 1);
            data.Add("item_id", m_AllianceBuildingID);
            RequestManager.inst.SendRequest("Map:placeFestivalBoss", data, null, true);
        };
        UIManager.inst.OpenPopup("MessageBoxWith1Button", msg);
    }

    /// <summary>
    /// A foreign player who has joined the current alliance war cannot buy a teleport into a
    /// kingdom other than the one they are in. They get a three-second toast instead. Otherwise a
    /// gold confirmation popup shows the shop price before buying and using the item.
    /// </summary>
    private void BuyAndAdvanceTeleport(Coordinate targetLocation)
    {
        if (PlayerData.inst.userData.IsForeigner && AllianceWarPayload.Instance.IsPlayerCurrentJoined() && PlayerData.inst.userData.current_world_id != targetLocation.K)
        {
            string content = Utils.XLAT("exception_1400040");
            UIManager.inst.toast.Show(content, null, 3f);
            return;
        }

        int price = ItemBag.Instance.GetShopItemPrice(SHOPITEM_TELEPORT);

        GoldConsumePopup.Parameter para = new GoldConsumePopup.Parameter();
        para.goldNum = price;

        Dictionary<string, string> d1 = new Dictionary<string, string>();
        d1["num"] = price.ToString();

        para.description = I2.Loc.ScriptLocalization.GetWithPara("confirm_gold_spend_advanced_teleport_desc", d1);

        para.confirmButtonClickEvent = () =>
        {
            Hashtable ht = new Hashtable();
            ht["kingdom_id"] = targetLocation.K;
            ht["map_x"] = targetLocation.X;
            ht["map_y"] = targetLocation.Y;
            ItemBag.Instance.BuyAndUseShopItem(SHOPITEM_TELEPORT, ht, OnTeleportCallback);
        };

        UIManager.inst.OpenPopup("GoldConsumePopup", para);
    }

    /// <summary>
    /// Same foreign-player check and gold popup as the advanced teleport. It uses the
    /// kingdom-return shop item and its own reply handler.
    /// </summary>
    private void BuyAndKingdomTeleportBack(Coordinate targetLocation)
    {
        if (PlayerData.inst.userData.IsForeigner && AllianceWarPayload.Instance.IsPlayerCurrentJoined() && PlayerData.inst.userData.current_world_id != targetLocation.K)
        {
            string content = Utils.XLAT("exception_1400040");
            UIManager.inst.toast.Show(content, null, 3f);
            return;
        }
        int price = ItemBag.Instance.GetShopItemPrice(KINGDOM_TELEPORT_BACK);

        GoldConsumePopup.Parameter para = new GoldConsumePopup.Parameter();
        para.goldNum = price;

        Dictionary<string, string> d1 = new Dictionary<string, string>();
        d1["num"] = price.ToString();

        para.description = I2.Loc.ScriptLocalization.GetWithPara("confirm_gold_spend_advanced_teleport_desc", d1);

        para.confirmButtonClickEvent = () =>
        {
            Hashtable ht = new Hashtable();
            ht["kingdom_id"] = targetLocation.K;
            ht["map_x"] = targetLocation.X;
            ht["map_y"] = targetLocation.Y;
            ItemBag.Instance.BuyAndUseShopItem(KINGDOM_TELEPORT_BACK, ht, OnKingdomTeleportCallback);
        };

        UIManager.inst.OpenPopup("GoldConsumePopup", para);
    }

    /// <summary>
    /// A reply that is not a Hashtable is ignored, even a successful one, so the restart happens
    /// only when the payload is a Hashtable. Unlike OnTeleportCallback it does not change
    /// CanDestroy.
    /// </summary>
    void OnKingdomTeleportCallback(bool ret, object orgData)
    {
        Hashtable orgdata = orgData as Hashtable;
        if (orgdata == null)
            return;
        if (ret)
        {
            GameEngine.Instance.MarkRestartGame(GameEngine.LoadMode.Lite);
        }
        else
        {
            if (orgdata.ContainsKey("errno"))
            {
                int errno = 0;
                int.TryParse(orgdata["errno"].ToString(), out errno);
                switch (errno)
                {
                    case 1400040:
                        {
                            Coordinate refreshWct = m_MapData.ConvertWorldCoordinateToKXY(m_T);
                            Utils.RefreshBlock(refreshWct);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Any reply sets CanDestroy to true, whether it succeeded or not. The success flag is not
    /// read. A Hashtable reply whose errno parses to 1400040 refreshes the map block at the current
    /// top tile.
    /// </summary>
    void OnTeleportCallback(bool ret, object orgData)
    {
        CanDestroy = true;
        Hashtable orgdata = orgData as Hashtable;
        if (orgdata == null)
            return;
        if (orgdata.ContainsKey("errno"))
        {
            int errno = 0;
            int.TryParse(orgdata["errno"].ToString(), out errno);
            switch (errno)
            {
                case 1400040:
                    {
                        Coordinate refreshWct = m_MapData.ConvertWorldCoordinateToKXY(m_T);
                        Utils.RefreshBlock(refreshWct);
                    }
                    break;
                default:
                    break; 
            }
        } 
    }

    /// <summary>
    /// Handles the same error refresh, then copies a "teleport" value from the reply into the pit
    /// payload's teleport count. If that value does not parse, the count becomes 0.
    /// </summary>
    void OnPitTeleportCallback(bool ret, object orgData)
    {
        Hashtable orgdata = orgData as Hashtable;
        if (orgdata == null)
            return;
        if (orgdata.ContainsKey("errno"))
        {
            int errno = 0;
            int.TryParse(orgdata["errno"].ToString(), out errno);
            switch (errno)
            {
                case 1400040:
                    {
                        Coordinate refreshWct = m_MapData.ConvertWorldCoordinateToKXY(m_T);
                        Utils.RefreshBlock(refreshWct);
                    }
                    break;
                default:
                    break;
            }
        }
        if (orgdata.ContainsKey("teleport"))
        {
            long teleport = 0;
            long.TryParse(orgdata["teleport"].ToString(), out teleport);
            PitExplorePayload.Instance.PitTeleportTimes = teleport;
        }
    }

    /// <summary>
    /// Spawns the world boss preview under m_Parent and then moves it under this object rather than
    /// CityRoot, so it sits on the snapped frame. The first PVEMonsterTile found, hidden ones
    /// included, loads the model, and the spawned root is passed along as the callback data.
    /// </summary>
    private void GenerateWorldBoss()
    {
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(m_AllianceBuildingID);
        if (item == null)
            return;
        WorldBossStaticInfo worldBossStaticInfo = ConfigManager.inst.DB_WorldBoss.GetData(item.Param1);
        if (worldBossStaticInfo == null)
            return;
        GameObject go = PrefabManagerEx.Instance.Spawn("WORLD_BOSS", m_Parent);
        if (go)
        {
            go.transform.parent = this.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            PVEMonsterTile monster = go.GetComponentsInChildren<PVEMonsterTile>(true)[0];
            monster.CreateModel(worldBossStaticInfo.Type, OnMonsterLoad, go);
        }
    }

    /// <summary>
    /// Moves every renderer of the loaded model onto the HUD sorting layer above the map. All
    /// renderers get +201, and sprite renderers, being renderers too, get another +200. A sprite at
    /// order 5 ends at 406, and a non-sprite renderer at order 5 ends at 206. The whole hierarchy
    /// is then put on the TeleportUI layer.
    /// </summary>
    void OnMonsterLoad(GameObject o, object data)
    {
        GameObject obj = data as GameObject;
        List<Renderer> renders = new List<Renderer>();
        obj.GetComponentsInChildren(true, renders);
        int renderCount = renders.Count;
        for (int i = 0; i < renderCount; i++)
        {
            renders[i].sortingOrder += 201;
            renders[i].sortingLayerName = "HUD";
        }
        List<SpriteRenderer> renders1 = new List<SpriteRenderer>();
        obj.GetComponentsInChildren(true, renders1);
        int renderCount1 = renders1.Count;
        for (int i = 0; i < renderCount1; i++)
        {
            renders1[i].sortingOrder += 200;
            renders1[i].sortingLayerName = "HUD";
        }

        int layer = LayerMask.NameToLayer("TeleportUI");
        NGUITools.SetLayer(obj, layer);
    }

    /// <summary>
    /// Spawns the preview model for the mode. Teleport modes show a city chosen by stronghold
    /// level. Each alliance-building mode spawns that category's prefab and calls Reset on its
    /// controller. The world boss takes its own path and returns early.
    /// </summary>
    private void GenerateBuilding(object data)
    {
        if (m_TeleportMode == TeleportMode.PLACE_WORLD_BOSS)
        {
            GenerateWorldBoss();
            return;
        }
        GameObject go = null;
        switch (m_TeleportMode)
        {
            case TeleportMode.ADVANCE_TELEPORT:
            case TeleportMode.ALLIANCE_TELEPORT:
            case TeleportMode.BEGINNER_TELEPORT:
            case TeleportMode.WORLD_TELEPORT:
            case TeleportMode.KINGDOM_TELEPORT_BACK:
            case TeleportMode.FORTRESS_TELEPORT:
            case TeleportMode.ADVANCE_PIT_TELEPORT:
            case TeleportMode.ALLIANCE_WAR_ENTER_TELEPORT:
            case TeleportMode.ALLIANCE_WAR_TELEPORT:
            case TeleportMode.ALLIANCE_WAR_BACK_TELEPORT:
                {
                    CityData cityData = data as CityData;
                    if (cityData != null)
                    {
                        // The stronghold level minus one, clamped to the prefab list. With ten
                        // names, level 1 gives index 0 and level 30 gives index 9. If data is not
                        // a CityData, no city model is spawned.
                        long level = Math.Min(Math.Max(0L, cityData.buildings.level_stronghold - 1), MapUtils.CityPrefabNames.Length - 1);
                        go = PrefabManagerEx.Instance.Spawn(MapUtils.CityPrefabNames[level], m_Parent);
                    }
                }
                break;
            case TeleportMode.PLACE_FORTRESS:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.FORTRESS), m_Parent);
                AllianceFortressController c1 = go.GetComponent<AllianceFortressController>();
                c1.Reset();
                break;
            case TeleportMode.PLACE_WAREHOUSE:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.STOREHOUSE), m_Parent);
                AllianceStoreHouseController c2 = go.GetComponent<AllianceStoreHouseController>();
                c2.Reset();
                break;
            case TeleportMode.PLACE_FARM:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.FARM), m_Parent);
                AllianceSuperMineController c3 = go.GetComponent<AllianceSuperMineController>();
                c3.Reset();
                break;
            case TeleportMode.PLACE_SAWMILL:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.SAWMILL), m_Parent);
                AllianceSuperMineController c4 = go.GetComponent<AllianceSuperMineController>();
                c4.Reset();
                break;
            case TeleportMode.PLACE_MINE:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.MINE), m_Parent);
                AllianceSuperMineController c5 = go.GetComponent<AllianceSuperMineController>();
                c5.Reset();
                break;
            case TeleportMode.PLACE_HOUSE:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.HOUSE), m_Parent);
                AllianceSuperMineController c6 = go.GetComponent<AllianceSuperMineController>();
                c6.Reset();
                break;
            case TeleportMode.PLACE_PORTAL:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.PORTAL), m_Parent);
                AlliancePortalController c7 = go.GetComponent<AlliancePortalController>();
                c7.Reset();
                break;
            case TeleportMode.PLACE_HOSPITAL:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.HOSPITAL), m_Parent);
                AllianceHospitalController c8 = go.GetComponent<AllianceHospitalController>();
                c8.Reset();
                break;
            case TeleportMode.PLACE_VALHALLA:
                string fav = MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.VALHALLA);
                go = PrefabManagerEx.Instance.Spawn(fav, m_Parent);
                AllianceValhallaController c9 = go.GetComponent<AllianceValhallaController>();
                c9.Reset();
                break;
            case TeleportMode.PLACE_DRAGON_ALTAR:
                go = PrefabManagerEx.Instance.Spawn(MapUtils.GetAllianceBuildingPrefab(AllianceBuildingInfo.Category.ALTAR), m_Parent);
                AllianceDragonAltarController c10 = go.GetComponent<AllianceDragonAltarController>();
                c10.Reset();
                break;
        }

        // The model is put under CityRoot so it follows the cursor while dragging. Its sprites are
        // raised by 200 on the HUD sorting layer and placed on the TeleportUI layer, matching the
        // world boss model.
        if (go)
        {
            go.transform.parent = CityRoot.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            List<SpriteRenderer> renders = new List<SpriteRenderer>();
            go.GetComponentsInChildren(true, renders);
            int renderCount = renders.Count;
            for (int i = 0; i < renderCount; i++)
            {
                renders[i].sortingOrder += 200;
                renders[i].sortingLayerName = "HUD";
            }

            int layer = LayerMask.NameToLayer("TeleportUI");
            NGUITools.SetLayer(go, layer);
        }
    }
}
