using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

/// <summary>
/// The city scene. It keeps the city background and map (loaded at login by InitUserDataState),
/// makes one building object with its BuildingController for each building of the player's city
/// (CityManager) on the plot of its slot, follows the buildings' changes, routes building taps to
/// the touch circle and empty plot taps to the building choice, and handles the circle buttons that
/// belong to the city rather than to the HUD.
/// </summary>
public class CitadelSystem : MonoBehaviour
{
    private const string CITY_BG_PATH = "Prefab/City/CityBG";
    private const string CITY_MAP_PATH = "Prefab/City/CityMap";
    private const string BUILDING_PATH = "Prefab/City/";
    private const string PLOT_NAME = "Plot";
    private const string TIMER_BAR_PATH = "Prefab/City/CityTimerbar";

    /// <summary>
    /// Plots a blank city map gets, per zone: urban slots 1-20, rural slots 101-130 (building slots
    /// of the "city_map" rows). Fixed buildings take the slot of their row.
    /// </summary>
    private const int URBAN_PLOTS = 20;
    private const int RURAL_FIRST_SLOT = 101;
    private const int RURAL_PLOTS = 30;

    /// <summary>
    /// Advanced rural plots a blank map gets after the rural ones, locked until unlocked with items
    /// (SuperPlotController, named "SuperPlot" and its slot).
    /// </summary>
    private const int SUPER_PLOTS = 3;
    private const string SUPER_PLOT_NAME = "SuperPlot";
    private const float PLOT_SPACING = 200f;

    /// <summary>
    /// Seconds resource collections wait to be sent together.
    /// </summary>
    private const float COLLECT_SEND_DELAY = 0.5f;

    private static CitadelSystem _inst;

    public GameObject citybggo;

    public CityMapPrefabs CMP;

    public GameObject idleEffectGOB;
    public GameObject foodCollectionGOB;
    public GameObject woodCollectionGOB;
    public GameObject oreCollectionGOB;
    public GameObject silverCollectionGOB;

    /// <summary>
    /// Highlight of the selected building; the touch circle destroys it when it closes.
    /// </summary>
    public GameObject TwinklerInst;

    /// <summary>
    /// Ids of the resource buildings collected since the last "City:collectResource".
    /// </summary>
    public List<long> CollectionList = new List<long>();

    private readonly Dictionary<long, BuildingController> _controllers = new Dictionary<long, BuildingController>();
    private readonly Dictionary<BuildingController, CityTimerbar> _timerBars = new Dictionary<BuildingController, CityTimerbar>();

    /// <summary>
    /// Buildings made while the city was hidden: they start (InitBuilding) when it shows.
    /// </summary>
    private readonly List<BuildingControllerNew> _notStarted = new List<BuildingControllerNew>();
    private GameObject _buildingRoot;
    private GameObject _preview;
    private bool _preloadFinished;
    private bool _listening;
    private float _collectTimer;
    private Vector3 _cameraBeforeFocus;
    private float _zoomBeforeFocus;
    private bool _focused;

    public static CitadelSystem inst
    {
        get
        {
            if (_inst == null)
            {
                GameObject go = new GameObject("CitadelSystem");
                DontDestroyOnLoad(go);
                _inst = go.AddComponent<CitadelSystem>();
            }
            return _inst;
        }
    }

    public static bool IsAvailable
    {
        get { return _inst != null; }
    }

    public bool IsPreloadFinished
    {
        get { return _preloadFinished; }
    }

    public PublicHUD mPublicHUD
    {
        get { return UIManager.inst.publicHUD; }
    }

    public CityTroopsAnimManager cityTroopAnimManager
    {
        get { return CMP != null ? CMP.cityTroopAnimManager : null; }
    }

    public ParadeGroundManager paradeGroundManager
    {
        get { return CMP != null ? CMP.paradeGroundManager : null; }
    }

    /// <summary>
    /// Parent of the building objects.
    /// </summary>
    public GameObject BuildingRoot
    {
        get
        {
            if (_buildingRoot == null)
            {
                if (CMP != null && CMP.buildingRoot != null)
                {
                    _buildingRoot = CMP.buildingRoot.gameObject;
                }
                else
                {
                    _buildingRoot = new GameObject("Buildings");
                    _buildingRoot.transform.parent = CMP != null ? CMP.transform : transform;
                }
            }
            return _buildingRoot;
        }
    }

    public BuildingController MStronghold
    {
        get { return GetBuildingByType("stronghold"); }
    }

    private void Awake()
    {
        if (_inst == null)
        {
            _inst = this;
        }
    }

    private void OnDestroy()
    {
        StopListening();
        if (_inst == this)
        {
            _inst = null;
        }
    }

    private void Update()
    {
        if (CollectionList.Count == 0)
        {
            _collectTimer = 0;
            return;
        }
        _collectTimer += Time.deltaTime;
        if (_collectTimer >= COLLECT_SEND_DELAY)
        {
            _collectTimer = 0;
            SendCollections();
        }
    }

    #region loading and showing

    /// <summary>
    /// Waits for the city background and map (loading them if login did not), builds the plots and
    /// the buildings, then calls back.
    /// </summary>
    public IEnumerator PreloadCity(Action onFinished)
    {
        if (citybggo == null)
        {
            UnityEngine.Object bg = AssetManager.Instance.HandyLoad(CITY_BG_PATH, null);
            citybggo = bg != null ? Instantiate(bg) as GameObject : new GameObject("CityBG");
            citybggo.SetActive(false);
        }
        if (CMP == null)
        {
            UnityEngine.Object map = AssetManager.Instance.HandyLoad(CITY_MAP_PATH, null);
            GameObject mapGo = map != null ? Instantiate(map) as GameObject : new GameObject("CityMap");
            CMP = mapGo.GetComponent<CityMapPrefabs>();
            if (CMP == null)
            {
                CMP = mapGo.AddComponent<CityMapPrefabs>();
            }
            CMP.name = "CityMap";
            CMP.gameObject.SetActive(false);
        }
        yield return null;

        PrepareMap();
        yield return null;

        BuildCity();
        _preloadFinished = true;
        if (onFinished != null)
        {
            onFinished();
        }
    }

    /// <summary>
    /// Puts the city camera over the map.
    /// </summary>
    public void InitCamera()
    {
        CityCamera camera = UIManager.inst.cityCamera;
        if (camera == null)
        {
            return;
        }
        camera.gameObject.SetActive(true);
        if (CMP != null)
        {
            camera.Boundary = CMP.cameraBoundary;
            camera.SetTargetPosition(CMP.cameraStartPosition, false, false);
        }
    }

    /// <summary>
    /// Shows the city scene (building it first when needed), then calls back.
    /// </summary>
    public IEnumerator Show(Action onShown)
    {
        if (!_preloadFinished)
        {
            yield return StartCoroutine(PreloadCity(null));
        }
        if (citybggo != null)
        {
            citybggo.SetActive(true);
        }
        if (CMP != null)
        {
            CMP.gameObject.SetActive(true);
        }
        BuildingRoot.SetActive(true);
        foreach (BuildingControllerNew building in _notStarted)
        {
            building.InitBuilding();
        }
        _notStarted.Clear();
        InitSuperPlots();
        if (UIManager.inst.cityCamera != null)
        {
            UIManager.inst.cityCamera.gameObject.SetActive(true);
        }
        UIManager.inst.publicHUD.SwitchToPart(GAME_LOCATION.CITY);
        RefreshAll();
        yield return null;
        if (onShown != null)
        {
            onShown();
        }
    }

    /// <summary>
    /// After the city shows: offers the account move of a migrate code, else starts a pending
    /// tutorial; then the lord level-up popups not seen yet.
    /// </summary>
    public void Init()
    {
        string clipboard = UniCopipe.Value;
        if (!string.IsNullOrEmpty(clipboard) && clipboard.StartsWith("CODE_"))
        {
            // A device started with an account's migrate code ("CODE_" and the code) offers that
            // account's move first; closing the offer goes on to the tutorial check.
            AccountMovePayload.Instance.ShowAccountMove();
        }
        else
        {
            CheckTutorial();
        }
        OpenLordLevelUpPopUp();
        // The city is shown: it tells the engine's mode listeners itself (GameEngine.GameModeReady).
        GameEngine.Instance.GameModeReady();
    }

    /// <summary>
    /// Hides the city scene; the buildings stay.
    /// </summary>
    public void Hide()
    {
        if (CityTouchCircle.IsAvailable)
        {
            UIManager.inst.CloseCityTouchCircle();
        }
        DeleteBuildingPreview();
        if (citybggo != null)
        {
            citybggo.SetActive(false);
        }
        if (CMP != null)
        {
            CMP.gameObject.SetActive(false);
        }
        if (_buildingRoot != null)
        {
            _buildingRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the city at once, whatever is on the way (before a map switch).
    /// </summary>
    public void ForceHide()
    {
        MoveCameraBackToNormal();
        Hide();
    }

    /// <summary>
    /// Removes the buildings, so the next visit builds the city again; with all, the background and
    /// map go too.
    /// </summary>
    public void Dispose(bool all)
    {
        StopListening();
        SendCollections();
        foreach (BuildingController controller in _controllers.Values)
        {
            DisposeController(controller);
        }
        _controllers.Clear();
        _shownLevels.Clear();
        DeleteBuildingPreview();
        if (_buildingRoot != null && (CMP == null || _buildingRoot.transform != CMP.buildingRoot))
        {
            Destroy(_buildingRoot);
            _buildingRoot = null;
        }
        if (all)
        {
            if (citybggo != null)
            {
                Destroy(citybggo);
                citybggo = null;
            }
            if (CMP != null)
            {
                Destroy(CMP.gameObject);
                CMP = null;
            }
            _buildingRoot = null;
        }
        _preloadFinished = false;
    }

    /// <summary>
    /// Leaves the city for the world map.
    /// </summary>
    public void OnLoadWorldMap()
    {
        OnCityMapClicked();
        GameEngine.Instance.CurrentGameMode = GameEngine.GameMode.PVPMode;
    }

    #endregion

    #region plots and buildings

    /// <summary>
    /// Registers the plots of the map; a map that has none (a blank one) gets a row of urban and of
    /// rural plots. The parade ground gets its slots.
    /// </summary>
    private void PrepareMap()
    {
        Transform plotRoot = CMP.plotRoot != null ? CMP.plotRoot : CMP.transform;
        CityPlotController[] plots = CMP.GetComponentsInChildren<CityPlotController>(true);
        if (plots.Length == 0)
        {
            for (int i = 0; i < URBAN_PLOTS; i++)
            {
                AddPlot(plotRoot, i + 1, CityPlotController.PLOT_TYPE.URBAN, new Vector3((i % 5) * PLOT_SPACING, (i / 5) * PLOT_SPACING, 0));
            }
            for (int i = 0; i < RURAL_PLOTS; i++)
            {
                AddPlot(plotRoot, RURAL_FIRST_SLOT + i, CityPlotController.PLOT_TYPE.RURAL, new Vector3(-(1 + i % 6) * PLOT_SPACING, -(1 + i / 6) * PLOT_SPACING, 0));
            }
            for (int i = 0; i < SUPER_PLOTS; i++)
            {
                int slot = RURAL_FIRST_SLOT + RURAL_PLOTS + i;
                GameObject go = new GameObject(SUPER_PLOT_NAME + slot);
                go.transform.parent = plotRoot;
                SuperPlotController superPlot = go.AddComponent<SuperPlotController>();
                superPlot.cpc = AddPlot(go.transform, slot, CityPlotController.PLOT_TYPE.RURAL, new Vector3(-(1 + i) * PLOT_SPACING, -(1 + RURAL_PLOTS / 6) * PLOT_SPACING, 0));
                superPlot.locksign = new GameObject("LockSign");
                superPlot.locksign.transform.parent = go.transform;
                superPlot.canunlockeffect = new GameObject("CanUnlockEffect");
                superPlot.canunlockeffect.transform.parent = go.transform;
            }
        }
        else
        {
            for (int i = 0; i < plots.Length; i++)
            {
                plots[i].Register();
            }
        }

        _superPlotsReady = false;

        ParadeGroundManager ground = CMP.paradeGroundManager;
        if (ground != null && (ground.slots == null || ground.slots.Length < ParadeGroundManager.PARADE_GROUND_SLOT_COUNT))
        {
            ParadeGroundSlot[] slots = new ParadeGroundSlot[ParadeGroundManager.PARADE_GROUND_SLOT_COUNT];
            for (int i = 0; i < slots.Length; i++)
            {
                if (ground.slots != null && i < ground.slots.Length && ground.slots[i] != null)
                {
                    slots[i] = ground.slots[i];
                    continue;
                }
                GameObject slot = new GameObject("Slot" + i);
                slot.transform.parent = ground.transform;
                slots[i] = slot.AddComponent<ParadeGroundSlot>();
            }
            ground.slots = slots;
        }
    }

    private bool _superPlotsReady;

    /// <summary>
    /// Once the map shows (its plots awake, so they know their slots), the locked advanced plots
    /// hide their plot and wait to be unlocked.
    /// </summary>
    private void InitSuperPlots()
    {
        if (_superPlotsReady || CMP == null)
        {
            return;
        }
        _superPlotsReady = true;
        foreach (SuperPlotController superPlot in CMP.GetComponentsInChildren<SuperPlotController>(true))
        {
            superPlot.Init();
        }
    }

    private static CityPlotController AddPlot(Transform parent, int slotId, CityPlotController.PLOT_TYPE zone, Vector3 position)
    {
        GameObject go = new GameObject(PLOT_NAME + slotId);
        go.transform.parent = parent;
        go.transform.localPosition = position;
        CityPlotController plot = go.AddComponent<CityPlotController>();
        plot.SlotId = slotId;
        plot.mPlotType = zone;
        plot.Register();
        return plot;
    }

    /// <summary>
    /// Makes the building objects of all the city's buildings and follows the city's changes.
    /// </summary>
    private void BuildCity()
    {
        CityManager city = CityManager.inst;
        if (city == null)
        {
            return;
        }
        foreach (CityManager.BuildingItem item in city.Buildings.Values)
        {
            if (!_controllers.ContainsKey(item.mID))
            {
                CreateController(item);
            }
        }
        StartListening();
    }

    private void StartListening()
    {
        if (_listening || CityManager.inst == null)
        {
            return;
        }
        CityManager.inst.onBuildingAdded += OnBuildingAdded;
        CityManager.inst.onBuildingUpdated += OnBuildingUpdated;
        CityManager.inst.onBuildingRemoved += OnBuildingRemoved;
        Oscillator.Instance.secondEvent += UpdateTimerBars;
        _listening = true;
    }

    private void StopListening()
    {
        if (!_listening)
        {
            return;
        }
        if (CityManager.inst != null)
        {
            CityManager.inst.onBuildingAdded -= OnBuildingAdded;
            CityManager.inst.onBuildingUpdated -= OnBuildingUpdated;
            CityManager.inst.onBuildingRemoved -= OnBuildingRemoved;
        }
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= UpdateTimerBars;
        }
        _listening = false;
    }

    /// <summary>
    /// The building's object: the building type's prefab, which carries the controller of its kind
    /// (added here when the prefab has none), on the plot of its slot.
    /// </summary>
    private BuildingController CreateController(CityManager.BuildingItem item)
    {
        UnityEngine.Object prefab = AssetManager.Instance.HandyLoad(BUILDING_PATH + item.mType, null);
        GameObject go = prefab != null ? Instantiate(prefab) as GameObject : null;
        if (go == null)
        {
            go = new GameObject(item.mType);
        }
        go.name = item.mType;
        go.transform.parent = BuildingRoot.transform;
        go.transform.localScale = Vector3.one;

        BuildingController controller = go.GetComponent<BuildingController>();
        if (controller == null)
        {
            controller = go.AddComponent(ControllerTypeOf(item.mType)) as BuildingController;
        }
        if (controller.mLevelNr == null)
        {
            GameObject levelNr = new GameObject("LevelNr");
            levelNr.transform.parent = go.transform;
            controller.mLevelNr = levelNr;
        }
        BuildingControllerResource resource = controller as BuildingControllerResource;
        if (resource != null)
        {
            resource.rt = ResTypeOf(item.mType);
        }
        // The circle's role buttons of the kind: training (traps in the fortress) in the troop
        // buildings, rallies in the war rally, trade in the marketplace, the watch in the watchtower.
        controller.CanTrainTroops = BarracksManager.Instance.GetTroopTypeByBuildingType(item.mType) != TroopType.invalid;
        controller.CanRally = item.mType == "war_rally";
        controller.CanTrade = item.mType == "marketplace";
        controller.CanWatchtower = item.mType == WatchtowerUtilities.BUILDING_TYPE;
        controller.mBuildingID = item.mID;
        controller.mBuildingItem = item;
        if (!AnswersTapItself(controller))
        {
            controller.onBuildingSelected += OpenTouchCircle;
        }
        controller.SetMapLocation(item.mSlotId);
        _controllers[item.mID] = controller;
        _shownLevels[controller] = item.mLevel;

        BuildingControllerNew building = controller as BuildingControllerNew;
        if (building != null)
        {
            if (BuildingRoot.activeInHierarchy)
            {
                building.InitBuilding();
            }
            else
            {
                _notStarted.Add(building);
            }
        }
        controller.RefreshStats();
        RefreshTimerBar(controller);
        RefreshTroopCollection(controller);
        return controller;
    }

    private void DisposeController(BuildingController controller)
    {
        if (controller == null)
        {
            return;
        }
        controller.onBuildingSelected -= OpenTouchCircle;
        _timerBars.Remove(controller);
        BuildingControllerNew building = controller as BuildingControllerNew;
        if (building != null && !_notStarted.Remove(building))
        {
            building.Dispose();
        }
        if (BuildingController.mSelectedBuildingController == controller)
        {
            BuildingController.UnselectBuilding();
        }
        CityPlotController.SetVisible(controller.SlotID, true);
        // Off first: taken from the (hidden) city, it would otherwise come alive until destroyed.
        controller.gameObject.SetActive(false);
        controller.transform.parent = null;
        Destroy(controller.gameObject);
    }

    /// <summary>
    /// Buildings whose controller answers a tap itself: it opens its own screen, or the circle after
    /// its own checks. The others get the circle from the city.
    /// </summary>
    private static bool AnswersTapItself(BuildingController controller)
    {
        return controller is BuildingControllerDailyReward || controller is BuildingControllerDock
            || controller is BuildingControllerReception || controller is BuildingControllerChapel
            || controller is BuildingControllerParadeGround || controller is BuildingControllerBlackMarket
            || controller is BuildingControllerHeroParliament || controller is BuildingControllerMerlinTrials
            || controller is BuildingControllerMerlinTower || controller is BuildingControllerDragonKnight
            || controller is BuildingControllerDragonKnightCave || controller is BuildingControllerHelpShift
            || controller is BuildingControllerActivity || controller is BuildingControllerGaoGang;
    }

    /// <summary>
    /// The controller class of a building type.
    /// </summary>
    private static Type ControllerTypeOf(string type)
    {
        switch (type)
        {
            case "farm":
            case "lumber_mill":
            case "mine":
            case "house":
                return typeof(BuildingControllerResource);
            case "barracks":
            case "range":
            case "stables":
            case "workshop":
            case "sanctum":
            case "fortress":
            case "military_tent":
                return typeof(BuildingControllerMilitaryTent);
            case "hospital":
                return typeof(BuildingControllerHospital);
            case "university":
                return typeof(BuildingControllerResearch);
            case "forge":
                return typeof(BuildingControllerForge);
            case "embassy":
                return typeof(BuildingControllerEmbassy);
            case "dragon_lair":
                return typeof(BuildingControllerDragonLair);
            case "walls":
                return typeof(BuildingControllerWall);
            case "wish_well":
                return typeof(BuildingControllerWishWell);
            default:
                return typeof(BuildingControllerNew);
        }
    }

    private static BuildingControllerResource.ResType ResTypeOf(string type)
    {
        switch (type)
        {
            case "farm":
                return BuildingControllerResource.ResType.Food;
            case "lumber_mill":
                return BuildingControllerResource.ResType.Wood;
            case "mine":
                return BuildingControllerResource.ResType.Ore;
            default:
                return BuildingControllerResource.ResType.Silver;
        }
    }

    private void OnBuildingAdded(CityManager.BuildingItem item)
    {
        if (_preloadFinished && !_controllers.ContainsKey(item.mID))
        {
            CreateController(item);
        }
    }

    /// <summary>
    /// A row change: the building shows its level, and a risen level plays the upgrade. A move
    /// (BuildingController.SwapBuilding) places the buildings itself when the server agrees.
    /// </summary>
    private void OnBuildingUpdated(CityManager.BuildingItem item)
    {
        BuildingController controller;
        if (!_controllers.TryGetValue(item.mID, out controller) || controller == null)
        {
            OnBuildingAdded(item);
            return;
        }
        long shownLevel = ShownLevel(controller);
        if (item.mLevel > shownLevel && shownLevel >= 0)
        {
            controller.UpgradeFinished(true);
        }
        else
        {
            controller.RefreshStats();
        }
        RefreshTimerBar(controller);
        RefreshTroopCollection(controller);
    }

    /// <summary>
    /// Finished troops (or traps) waiting in their building, or the gear forged in the forge, show a
    /// bubble over it; tapping it collects them. The bubble goes once the building holds none.
    /// </summary>
    private void RefreshTroopCollection(BuildingController controller)
    {
        CityManager.BuildingItem item = controller.mBuildingItem;
        bool forge = item.mType == "forge";
        bool waiting = item.mInBuilding && (forge || BarracksManager.Instance.GetTroopTypeByBuildingType(item.mType) != TroopType.invalid);
        CollectionUI bubble = controller.GetComponentInChildren<CollectionUI>();
        if (!waiting)
        {
            if (bubble != null && bubble.CT == CollectionUI.CollectionType.TrainSoldier)
            {
                bubble.Close();
            }
            return;
        }
        if (bubble != null)
        {
            return;
        }
        CityCircleBtnPara collect = forge ? new CityCircleBtnPara(AtlasType.Gui_2, "btn_finish_forging", "id_build", new EventDelegate(OnCollectForgedPressed), true)
            : new CityCircleBtnPara(AtlasType.Gui_2, "icon_troop", "id_train", new EventDelegate(delegate
        {
            controller.SelectBuilding();
            OnCollectTroopsPressed();
        }), true);
        CollectionUIManager.Instance.OpenCollectionUI(controller.transform, collect, CollectionUI.CollectionType.TrainSoldier);
    }

    /// <summary>
    /// The timer bar over the building while its build job or its own job (training, healing) runs;
    /// it goes when the job ends.
    /// </summary>
    private void RefreshTimerBar(BuildingController controller)
    {
        CityManager.BuildingItem item = controller.mBuildingItem;
        long jobId = item.mBuildingJobID != 0 ? item.mBuildingJobID : item.mTrainingJobID;
        JobHandle job = JobManager.Instance.GetUnfinishedJob(jobId);
        CityTimerbar bar;
        _timerBars.TryGetValue(controller, out bar);
        if (job == null)
        {
            if (bar != null)
            {
                _timerBars.Remove(controller);
                bar.OnFinalize();
                bar.gameObject.SetActive(false);
                Destroy(bar.gameObject);
            }
            return;
        }
        if (bar == null)
        {
            UnityEngine.Object prefab = AssetManager.Instance.HandyLoad(TIMER_BAR_PATH, null);
            GameObject go = prefab != null ? Instantiate(prefab) as GameObject : null;
            bar = go != null ? go.GetComponent<CityTimerbar>() : null;
            if (bar == null)
            {
                return;
            }
            bar.Open(controller.transform);
            _timerBars[controller] = bar;
        }
        BuildingInfo info = ConfigManager.inst.DB_Building.GetData(item.mType, Math.Max(1, item.mLevel));
        bar.SetDetails(jobId, info != null ? ScriptLocalization.Get(info.Building_LOC_ID, true) : item.mType, TimerTypeOf(job, item));
    }

    private static TimerType TimerTypeOf(JobHandle job, CityManager.BuildingItem item)
    {
        switch (job.GetJobEvent())
        {
            case JobEvent.JOB_BUILDING_CONSTRUCTION:
                return item.mLevel == 0 ? TimerType.TIMER_CONSTRUCT : TimerType.TIMER_UPGRADE;
            case JobEvent.JOB_BUILDING_DECONSTRUCTION:
                return TimerType.TIMER_DESTRUCT;
            case JobEvent.JOB_HEALING_TROOPS:
                return TimerType.TIMER_HEAL;
            case JobEvent.JOB_TRAIN_TROOP:
            case JobEvent.JOB_UPGRADE_TROOPS:
                return item.mType == "fortress" ? TimerType.TIMER_TRAP_BUILD : TimerType.TIMER_TRAIN;
            default:
                return TimerType.TIMER_NONE;
        }
    }

    /// <summary>
    /// Each second the bars show the time left.
    /// </summary>
    private void UpdateTimerBars(int serverTime)
    {
        foreach (BuildingController controller in new List<BuildingController>(_timerBars.Keys))
        {
            if (controller == null || controller.mBuildingItem == null)
            {
                _timerBars.Remove(controller);
                continue;
            }
            _timerBars[controller].OnUpdate(serverTime);
        }
    }

    private readonly Dictionary<BuildingController, long> _shownLevels = new Dictionary<BuildingController, long>();

    private long ShownLevel(BuildingController controller)
    {
        long level;
        if (!_shownLevels.TryGetValue(controller, out level))
        {
            level = -1;
        }
        _shownLevels[controller] = controller.mBuildingItem != null ? controller.mBuildingItem.mLevel : -1;
        return level;
    }

    private void OnBuildingRemoved(CityManager.BuildingItem item)
    {
        BuildingController controller;
        if (_controllers.TryGetValue(item.mID, out controller))
        {
            _controllers.Remove(item.mID);
            _shownLevels.Remove(controller);
            DisposeController(controller);
        }
    }

    private void RefreshAll()
    {
        foreach (BuildingController controller in _controllers.Values)
        {
            if (controller != null)
            {
                _shownLevels[controller] = controller.mBuildingItem != null ? controller.mBuildingItem.mLevel : -1;
                controller.RefreshStats();
            }
        }
    }

    public BuildingController GetBuildingByType(string type)
    {
        CityManager.BuildingItem item = CityManager.inst != null ? CityManager.inst.GetBuildingFromType(type) : null;
        return item != null ? GetBuildControllerFromBuildingItem(item) : null;
    }

    public BuildingController GetBuildControllerFromBuildingItem(CityManager.BuildingItem item)
    {
        if (item == null)
        {
            return null;
        }
        BuildingController controller;
        _controllers.TryGetValue(item.mID, out controller);
        return controller;
    }

    /// <summary>
    /// The building of the config row's type (its highest one).
    /// </summary>
    public BuildingController GetBuildControllerFromBuildingInfo(BuildingInfo info)
    {
        return info != null ? GetBuildingByType(info.Type) : null;
    }

    public BuildingController GetForge()
    {
        return GetBuildingByType("forge");
    }

    public bool CheckSlotHasBuilding(long slotId)
    {
        return CityManager.inst != null && CityManager.inst.CheckSlotHasBuilding(slotId);
    }

    /// <summary>
    /// Config row of the selected building's level.
    /// </summary>
    public BuildingInfo GetCurSelectedBuildingInfo()
    {
        CityManager.BuildingItem item = BuildingController.mSelectedBuildingItem;
        if (item == null)
        {
            return null;
        }
        return ConfigManager.inst.DB_Building.GetData(item.mType, Math.Max(1, item.mLevel));
    }

    /// <summary>
    /// Shows a building of the type on the slot while the player chooses what to build.
    /// </summary>
    public void CreateBuildingPreview(string type, long slotId)
    {
        DeleteBuildingPreview();
        UnityEngine.Object prefab = AssetManager.Instance.HandyLoad(BUILDING_PATH + type + "_l1", null);
        _preview = prefab != null ? Instantiate(prefab) as GameObject : new GameObject(type + "_l1");
        _preview.name = "BuildingPreview";
        _preview.transform.parent = BuildingRoot.transform;
        _preview.transform.position = CityPlotController.GetPlotPos(slotId);
        _preview.transform.localScale = Vector3.one;
        CityPlotController.SetVisible(slotId, false);
        _previewSlot = slotId;
    }

    private long _previewSlot;

    public void DeleteBuildingPreview()
    {
        if (_preview != null)
        {
            _preview.transform.parent = null;
            Destroy(_preview);
            _preview = null;
            if (!CheckSlotHasBuilding(_previewSlot))
            {
                CityPlotController.SetVisible(_previewSlot, true);
            }
        }
    }

    #endregion

    #region taps

    /// <summary>
    /// The selected building's circle: its own buttons and the additional ones, around it.
    /// </summary>
    public void OpenTouchCircle()
    {
        BuildingController controller = BuildingController.mSelectedBuildingController;
        if (controller == null || controller.mBuildingItem == null || MoveInto(controller))
        {
            return;
        }
        // The circle comes first: making it builds the circle button table the buttons come from.
        CityTouchCircle circle = CityTouchCircle.Instance;
        List<CityCircleBtnPara> buttons = new List<CityCircleBtnPara>();
        controller.AddActionButton(ref buttons);
        controller.AddAdditionActionButton(ref buttons);
        AddMoveButtons(controller, buttons);
        circle.TypeList = buttons;
        circle.Open(controller.transform);
    }

    /// <summary>
    /// A tap on the map itself (or a finished circle action): the circle closes and the selection
    /// ends.
    /// </summary>
    public void OnCityMapClicked()
    {
        if (BuildingController.mSelectedBuilding != null || CityTouchCircle.IsAvailable)
        {
            BuildingController.UnselectBuilding();
        }
    }

    /// <summary>
    /// A tap on an empty plot offers the buildings of its zone.
    /// </summary>
    public void OnPlotClicked(CityPlotController plot)
    {
        if (plot == null || CheckSlotHasBuilding(plot.SlotId))
        {
            return;
        }
        OnCityMapClicked();
        UIManager.inst.OpenDlg("Construction/ConstructionSelectDlg", new ConstructionSelectDlg.Parameter
        {
            zone = plot.Zone,
            targetPlot = plot.gameObject
        }, true, true, true);
    }

    /// <summary>
    /// Moves the camera so the target lies where the pivot widget is, remembering where it was; zoom
    /// brings it that close (0 keeps the zoom).
    /// </summary>
    public void FocusConstructionBuilding(GameObject target, UIWidget pivot, float zoom = 0f)
    {
        CityCamera camera = UIManager.inst.cityCamera;
        if (camera == null || target == null)
        {
            return;
        }
        if (!_focused)
        {
            _cameraBeforeFocus = camera.transform.position;
            _zoomBeforeFocus = camera.TargetZoom;
            _focused = true;
        }
        Vector3 position = target.transform.position;
        if (pivot != null)
        {
            Vector3 offset = pivot.transform.position - camera.transform.position;
            position -= new Vector3(offset.x, offset.y, 0);
        }
        camera.SetTargetPosition(position, true, true);
        if (zoom > 0f)
        {
            camera.TargetZoom = zoom / 1000f;
        }
    }

    /// <summary>
    /// Puts the camera back where it was before FocusConstructionBuilding.
    /// </summary>
    public void MoveCameraBackToNormal()
    {
        if (!_focused)
        {
            return;
        }
        _focused = false;
        CityCamera camera = UIManager.inst.cityCamera;
        if (camera == null)
        {
            return;
        }
        camera.SetTargetPosition(_cameraBeforeFocus, true, false);
        camera.TargetZoom = _zoomBeforeFocus;
    }

    #endregion

    #region circle buttons of the city

    private static CityManager.BuildingItem Selected
    {
        get { return BuildingController.mSelectedBuildingItem; }
    }

    /// <summary>
    /// The list of the city's boosts.
    /// </summary>
    public void OnCityInfoBtnPressed()
    {
        UIManager.inst.OpenDlg("Boost/BoostsDlg", null, true, true, true);
    }

    /// <summary>
    /// The city buffs (peace shield, anti-scout and the other item boosts).
    /// </summary>
    public void OnBoostBtPressed()
    {
        UIManager.inst.OpenDlg("Boost/BoostMenu", null, true, true, true);
    }

    public void OnAllianceHospitalBtnPressed()
    {
        if (PlayerData.inst.allianceId <= 0)
        {
            UIManager.inst.OpenDlg("Alliance/AllianceJoinDlg", null, true, true, true);
            return;
        }
        UIManager.inst.OpenDlg("Hospital/AllianceHospitalHealDlg", null, true, true, true);
    }

    public void OnKingdomHospitalBtnPressed()
    {
        UIManager.inst.OpenDlg("Hospital/KingdomHospitalDlg", null, true, true, true);
    }

    /// <summary>
    /// Collects the finished troops waiting in the selected building.
    /// </summary>
    public void OnCollectTroopsPressed()
    {
        CityManager.BuildingItem item = Selected;
        if (item == null || !item.mInBuilding)
        {
            return;
        }
        long buildingId = item.mID;
        OnCityMapClicked();
        BarracksManager.Instance.CollectBuilding(buildingId);
    }

    /// <summary>
    /// Collects the gear waiting in the forge and shows it, as the dragon knight's chamber does.
    /// </summary>
    private void OnCollectForgedPressed()
    {
        EquipmentManager.Instance.CollectEquipment(BagType.Hero, (ret, data) =>
        {
            if (ret)
            {
                UIManager.inst.OpenPopup("Equipment/EquipmentForgeSuccessfullyPopup",
                    new EquipmentForgeSuccessfullyPopup.Parameter { bagType = BagType.Hero, equipmenItemID = Utils.TryParseLong(data as Hashtable, "item_id") });
            }
        });
    }

    public void OnrecruitLegendPressed()
    {
        UIManager.inst.OpenDlg("Legend/LegendRecruitmentDlg", null, true, true, true);
    }

    public void OnownedLegendPressed()
    {
        UIManager.inst.OpenDlg("Legend/LegendListDlg", null, true, true, true);
    }

    public void OnSignPressed()
    {
        UIManager.inst.OpenPopup("Sign/SignPopup", null);
    }

    public void OnWishPressed()
    {
        UIManager.inst.OpenPopup("WishWell/WishWellPopup", null);
    }

    public void OnDecoration()
    {
        UIManager.inst.OpenDlg("Decoration/BuildingDecorationDlg", null, true, true, true);
    }

    public void OnDragonPhantomPressed()
    {
        UIManager.inst.OpenDlg("Dragon/DragonPhantomMainDlg", new DragonPhantomMainDlg.Parameter(), true, true, true);
    }

    public void OnDragonSkillEnhancePressed()
    {
        UIManager.inst.OpenDlg("Dragon/DragonSkillEnhanceDlg", null, true, true, true);
    }

    public void OnDragonSkillPressed()
    {
        UIManager.inst.OpenDlg("Dragon/DragonSkillDlg", null, true, true, true);
    }

    public void OnDailyActivyPressed()
    {
        UIManager.inst.OpenPopup("DailyActivy/DailyActiviesPopup", null);
    }

    /// <summary>
    /// The wall (crack or fire tapped): selects the walls and shows their defense.
    /// </summary>
    public void OnWallDefensePressed()
    {
        BuildingController walls = GetBuildingByType("walls");
        if (walls != null)
        {
            walls.SelectBuilding();
        }
        UIManager.inst.OpenDlg("BuildingInfo/WallBuildingInfoDlg", null, true, true, true);
    }

    #endregion

    #region moving and demolishing

    /// <summary>
    /// The building whose move button was pressed: the next building of its zone tapped trades
    /// plots with it.
    /// </summary>
    private BuildingController _moving;

    /// <summary>
    /// An idle building's move button (CanMove, off the fixed plots) and, where its config row lets
    /// it be demolished (CanDeconstruct, "destroyed"), its demolish button.
    /// </summary>
    private void AddMoveButtons(BuildingController controller, List<CityCircleBtnPara> buttons)
    {
        CityManager.BuildingItem item = controller.mBuildingItem;
        BuildingInfo info = ConfigManager.inst.DB_Building.GetData(item.mType, item.mLevel);
        if (info == null || controller.IsBuilding() || controller.IsTraining())
        {
            return;
        }
        if (controller.CanMove && info.City_Zone != BuildingInfo.CITY_ZONE_FIXED)
        {
            buttons.Add(new CityCircleBtnPara(AtlasType.Gui_2, "icon_building_move", "id_move", new EventDelegate(OnMoveBtnPressed), true));
        }
        if (controller.CanDeconstruct && info.Destrotyed == 1)
        {
            buttons.Add(new CityCircleBtnPara(AtlasType.Gui_2, "icon_building_deconstruct", "id_uppercase_deconstruct", new EventDelegate(OnDeconstructBtnPressed), true));
        }
    }

    public void OnMoveBtnPressed()
    {
        _moving = BuildingController.mSelectedBuildingController;
    }

    /// <summary>
    /// A building tapped while one is being moved: one of the same zone trades plots with it
    /// (BuildingController.SwapBuilding); any other tap ends the move.
    /// </summary>
    private bool MoveInto(BuildingController target)
    {
        BuildingController moving = _moving;
        _moving = null;
        if (moving == null || moving == target || moving.mBuildingItem == null || Zone(moving) != Zone(target))
        {
            return false;
        }
        BuildingController.UnselectBuilding();
        moving.SwapBuilding(target);
        return true;
    }

    private static string Zone(BuildingController controller)
    {
        return ConfigManager.inst.DB_Building.GetData(controller.mBuildingItem.mType, Math.Max(1, controller.mBuildingItem.mLevel)).City_Zone;
    }

    /// <summary>
    /// The demolish button: the demolition's time and torches (DestroyConfirmPopup), then the power
    /// the building takes with it (FinalDeconstructConfirmPopup); with a torch (owned, or bought for
    /// its price) it goes at once.
    /// </summary>
    public void OnDeconstructBtnPressed()
    {
        CityManager.BuildingItem item = Selected;
        BuildingInfo info = item == null ? null : ConfigManager.inst.DB_Building.GetData(item.mType, item.mLevel);
        if (info == null)
        {
            return;
        }
        long buildingId = item.mID;
        Action<bool> demolish = instant => CityManager.inst.DeconstructBuilding(buildingId, instant);
        UIManager.inst.OpenPopup("DestroyConfirmPopup", new DestroyConfirmPopup.Parameter
        {
            info = info,
            normalConfirm = () => ConfirmDeconstruct(info, false, demolish),
            instanceConfirm = () => ConfirmDeconstruct(info, true, demolish),
        });
    }

    private static void ConfirmDeconstruct(BuildingInfo info, bool instant, Action<bool> demolish)
    {
        UIManager.inst.OpenPopup("FinalDeconstructConfirmPopup", new FinalDeconstructConfirmPopup.Parameter
        {
            pinfo = info,
            bInstant = instant,
            instanceConfirm = demolish,
        });
    }

    #endregion

    #region popups at start

    /// <summary>
    /// Starts the new-player tutorial where the player has not finished it, else the tutorial of a
    /// building whose level has one the player has not finished.
    /// </summary>
    public void CheckTutorial()
    {
        if (!TutorialManager.Instance.CheckTutorialIsFinish())
        {
            if (!TutorialManager.Instance.IsRunning)
            {
                NewTutorial.Instance.InitTutorial(TutorialManager.MAIN_TUTORIAL);
                NewTutorial.Instance.LoadTutorialData(NewTutorial.Instance.GetRecordPoint(TutorialManager.MAIN_TUTORIAL));
            }
            return;
        }
        foreach (BuildingController controller in _controllers.Values)
        {
            if (TutorialManager.Instance.IsRunning)
            {
                return;
            }
            NewTutorial.Instance.CheckTrigger(controller);
        }
    }

    /// <summary>
    /// The daily sign-in popup, once per server day.
    /// </summary>
    public void OpenSignInPopUp()
    {
        int day = NetServerTime.inst.ServerTimestamp / 86400;
        if (PlayerPrefsEx.GetIntByUid("sign_popup_day", -1) == day)
        {
            return;
        }
        PlayerPrefsEx.SetIntByUid("sign_popup_day", day);
        OnSignPressed();
    }

    /// <summary>
    /// The level-up popup of the next lord level the player has not been shown; closing it asks for
    /// the one after.
    /// </summary>
    public void OpenLordLevelUpPopUp()
    {
        HeroData hero = PlayerData.inst.heroData;
        if (hero == null)
        {
            return;
        }
        StatsData notified = DBManager.inst.DB_Stats.Get("last_notify_level");
        long lastLevel = notified != null ? notified.count : hero.level;
        if (notified == null || hero.level <= lastLevel)
        {
            return;
        }
        UIManager.inst.OpenPopup("LordLevelUp", new LordLevelUp.Parameter { level = (int)(lastLevel + 1) });
    }

    #endregion

    /// <summary>
    /// Sends the collected resource buildings in one "City:collectResource".
    /// </summary>
    private void SendCollections()
    {
        if (CollectionList.Count == 0 || CityManager.inst == null)
        {
            return;
        }
        ArrayList ids = new ArrayList();
        for (int i = 0; i < CollectionList.Count; i++)
        {
            if (!ids.Contains(CollectionList[i]))
            {
                ids.Add(CollectionList[i]);
            }
        }
        CollectionList.Clear();
        Hashtable postData = new Hashtable();
        postData["city_id"] = CityManager.inst.GetCityID();
        postData["building_ids"] = ids;
        MessageHub.inst.GetPortByAction("City:collectResource").SendRequest(postData, null, false);
    }
}
