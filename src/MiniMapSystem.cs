/*
 * Builds and runs a kingdom mini map overlay: Init instantiates the system prefab (whose Awake
 * registers the singleton), and Open fills a pool with kingdom prefabs, then loads the current
 * kingdom. LoadKingdom lays out nine pooled MiniMapController slices around the centre kingdom,
 * asks the server for wonder map data for the centre and its four direct neighbours, and on
 * success wires the visibility callbacks to the centre slice and hands it to the camera. The
 * resource and alliance visibility flags outlive kingdom switches and are re-sent to each new
 * centre slice. Clicking the camera closes the mini map and jumps the PVP map to the clicked
 * coordinate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MiniMapSystem : MonoBehaviour
{
    #region Path
    /// <summary>
    /// Asset folder prefix; both the "MiniMapSystem" prefab in Init and the "MiniMapKingdom" slice
    /// prefab in Open are loaded from here.
    /// </summary>
    public const string MINI_MAP_PATH = "Prefab/Kingdom/MiniMap/";
    #endregion

    #region Anchors
    /// <summary>
    /// Its Center and Kingdom are replaced after each successful kingdom load, and its OnClicked
    /// handler is attached only once Open's first load succeeds.
    /// </summary>
    public MiniMapCamera TheCamera;
    public MiniMapLandMark Yourself;
    public MiniMapLandMark Leader;
    public MiniMapLandMark Member;
    public MiniMapLandMark Fortress;
    public MiniMapLandMark Enemy;
    public MiniMapLandMark EnemyFortress;
    #endregion


    #region Singleton
    public static readonly Vector2 Inner = new Vector2(400, 400);
    public static readonly Vector2 Outter = new Vector2(650, 500);

    /// <summary>
    /// Set in Awake when the prefab is instantiated and reset to null in Close, so it is null
    /// whenever no mini map exists.
    /// </summary>
    public static MiniMapSystem Instance { get { return m_Instance; } }

    private static MiniMapSystem m_Instance = null;


    void Awake()
    {
        m_Instance = this;
    }
    #endregion

    #region Fields
    /// <summary>
    /// Supplies the kingdom slice objects; Open must initialize it with the slice prefab before any
    /// LoadKingdom call takes children from it.
    /// </summary>
    private GameObjectPool m_Pool = new GameObjectPool();
    /// <summary>
    /// These flags persist across kingdom switches: LoadKingdom re-publishes them to every new
    /// centre controller after its data arrives.
    /// </summary>
    private bool m_ShowResource = false;
    private bool m_ShowAlliance = false;


    /// <summary>
    /// Each callback points at the current centre controller only, and is rebound on every kingdom
    /// load.
    /// </summary>
    private Action<bool> m_ResourceVisiblityChanged;
    private Action<bool> m_AllianceVisiblityChanged;
    private Action<bool> m_AllianceWarVisiblityChanged;

    /// <summary>
    /// Holds the nine slices from the latest Load9Slices, with the centre at index 0; Clear9Slices
    /// returns them all to the pool.
    /// </summary>
    private List<MiniMapController> m_Controllers = new List<MiniMapController>();
    #endregion

    #region External APIs
    public static void Init()
    {
        var loadFile = AssetManager.Instance.HandyLoad(
            MiniMapSystem.MINI_MAP_PATH + "MiniMapSystem", null) as GameObject;
        GameObject.Instantiate(loadFile);

        // Initialization runs only when the wonder list exists and is empty; a null list skips it.
        if ((WorldMapData.Instance.Wonderlist != null) && (WorldMapData.Instance.Wonderlist.Count == 0))
        {
            WorldMapData.Instance.Initialize();
        }
    }

    public void Open()
    {
        if (UI.UIManager.inst != null)
        {
            UI.UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.MINI_MAP);
        }

        var load = AssetManager.Instance.HandyLoad(
            MiniMapSystem.MINI_MAP_PATH + "MiniMapKingdom", null) as GameObject;
        m_Pool.Initialize(load, this.gameObject);

        // Starts from the PVP map's current kingdom coordinate, which may be rewritten below
        // before the kingdom is loaded.
        Coordinate location = PVPSystem.Instance.Map.CurrentKXY;
        // For an inactive kingdom, the pixel position is shifted by a quarter tile when X or Y is
        // 0 (left for X, +y for Y) and converted back, so the tile and kingdom used come from that
        // shifted position; the result is also stored back into the PVP map.
        if (!PVPMapData.MapData.IsKingdomActive(location.K))
        {
            Vector3 wl = PVPMapData.MapData.ConvertTileKXYToPixelPosition(location);
            if (location.X == 0)
                wl.x -= PVPMapData.MapData.PixelsPerQuarterTile.x;
            if (location.Y == 0)
                wl.y += PVPMapData.MapData.PixelsPerQuarterTile.y;

            location = PVPMapData.MapData.ConvertPixelPositionToTileKXY(wl);
            PVPSystem.Instance.Map.CurrentKXY = location;
        }

        // The camera is wired and moved only in the success path of the server reply, so a failed
        // request leaves the camera where it was.
        LoadKingdom(location.K,
            () =>
            {
                TheCamera.OnClicked = OnMiniCameraClicked;
                TheCamera.MoveTo(location.X, location.Y);
            });
    }

    public void Close()
    {
        // Destroying the object and clearing the singleton happen first; the slices are then
        // released back to the pool.
        GameObject.Destroy(this.gameObject);
        m_Instance = null;

        Clear9Slices();
    }

    public void Show()
    {
        if (UI.UIManager.inst != null)
        {
            UI.UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.MINI_MAP);
        }

        this.gameObject.SetActive(true);

    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// If no kingdom has loaded yet, the callback is null and only the flag is stored; LoadKingdom
    /// applies it once a centre controller exists.
    /// </summary>
    public void ShowResources()
    {
        m_ShowResource = true;
        PublishResourceVisibilityChangedEvent(m_ShowResource);
    }

    public void HideResources()
    {
        m_ShowResource = false;
        PublishResourceVisibilityChangedEvent(m_ShowResource);
    }

    public void ShowAlliance()
    {
        m_ShowAlliance = true;
        PublishAllianceVisibilityChangedEvent(m_ShowAlliance);
    }

    public void HideAlliance()
    {
        m_ShowAlliance = false;
        PublishAllianceVisibilityChangedEvent(m_ShowAlliance);
    }

    private void PublishResourceVisibilityChangedEvent(bool visible)
    {
        if (m_ResourceVisiblityChanged != null)
        {
            m_ResourceVisiblityChanged(m_ShowResource);
        }
    }

    private void PublishAllianceVisibilityChangedEvent(bool visible)
    {
        if (m_AllianceVisiblityChanged != null)
        {
            m_AllianceVisiblityChanged(m_ShowAlliance);
        }
    }

    /// <summary>
    /// Unlike resources and alliance, this state is not stored; each LoadKingdom call resets it to
    /// hidden.
    /// </summary>
    public void ShowAllianceWarEnemy()
    {
        PublishAllianceWarVisibilityChangedEvent(true);
    }

    public void HideAllianceWarEnemy()
    {
        PublishAllianceWarVisibilityChangedEvent(false);
    }

    private void PublishAllianceWarVisibilityChangedEvent(bool visible)
    {
        if (m_AllianceWarVisiblityChanged != null)
        {
            m_AllianceWarVisiblityChanged(visible);
        }
    }

    /// <summary>
    /// Closes the mini map before switching the HUD back to the kingdom view; the PVP map only
    /// moves to the clicked coordinate when PVPSystem reports it is available.
    /// </summary>
    public void OnMiniCameraClicked(Coordinate coordinate)
    {
        Close();
        PVPSystem.Instance.Show(true);
        UI.UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.KINGDOM);
        if (PVPSystem.Instance.IsAvailable)
        {
            PVPSystem.Instance.Map.CurrentKXY = coordinate;
            PVPSystem.Instance.Map.GotoLocation(coordinate, false);
        }
    }
    #endregion

    #region Internal
    /// <summary>
    /// Builds the slices at once but finishes the setup in the server reply: the world ids of the
    /// centre and its up to four direct neighbours are requested, and on success the centre
    /// controller gets the visibility state, arrows, camera binding and own-kingdom marking before
    /// the callback runs.
    /// </summary>
    private void LoadKingdom(long kingdomID, Action callback)
    {
        var center = PVPMapData.MapData.FindKingdomByID(kingdomID);
        var left = PVPMapData.MapData.FindKingdomByLocation(center.KingdomX - 1, center.KingdomY);
        var right = PVPMapData.MapData.FindKingdomByLocation(center.KingdomX + 1, center.KingdomY);
        var top = PVPMapData.MapData.FindKingdomByLocation(center.KingdomX, center.KingdomY + 1);
        var bottom = PVPMapData.MapData.FindKingdomByLocation(center.KingdomX, center.KingdomY - 1);

        // Neighbours that FindKingdomByLocation does not find are null and are left out of the
        // request, so the list holds one to five ids.
        var kLoaded = new ActiveKingdom[] { center, left, right, top, bottom };
        var list = new ArrayList();
        for (var i = 0; i < kLoaded.Length; ++i)
        {
            if (kLoaded[i] != null)
                list.Add((long)(kLoaded[i].WorldID));
        }

        MiniMapController controller = Load9Slices(center.KingdomX, center.KingdomY);

        // The alliance war handler is bound before the request and immediately told to hide, so
        // every new centre starts with that layer off.
        m_AllianceWarVisiblityChanged = controller.OnAllianceWarVisiblityChanged;
        PublishAllianceWarVisibilityChangedEvent(false);

        var request = new Hashtable();
        request["world_ids"] = list;
        MessageHub.inst.GetPortByAction("wonder:loadWonderMapData").SendRequest(request,
            (ret_val, data) =>
            {

                if (ret_val)
                {
                    // Resource and alliance handlers are bound only on success, so after a failed
                    // reply they still point at the previous centre.
                    m_ResourceVisiblityChanged = controller.OnResourceVisiblityChanged;
                    m_AllianceVisiblityChanged = controller.OnAllianceVisiblityChanged;

                    PublishResourceVisibilityChangedEvent(m_ShowResource);
                    PublishAllianceVisibilityChangedEvent(m_ShowAlliance);

                    // The first flag says whether the centre is the player's city kingdom, the
                    // second whether it is the PVP map's current kingdom; arrows are enabled only
                    // in the first case.
                    controller.Activate(center.WorldID == PlayerData.inst.playerCityData.cityLocation.K, center.WorldID == PVPSystem.Instance.Map.CurrentKXY.K);
                    // Note the argument order: left, right, bottom, top.
                    controller.UpdateArrow(left, right, bottom, top);
                    controller.EnableArrows(center.WorldID == PlayerData.inst.playerCityData.cityLocation.K);

                    TheCamera.Center = controller;
                    TheCamera.Kingdom = center;

                    // Every one of the nine slices is told which kingdom holds the player's city,
                    // not only the centre.
                    var activeKingDom = PVPMapData.MapData.FindKingdomByID(PlayerData.inst.playerCityData.cityLocation.K);
                    for (int i = 0; i < m_Controllers.Count; ++i)
                    {
                        m_Controllers[i].MarkMyKingdom(activeKingDom);
                    }
                    // The callback runs before the wonder flags are parsed, and flag data is
                    // parsed only when the reply payload is a Hashtable.
                    if (callback != null)
                        callback();

                    var hashTable = data as Hashtable;
                    if (hashTable != null)
                    {
                        WonderFlagManager.Instance.Parse(hashTable);
                    }
                }
            }, true);
    }

    /// <summary>
    /// The kingdom offset from the camera's current kingdom sets the camera target; for example
    /// moving one kingdom right (dx = 1, dy = 0) gives local point (640 - 300, 1280 + 0) = (340,
    /// 1280) inside the new kingdom.
    /// </summary>
    public void SwitchKingdom(ActiveKingdom kingdom)
    {
        int dx = kingdom.KingdomX - TheCamera.Kingdom.KingdomX;
        int dy = kingdom.KingdomY - TheCamera.Kingdom.KingdomY;

        LoadKingdom(kingdom.WorldID,
            () =>
            {
                var p = MiniMapController.ConvertKXYToWorldPoint(kingdom.KingdomX, kingdom.KingdomY, 640 - 300 * dx, 1280 + 850 * dy);
                TheCamera.SwitchKingdom(p);
            });
    }
    #endregion

    #region 9 Slices Maintenance
    /// <summary>
    /// Releases the previous slices, then takes nine new ones from the pool for the centre kingdom,
    /// its four edge neighbours and its four corners, each reset to its kingdom grid position (top
    /// is Y + 1, bottom is Y - 1); only the centre is returned.
    /// </summary>
    private MiniMapController Load9Slices(int KingdomX, int KingdomY)
    {
        Clear9Slices();

        var center = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();
        var left = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();
        var right = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();
        var top = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();
        var bottom = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();

        var topLeft = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();
        var topRight = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();
        var bottomLeft = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();
        var bottomRight = m_Pool.AddChild(this.gameObject).GetComponent<MiniMapController>();

        center.Reset(KingdomX, KingdomY);
        left.Reset(KingdomX - 1, KingdomY);
        right.Reset(KingdomX + 1, KingdomY);
        top.Reset(KingdomX, KingdomY + 1);
        bottom.Reset(KingdomX, KingdomY - 1);

        topLeft.Reset(KingdomX - 1, KingdomY + 1);
        topRight.Reset(KingdomX + 1, KingdomY + 1);
        bottomLeft.Reset(KingdomX - 1, KingdomY - 1);
        bottomRight.Reset(KingdomX + 1, KingdomY - 1);

        m_Controllers.Add(center);
        m_Controllers.Add(left);
        m_Controllers.Add(right);
        m_Controllers.Add(top);
        m_Controllers.Add(bottom);

        m_Controllers.Add(topLeft);
        m_Controllers.Add(topRight);
        m_Controllers.Add(bottomLeft);
        m_Controllers.Add(bottomRight);

        return center;
    }

    private void Clear9Slices()
    {
        // Release order runs from the last slice back to the centre; the list is emptied once,
        // after the loop.
        for (int i=m_Controllers.Count-1; i>=0; --i)
        {
            var obj = m_Controllers[i];
            m_Pool.Release(obj.gameObject);
        }
        m_Controllers.Clear();
    }
    #endregion
}
