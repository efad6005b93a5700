/*
 * Runs the game's lifecycle from a persistent singleton MonoBehaviour. Awake sets up settings,
 * config, assets and layer indices. Start builds player data, chat and march systems and starts
 * managers. StartGame starts more managers, then either enters the city or hands a pending
 * clear-away code to TeleportManager. Setting CurrentGameMode tears down the old mode, raises
 * OnGameModeStarted and lets LoadScene build the next mode. RestartGame, run from Update once
 * restartGameFlag is set, disposes a long list of managers, destroys this object and reloads the
 * boot scene; log messages from any thread are queued and an exception leads to a restart request.
 */
#region Using Clauses
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;
using TinyZipLib = ICSharpCode.SharpZipLib.Zip;

using I2.Loc;
using Client;
using JetBrains.Annotations;
using System.Collections.Concurrent;
#endregion

public partial class GameEngine : MonoBehaviour
{
    /// <summary>
    /// Raised with true by the CurrentGameMode setter on each accepted change, and with false by
    /// InitAllMgrs during StartGame; handlers run while CurrentGameMode reads LoadingMode.
    /// </summary>
    public event Action<bool> OnGameModeStarted;
    
    /// <summary>
    /// Raised through GameModeReady, and also invoked directly by LoadScene once PVP or pit mode is
    /// set up.
    /// </summary>
    public event Action OnGameModeReady;

    /// <summary>
    /// Holds Time.time from the most recent resume in OnApplicationPause; it stays 0 until the
    /// first resume.
    /// </summary>
    private float _resumeTime;
    
    public float ResumeTime
    {
        get
        {
            return _resumeTime;
        }
    }
    /// <summary>
    /// 通知模块和该系统 无论什么模式 进来&&退出 都会走这里~
    /// </summary>
    /// <param name="clear">If set to <c>true</c> clear.</param>
    private void GameModeStarted(bool clear = true)
    {
        if (OnGameModeStarted != null)
        {
            OnGameModeStarted(clear);
        }
    }


    public void GameModeReady()
    {
        if (OnGameModeReady != null)
        {
            OnGameModeReady();
        }
    }

    /// <summary>
    /// 客户端事件
    /// </summary>

    private Events _events = new Events();

    public Events events
    {
      get
      {
        return _events;
      }
    }


    /// <summary>
    /// Always true, so OnLogoScreenHidden always creates a ChatManager.
    /// </summary>
    public bool ChatEnabled
    {
        get
        {
            return true;
        }
    }

    private PlayerData _playerData;
    public PlayerData PlayerData { get { return _playerData; } }

    private UI.UIManager _uiManager;    
    public UI.UIManager UIManager { get { return _uiManager; } }
    
    private Chat.ChatManager _chatManager;
    public Chat.ChatManager ChatManager { get { return _chatManager; } }
    
    private March.MarchSystem _marchSystem;
    public March.MarchSystem marchSystem { get { return _marchSystem; } }

    /// <summary>
    /// Set in Awake by the first engine and cleared in RestartGame; IsAvailable reports whether it
    /// is set.
    /// </summary>
    private static GameEngine _instance = null;
    public static GameEngine Instance
    {
        get
        {
            return _instance;
        }
    }

    public static bool IsAvailable { get { return _instance != null; } }

    /// <summary>
    /// Set only by OnApplicationQuit and reset to false by RestartGame.
    /// </summary>
    private static bool _shuttingDown = false;
    public static bool IsShuttingDown { get { return _shuttingDown; } }

    public const string CityScene = "CityView";
    public const string CampaignScene = "CampaignMap";
    public const string KingdomScene = "KingdomMap";
    public const string WorldScene = "WorldMap";
    public const string ForceStartSceneField = "ForceStartScene";
    public const string RaceMode = "RaceMode";
    public const string bgPath = "Prefab/City/CityBG";

    public GameObject[] needDeactive;

    /// <summary>
    /// This and the layer fields below are filled by name in Awake and hold 0 before that;
    /// LayerMask.NameToLayer returns -1 for a layer name the project does not define.
    /// </summary>
    private int _defaultLayer;
    public int DefaultLayer { get { return _defaultLayer; } }

    private int _transparentFXLayer;
    public int TransparentFXLayer { get { return _transparentFXLayer; } }

    private int _futileLayer;
    public int FutileLayer { get { return _futileLayer; } }

    private int _uiLayer;
    public int UILayer { get { return _uiLayer; } }

    private int _popupLayer;
    public int PopupLayer { get { return _popupLayer; } }

    private int _ui3DLayer;
    public int UI3DLayer { get { return _ui3DLayer; } }

    private int _actorLayer;
    public int ActorLayer { get { return _actorLayer; } }

    private int _pvpUILayer;

    public int PVPUILayer
    {
        get
        {
            return _pvpUILayer;
        }
    }

    private int _tutorialLayer;

    public int TutorialLayer { get { return _tutorialLayer; } }

    private int _buildingMoveLayer;

    public int BuildingMoveLayer { get { return _buildingMoveLayer; } }
    
    private int _tileLayer;
    public int TileLayer { get { return _tileLayer; } }

    /// <summary>
    /// Static, so it outlives a destroyed engine. InitAll and StartGame's teleport branches set it;
    /// RestartGame and OnApplicationQuit clear it. It gates Update's game handling, FixedUpdate,
    /// the pause notifications and QuitGame.
    /// </summary>
    private static bool _initialized = false;
    public static bool IsReady()
    {
        return _initialized;
    }

    [DevSetting("Delete player on start")]
    public static bool devDeletePlayerOnStart = false;

    #region Init
    public TextAsset iconLookupTable;

    public TextAsset nameLookupTable;

    public bool resourceLoadOK = false;
    [HideInInspector]
    public bool canStartGame = false;

    public int logLevel = 4;
    public string logFilter;


    //计数器，主要用于 区分第一次进游戏 还是 游戏内重启
    public static int GameLoopCount = 0;

    /// <summary>
    /// The scale we want for both pve and pvp tile map
    /// </summary>
    [Tooltip("The scale we want for both pve and pvp tile map")]
    public float tileMapScale = 0.01f;
    /// <summary>
    /// The up vector angle we want for both pve and pvp tile map
    /// </summary>
    [Tooltip("The up vector angle we want for both pve and pvp tile map")]
    public Vector3 tileMapUpAngle = new Vector3(-30, 0, 0);
    /// <summary>
    /// Computed once in Awake by rotating Vector3.up by tileMapUpAngle; with the default (-30, 0,
    /// 0) it is about (0, 0.866, -0.5), the up axis tipped 30 degrees about X.
    /// </summary>
    private Vector3 _tileMapUp;
    public Vector3 TileMapUp
    {
        get
        {
            return _tileMapUp;
        }
    }

    public float iTweenValue
    {
        get;
        set;
    }

    /// <summary>
    /// Stores each value it receives, so iTweenValue always holds the latest one.
    /// </summary>
    public void iTweenUpdateValueToHandler(float value)
    {
        iTweenValue = value;
    }

    /// <summary>
    /// The character scale we want for both pve and pvp tile map
    /// </summary>
    [Tooltip("The character scale we want for both pve and pvp tile map")]
    public Vector3 tileCharacterScale = new Vector3(80, 80, 80);

    /// <summary>
    /// Starts in InitMode; LoadingMode only appears inside the setter, between teardown and
    /// LoadScene.
    /// </summary>
    private GameMode _gameMode = GameEngine.GameMode.InitMode;
    public GameMode CurrentGameMode
    {
        get { return _gameMode; }
        // A repeated value is ignored, and so is any set while in LoadingMode, including sets made
        // from OnGameModeStarted handlers. Otherwise the current mode is torn down and coroutines
        // are stopped before LoadScene starts new ones. That stop also cancels a pending
        // DelayToInvoke. Example: CityMode to PVPMode hides the citadel, clears the prefab cache
        // and spawn requests, raises OnGameModeStarted(true) and sets up the PVP map.
        set
        {
            if (_gameMode != value && _gameMode != GameMode.LoadingMode)
            {
                switch (_gameMode)
                {
                    // Leaving InitMode only switches off the city and tile cameras.
                    case GameMode.InitMode:
                        UI.UIManager.inst.cityCamera.gameObject.SetActive(false);
                        UI.UIManager.inst.tileCamera.gameObject.SetActive(false);
                        break;

                    case GameMode.CityMode:
                        CitadelSystem.inst.Hide();
                        PrefabManagerEx.Instance.ClearCache();
                        PrefabManagerEx.Instance.CancelAllSpawnRequests();

                        AssetManager.Instance.PrintContent();
                        break;

                    // Pit and PVP teardown differ only in which map data is disposed; both hide
                    // the shared PVPSystem, call ClearThirdPartMarch and exit the march scene.
                    case GameMode.PitMode:
                        PitMapData.MapData.Dispose(true);
                        PVPSystem.Instance.Hide();
                        DB.DBManager.inst.DB_March.ClearThirdPartMarch();
                        _marchSystem.ExitScene();
                        PrefabManagerEx.Instance.ClearCache();
                        PrefabManagerEx.Instance.CancelAllSpawnRequests();

                        AssetManager.Instance.PrintContent();
                        break;

                    case GameMode.PVPMode:
                        PVPMapData.MapData.Dispose(true);
                        PVPSystem.Instance.Hide();
                        DB.DBManager.inst.DB_March.ClearThirdPartMarch();
                        _marchSystem.ExitScene();
                        PrefabManagerEx.Instance.ClearCache();
                        PrefabManagerEx.Instance.CancelAllSpawnRequests();

                        AssetManager.Instance.PrintContent();
                        break;
                    case GameMode.DragonKnight:
                        DragonKnightSystem.Instance.Hide();
                        DragonKnightSystem.Instance.Shutdown();
                        PrefabManagerEx.Instance.ClearCache();
                        PrefabManagerEx.Instance.CancelAllSpawnRequests();
                        AssetManager.Instance.PrintContent();
                        break;
                    case GameMode.MerlinTowerMode:
                        MerlinTowerFacade.OnExit();
                        PrefabManagerEx.Instance.ClearCache();
                        PrefabManagerEx.Instance.CancelAllSpawnRequests();
                        AssetManager.Instance.PrintContent();
                        break;
                }

                // Marked before StopAllCoroutines and the event, so a nested set is dropped by the
                // guard above; LoadScene then stores the new mode.
                _gameMode = GameMode.LoadingMode;
                this.StopAllCoroutines();
                this.GameModeStarted();
                LoadScene(value);
            }
        }
    }

    /// <summary>
    /// LoadingMode is never passed to LoadScene; it only blocks the setter while a switch is in
    /// progress.
    /// </summary>
    public enum GameMode
    {
        InitMode = 0,
        LoadingMode,
        CityMode,
        DragonKnight,
        PVPMode,
        PitMode,
        MerlinTowerMode
    }

    public enum LoadMode
    {
        Lite,
        Deep
    }

    /// <summary>
    /// Static, so it survives the engine being destroyed. It is Deep on the first launch and Lite
    /// once InitAll finishes, or whatever MarkRestartGame passes. RestartGame reads it to decide
    /// whether to also clear encryption, config, version and cache data.
    /// </summary>
    public static LoadMode ReloadMode { get; set; }
    #endregion

    #region Loop

    private void Awake()
    {
        Language.Instance.Initialize();

        D.Level = logLevel;
        D.Filter = logFilter;

        // A second engine destroys its own GameObject and leaves Awake, so only the first one
        // becomes _instance; the lines above still run for the duplicate.
        if (_instance != null && _instance != this)
        {
            D.error("There is should be only one GameEngine object");
            GameObject.Destroy(this.gameObject);
            return;
        }
        _instance = this;

        //统计 GAME 启动次数
        if (GameLoopCount == 0)
        {
            // Runs only for the first engine in the process, because GameLoopCount is static. It
            // forces a Deep reload mode and initializes the SDK, or logs an error if the SDK
            // already reports itself initialized.
            ReloadMode = GameEngine.LoadMode.Deep;
            if (TorlaZoSdkManager.Instance.Inited)
            {
                D.error("TorlaZo try init not in the game launch period");
            }
            else
            {
                TorlaZoSdkManager.Instance.CallInit();
            }
        }
        // Counted after the check, so the first engine sees 0 and later engines in the same
        // process see 1 or more.
        GameLoopCount++;

        if (BlackCamera.Instance != null)
        {
            BlackCamera.Instance.SetActive(false);
        }

        //always activate game
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        PlatformAdaptor.NotifyApplicationStart();
        
        FingerGestures.GlobalTouchFilter = NGUITouchFilter;

        _tileMapUp = Quaternion.Euler(tileMapUpAngle) * Vector3.up;
        SqliteDatabase.Setup();
        SettingManager.Instance.Init();
        ConfigManager.inst.Init();
        
        AssetManager.Instance.Init();
        PerformanceConfiguration.Instance.InitializeDefault();
        
        // These objects stay hidden until OnLogoScreenHidden reactivates them after the managers
        // exist; null entries are skipped.
        for (int i = 0; i < needDeactive.Length; ++i)
        {
            if (needDeactive[i] != null)
            {
                needDeactive[i].SetActive(false);
            }
        }
        _defaultLayer = LayerMask.NameToLayer("Default");
        _transparentFXLayer = LayerMask.NameToLayer("TransparentFX");
        _futileLayer = LayerMask.NameToLayer("Futile1");
        _uiLayer = LayerMask.NameToLayer("NGUI");
        _popupLayer = LayerMask.NameToLayer("Overlay");
        _ui3DLayer = LayerMask.NameToLayer("UI3D");
        _actorLayer = LayerMask.NameToLayer("Actor");
        _tileLayer = LayerMask.NameToLayer("Tile");
        _pvpUILayer = LayerMask.NameToLayer("PVPUI");
        _tutorialLayer = LayerMask.NameToLayer("Tutorial");
        _buildingMoveLayer = LayerMask.NameToLayer("BuildingMove");
        _uiManager = UI.UIManager.inst;

        // Seeds the pause timestamp, so CheckRestartGame has a baseline even if a resume arrives
        // before any pause.
        m_timeEnterPause = System.DateTime.Now;
        // Keeps the engine across scene loads; RestartGame destroys it explicitly before loading
        // the boot scene.
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// 1280x720 <768
    /// </summary>
    /// <returns></returns>
    private IEnumerator OnLogoHidded()
    {
        AdjustResolution();

        // Waits one frame after the resolution change, then shows the full-screen grey overlay for
        // 0.1 seconds before running the same setup as Start.
        yield return null;

        UI.UIManager.inst.fullScreenGrey.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        UI.UIManager.inst.fullScreenGrey.SetActive(false);

        OnLogoScreenHidden();
        RegisterConstructor();
    }

    public void Start()
    {
        // Runs the manager setup directly, without OnLogoHidded's resolution adjustment and grey
        // flash.
        OnLogoScreenHidden();
        RegisterConstructor();
    }

    private void OnEnable()
    {
        // Unity may call the threaded log callback from any thread, so LogHandle only enqueues and
        // Update handles the message on the main thread; OnDisable removes both handlers so a
        // disabled engine stops receiving them.
        Application.logMessageReceivedThreaded += LogHandle;
        AppDomain.CurrentDomain.UnhandledException += OnHandleUnresolvedException;
    }

    private void OnDisable()
    {
        AppDomain.CurrentDomain.UnhandledException -= OnHandleUnresolvedException;
        Application.logMessageReceivedThreaded -= LogHandle;
    }
    
    private void OnLogoScreenHidden()
    {
        NetWorkDetector.Instance.Init();
        TaskManager.Instance.Initialize();

        if (ChatEnabled)
        {
            _chatManager = new Chat.ChatManager();
        }

        this._marchSystem = new March.MarchSystem();

        // The player data is built and initialized here; StartGame later reads
        // PlayerData.inst.playerCityData.
        _playerData = new PlayerData();
        _playerData.Init();
        this.gameObject.GetComponent<RequestManager>();
        LoaderManager.inst.Init();
        Preloader.inst.Init();
        MessageHub.inst.Init();
        VfxManager.Instance.Startup();
        EquipmentManager.Instance.Init();
        GemManager.Instance.Init();
        DragonEmblemManager.Instance.Init();
        DestinySealManager.Instance.Init();
        ServerRelocationManager.Instance.Init();
        // Reactivated only after every manager above has been initialized, undoing the hiding done
        // in Awake.
        for (int i = 0; i < needDeactive.Length; ++i)
        {
            if (needDeactive[i] != null)
            {
                needDeactive[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Resolution how to calculator
    /// Adjusts the resolution.
    /// </summary>
    void AdjustResolution()
    {
        // Only devices rated below 2000 with screens taller than 720 pixels are rescaled. The
        // smaller scale factor is applied to both axes, keeping the aspect ratio. Example:
        // 2340x1080 gives 0.667 against 0.547, so the else branch sets 1280x590; 1600x1080 gives
        // 0.667 against 0.8, so the first branch sets 1066x720.
        int perf = PerformanceConfiguration.Instance.Rating;

        // If score is less than 2K OR display less than 720p then swith to 720 &&  width To 1280
        if (perf < 2000 && UnityEngine.Screen.height > 720)
        {
            //NGUI画布720 所以最低也要 720的高度
            float heightScale = 720f / UnityEngine.Screen.height;
            //画布的宽度 1280 所以最低要 1280的宽度
            float widthScale = 1280f / UnityEngine.Screen.width;
            if (heightScale < widthScale)
            {
                //用宽度缩放 直接设定上面的为最低
                int w = UnityEngine.Screen.width;
                int h = 720;
                int width = (int)(w * heightScale);
                UnityEngine.Screen.SetResolution(width, h, true);
            }
            else
            {
                //用高度缩放 反着来
                int width = 1280;
                int h = UnityEngine.Screen.height;
                int height = (int)(h * widthScale);
                UnityEngine.Screen.SetResolution(width, height, true);
            }

            // The grey overlay is hidden only when the resolution was changed.
            UI.UIManager.inst.fullScreenGrey.SetActive(false);
        }
    }

    public void StartGame()
    {
        D.warn("<color=yellow>START GAME</color>");

		PlatformAdaptor.NotifyGameStart();

        // Managers are initialized before the clear-away check; InitAllMgrs also raises
        // OnGameModeStarted(false).
        InitAllMgrs();
        
        // For codes 4, 5, 6, 7, 9 and 10, _initialized is set and a TeleportManager call runs
        // instead of entering the city; code 4 passes the stored city location. Any other code, or
        // no pending trigger, switches to CityMode, where InitAll sets _initialized later.
        if (PlayerData.inst.playerCityData.triggerClearAway)
        {
            long clearAway = PlayerData.inst.playerCityData.clearAway;

            switch (clearAway)
            {
                case 4:
                    _initialized = true;
                    TeleportManager.Instance.OnKingdomTeleport(TeleportMode.WORLD_TELEPORT,PlayerData.inst.playerCityData.cityLocation,false);
                break;

                case 7:
                    _initialized = true;
                    TeleportManager.Instance.RequestTeleport_FirstEnterPit(TeleportMode.ENTER_PIT_TELEPORT);
                break;
                    
                case 5:
                    _initialized = true;
                    TeleportManager.Instance.EnterPit(TeleportMode.ENTER_PIT_TELEPORT);
                    break;

                case 6:
                    _initialized = true;
                    TeleportManager.Instance.LeavePit(TeleportMode.LEAVE_PIT_TELEPORT);
                    break;

                case 9:
                    _initialized = true;
                    TeleportManager.Instance.EnterAC(TeleportMode.ALLIANCE_WAR_TELEPORT);
                break;

                case 10:
                    _initialized = true;
                    TeleportManager.Instance.LeaveAC(TeleportMode.ALLIANCE_WAR_BACK_TELEPORT);
                break;

                default:
                    CurrentGameMode = GameMode.CityMode;
                    break;
            }
        }
        else
        {
            CurrentGameMode = GameMode.CityMode;
        }
    }

    /// <summary>
    /// 初始化所有管理器
    /// </summary>
    private void InitAllMgrs()
    {
        UI.UIManager.inst.Init();
        PopupSearchCoordinates.Init();
        AllianceManager.Instance.Initialize();
        TeleportManager.Instance.Initialize();
		NotificationManager.Instance.Initialize();
        ResearchManager.inst.Init();
        ItemBag.Instance.Initialize();
        WatchtowerUtilities.Init();
        AllianceTreasuryCountManager.Instance.Init();
        // Passes false, unlike the mode-change path, which passes true.
        this.GameModeStarted(false);
    }

    /// <summary>
    /// 将参与游戏过程的对象【非城建】管理类 都给他们Init初始化一次，红点管理机制 刷新什么都在里面
    /// 初始化 管理类 网络连接啥的
    /// </summary>
    private void InitAll()
    {
        // Reached after the city preload and a 0.2 second delay. It loads the city, marks the game
        // initialized and switches ReloadMode to Lite, so later restarts clear less unless
        // MarkRestartGame asks for Deep.
        BuildQueueManager.Instance.Init();

        this.LoadCity();
        _initialized = true;
        ReloadMode = GameEngine.LoadMode.Lite;
        // The flag is consumed once: it is cleared before the dialog opens, so the next InitAll
        // does not reopen it.
        if (MerlinTowerPayload.Instance.Reset)
        {
            MerlinTowerPayload.Instance.Reset = false;
            UI.UIManager.inst.OpenDlg("MerlinTower/MerlinTowerDlg");
        }
    }

    public string GetBuildTarget()
    {
        // Returns the fixed string "Android" whatever platform is actually running.
        return "Android";
    }
    
    /// <summary>
    /// Stops the all animations in the scene.
    /// </summary>
    /// <remarks>Stop ALL animations in the scene. Some scenes have camera movements that need to be stopped so they don't give nasty glitches.</remarks>
    protected void StopAllAnimationsInTheScene()
    {
        // FindObjectsOfType returns only components on active objects, so animations on inactive
        // objects are left as they are.
        Animation[] animations = FindObjectsOfType<Animation>();
        foreach (Animation animation in animations)
        {
            animation.Stop();
        }
        Animator[] animators = FindObjectsOfType<Animator>();
        foreach (Animator animator in animators)
        {
            animator.Stop();
        }
    }

    /// <summary>
    /// DISPOSE到所有管理类，销毁所有UIManager的管理器，销毁这本类，从BootLoader开始冷启动
    /// </summary>
    public void RestartGame()
    {
        LoginErrDialog.LoginErrLog("RestartGame");
        
        // Cleared first so Update and FixedUpdate stop game work while teardown runs; the time
        // scale goes back to normal.
        _initialized = false;
        Time.timeScale = 1f;

        if (!Application.isEditor)
        {
            NetWorkDetector.Instance.SaveRUMData("GameRestart","EmptyURL","200",0,0,0);
        }

        GooglePlayGameManager.Instance.IgnoreLoginResult();

        StopAllAnimationsInTheScene();

        canStartGame = false;
        // Stops coroutines on every active MonoBehaviour, not only this one; this engine's own are
        // stopped again near the end.
        DisposeCoroutines();

        if (WorldSystem.Instance != null)
        {
            WorldSystem.Instance.ExitWorldSystem();
        }
        ActivityManager.Intance.Dispose();
        TaskManager.Instance.Dispose();
        AccountManager.Instance.Dispose();

        if (_chatManager != null)
        {
            _chatManager.Dispose();
        }

        Preloader.inst.Dispose();
        NetApi.inst.Dispose();
        PopupManager.Instance.Dispose();
        PushManager.inst.Dispose();
        RequestManager.inst.Dispose();
        JobManager.Instance.Dispose();
        Oscillator.Instance.Dispose();
        LoaderManager.inst.Dispose();
        MessageHub.inst.Dispose();
        AudioManager.Instance.Dispose();
        SkillEffectManager.Instance.StopAll();
        VfxManager.Instance.DeleteAll();
        AllianceManager.Instance.Dispose();
        TeleportManager.Instance.Dispose();
        UI.UIManager.inst.Dispose();
        ResearchManager.inst.Dispose();
        PrefabManagerEx.Instance.ClearCache();
        PrefabManagerEx.Instance.CancelAllSpawnRequests();
        CollectionUIManager.Instance.Dispose();
        EquipmentManager.Instance.Dispose();
        GemManager.Instance.Dispose();
        DragonEmblemManager.Instance.Dispose();
        DestinySealManager.Instance.Dispose();
        ServerRelocationManager.Instance.Dispose();
        CitadelSystem.inst.Hide();
        CitadelSystem.inst.Dispose(true);
        _marchSystem.Dispose();
        IAPStorePackagePayload.Instance.Dispose();
        IapRebatePayload.Instance.Dispose();
        IAPDailyRechargePackagePayload.Instance.Dispose();
        RebateByRechargePayload.Instance.Dispose();
        JackpotPayload.Instance.Dispose();
        SuperLoginPayload.Instance.Dispose();
        MutualAidPayload.Instance.Dispose();
        AnniversaryEntrancePayload.Instance.Dispose();
        KingdomBuffPayload.Instance.Dispose();
        LotteryDiyPayload.Instance.Dispose();
        MarksmanPayload.Instance.Dispose();
        WishWellPayload.Dispose();
        DicePayload.Instance.Dispose();
        TradingHallPayload.Instance.Dispose();
        AnniversaryIapPayload.Instance.Dispose();
        WishWellPayload.Dispose();
        KingdomBossPayload.Instance.Dispose();
        MerlinTrialsPayload.Instance.Dispose();
        RoulettePayload.Instance.Dispose();
        AllianceWarPayload.Instance.Dispose();
        MerlinTowerPayload.Instance.Dispose();
        PeakednessBattlePayload.Instance.Dispose();
        ItemBag.Instance.Dispose();
        WatchtowerUtilities.Dispose();
        // The database is disposed after the payloads, item bag and watchtower that read from it.
        DB.DBManager.inst.Dispose();
        SuperDefendPayload.Instance.Dispose();
        PVPMapData.MapData.ClearListeners();
        PitMapData.MapData.ClearListeners();
        PVPMapData.MapData.Dispose(false);
        PitMapData.MapData.Dispose(false);
        AnniversaryManager.Instance.Dispose();
        Anniversary2YearKingsPayload.Instance.Dispose();
        ABTestManager.Instance.Dispose();
        SwitchManager.Instance.Init(null);
        TutorialManager.Instance.Dispose();
        NewTutorial.Instance.Dispose();
        AuctionHelper.Instance.Dispose();
        ChatAndMailConstraint.Instance.Dispose();
        ValhallaPayload.Instance.Dispose();
        OfflineVerificationPayload.Instance.Dispose();
        GloryCallbackActivityPayload.Instance.Dispose();
        ChapelPayload.Instance.Dispose();
        this.StopAllCoroutines();

        for (int i = 0; i < needDeactive.Length; ++i)
        {
            // Destroyed immediately rather than at frame end, before the UIManager object and this
            // engine are queued for destruction.
            DestroyImmediate(needDeactive[i]);
        }
        GameObject.Destroy(GameObject.Find("UIManager"));

        GameObject.Destroy(this.gameObject);
        // Cleared so IsAvailable turns false before the boot scene loads.
        _instance = null;
        _shuttingDown = false;
        
        NetWorkDetector.Instance.Dispose();
        PlatformAdaptor.NotifyGameRestart();
        NotificationManager.Instance.Stop();

        // && binds tighter than ||, so the extra clearing runs for Deep, or for Lite when
        // InitUserDataState.Visited is false. Example: a pause-triggered Lite restart after that
        // state was visited keeps encryption, config, version and cache data.
        if (ReloadMode == GameEngine.LoadMode.Deep || ReloadMode == GameEngine.LoadMode.Lite && !InitUserDataState.Visited)
        {
            Encryptor.Close();
            ConfigManager.inst.ClearData();
            IllegalWordsUtils.Dispose();
            VersionManager.Instance.Dispose();

            AssetManager.Instance.ClearTempData();
            CacheManager.Instance.Dispose();
        }

        if (BlackCamera.Instance != null)
        {
            BlackCamera.Instance.SetActive(true);
        }

        if (!TorlaZoSdkManager.Instance.IsLoggedInGame)
        {
            TorlaZoSdkManager.Instance.Reset();
        }

        // The escape lock is reset so the next session starts unlocked.
        lockBack = false;

        // Replaces the current scene with BootScene; the engine was marked DontDestroyOnLoad,
        // which is why it is destroyed explicitly above.
        Application.LoadLevel("BootScene");
        LoginErrDialog.LoginErrLog("Load BootScene");
    }

    private void DisposeCoroutines()
    {
        MonoBehaviour[] objs = FindObjectsOfType<MonoBehaviour>();

        foreach (MonoBehaviour it in objs)
        {
            it.StopAllCoroutines();
        }
    }

    //具体加载 所有城建相关的
    void LoadCity()
    {
        // The citadel Show coroutine runs on this engine, so a later mode change's
        // StopAllCoroutines cancels it. When it completes, it initializes the citadel and pokes
        // the cloud with no callback.
        TeleportManager.Instance.CheckCityState();
        UI.UIManager.inst.timerHUD.Display = false;
        StartCoroutine(CitadelSystem.inst.Show(delegate ()
        {

            CitadelSystem.inst.Init();
            UI.UIManager.inst.Cloud.PokeCloud(null);

        }));

    }

    void LoadScene(GameEngine.GameMode inNewMode)
    {
        PreLoadScene();
        // Set before the switch, so CurrentGameMode inside the cases already reads the new mode;
        // the PVP/pit Setup call uses this to pick its map data.
        _gameMode = inNewMode;
        switch (_gameMode)
        {
            case GameEngine.GameMode.CityMode:

                    MapUtils.RegisterRouteMapping();
                    // If the city is already preloaded, only LoadCity runs; BuildQueueManager
                    // init, _initialized and the Lite ReloadMode come only through InitAll on the
                    // preload path.
                    if (!CitadelSystem.inst.IsPreloadFinished)
                    {
                        StartCoroutine(CitadelSystem.inst.PreloadCity(delegate() 
                        {
                            CitadelSystem.inst.InitCamera();
                            // InitAll runs about 0.2 seconds later through a coroutine on this
                            // engine, so a mode change in between cancels it.
                            DelayToInvoke(InitAll, 0.2f);
                        }));
                    }
                    else
                    {
                        LoadCity();
                    }
                break;

            case GameEngine.GameMode.PVPMode:
            case GameEngine.GameMode.PitMode:
                UI.UIManager.inst.timerHUD.Display = true;
                DB.DBManager.inst.DB_March.ClearThirdPartMarch();
                MapUtils.RegisterRouteMapping();
                // Both map data sets are initialized whichever mode is entered; Setup gets the PVP
                // map only for PVPMode and the pit map otherwise.
                PVPMapData.Initialize();
                PitMapData.Initialize();
                PVPSystem.Instance.Setup(CurrentGameMode == GameEngine.GameMode.PVPMode ? PVPMapData.MapData : PitMapData.MapData);
                PVPSystem.Instance.Show(true);
                // The abyss's counters (free returns, speed-ups, teleports) come with its map.
                PitExplorePayload.Instance.SyncAbyssInfo();
                UI.UIManager.inst.Cloud.PokeCloud(delegate() 
                {
                   UI.UIManager.inst.tileCamera.StartAutoZoom();
                    
                });

                OnGameModeReady();
                break;
            case GameEngine.GameMode.DragonKnight:
                CitadelSystem.inst.Dispose(true);               //防止黑土地多加载东西
                PVPSystem.Instance.Shutdown();
                DragonKnightSystem.Instance.Setup();
                DragonKnightSystem.Instance.Show();
                break;
            case GameEngine.GameMode.MerlinTowerMode:
                CitadelSystem.inst.Dispose(true);               //防止黑土地多加载东西
                PVPSystem.Instance.Shutdown();
                MerlinTowerFacade.OnEnter();
                UI.UIManager.inst.Cloud.PokeCloud(null);
                    break;
        }
        // Runs right after the synchronous setup above, while coroutines it started may still be
        // loading.
        PostLoadScene();
    }

    void PreLoadScene()
    {
        // Runs before _gameMode changes: it stops all skill effects and hides the timer HUD, which
        // PVP and pit mode show again.
        SkillEffectManager.Instance.StopAll(true);
        UI.UIManager.inst.timerHUD.Display = false;
    }

    void PostLoadScene()
    {
        // releasing unused asset bundles I think
        Resources.UnloadUnusedAssets();
        // Forces a full managed collection on the main thread, right after the unused-asset unload
        // is started.
        System.GC.Collect();
    }

    protected System.DateTime m_timeEnterPause;

    void CheckRestartGame(bool bPause)
    {
        if (bPause)
        {
            m_timeEnterPause = System.DateTime.Now;			
        }
        else
        {
            var dt = System.DateTime.Now - m_timeEnterPause;
            // A pause of at least m_restartTime (120 seconds by default) flags a Lite restart.
            // Example: 150 seconds paused gives 150 >= 120, so the next Update runs RestartGame;
            // after 60 seconds nothing happens.
            if(dt.TotalSeconds >= m_restartTime)
            {
                MarkRestartGame(LoadMode.Lite);
            }
        }
    }

    void OnApplicationPause(bool state)
    {
        CheckRestartGame(state);
        NetWorkDetector.Instance.OnApplicationFocus(!state);
        // state is true when pausing. Resuming records ResumeTime, restores 60 fps and stops local
        // notifications. Pausing starts notifications and calls OnLostDevice only if the game is
        // initialized and an engine exists. It then drops the frame rate to 1.
        if (!state)
        {
            _resumeTime = Time.time;
            Application.targetFrameRate = 60;
            NotificationManager.Instance.Stop();
        }
        else
        {
            if (IsReady() && IsAvailable)
            {
                NotificationManager.Instance.Start();
                UI.UIManager.inst.OnLostDevice();
            }

            Application.targetFrameRate = 1;      
        }
    }

    void OnApplicationFocus(bool state)
    {

    }

    void OnApplicationQuit()
    {
        if (PlayerData.inst != null)
        {
            PlayerData.inst.onlineFriendsManager.Logoff();
        }
        PushManager.inst.Dispose();

        // Set after logging off and disposing push, so IsShuttingDown reads true from here on;
        // RestartGame clears it.
        _shuttingDown = true;
        _initialized = false;
        PlatformAdaptor.NotifyApplicationQuit();
    }

    private bool restartGameFlag = false;
    /// <summary>
    /// Only sets a flag and the reload mode; the restart runs in the next Update, on the main
    /// thread. Defaults to Deep, while CheckRestartGame passes Lite.
    /// </summary>
    public void MarkRestartGame(GameEngine.LoadMode mode = GameEngine.LoadMode.Deep)
    {
        restartGameFlag = true;
        if (ReloadMode != mode)
        {
            ReloadMode = mode;
        }

        LoginErrDialog.LoginErrLog("MarkRestartGame");
    }

    //锁住手机的Esc
    private bool lockBack = false;
    public void LockEscape()
    {
        lockBack = true;
    }

    public void UnLockEscape()
    {
        lockBack = false;
    }
    
    /// <summary>
    /// Carries one log callback's arguments from the logging thread to Update.
    /// </summary>
    public class LogMessage
    {
        public string logstring;
        public string stacktrace;
        public LogType logtype;
    }

    /// <summary>
    /// Concurrent so LogHandle can enqueue from any thread while Update dequeues.
    /// </summary>
    private ConcurrentQueue<LogMessage> logqueue = new ConcurrentQueue<LogMessage>();

    void Update()
    {
        // At most one queued message is handled per frame, so a burst of 30 logs takes 30 frames
        // to reach LogPipeline.
        if(logqueue.Count > 0)
        {
            LogMessage msg = null;
            logqueue.TryDequeue(out msg);
            if(msg != null)
            {
                LogCallback(msg.logstring, msg.stacktrace, msg.logtype);
            }
        }

        // Before initialization, escape shows the SDK's exit dialog and returns, skipping that
        // frame's restart check.
        if (!_initialized && Input.GetKeyDown(KeyCode.Escape))
        {
            TorlaZoSdkManager.Instance.CallShowExitDialog();
            return;
        }

        // The flag is cleared before RestartGame runs so the restart is not repeated; this check
        // runs even when not initialized.
        if (restartGameFlag)
        {
            restartGameFlag = false;
            RestartGame();
        }

        if (!_initialized)
        {
            return;
        }

        // Escape is ignored while the tutorial or one of the listed popups runs, or while
        // LockEscape is in effect. Otherwise the UI manager gets it first. If nothing handles it,
        // a quit confirmation opens: cancel on the left with no callback, confirm on the right
        // calling QuitGame.
        if (Application.platform == RuntimePlatform.Android || Application.isEditor)
        {
            // Respond to " Android Cancel button"
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (TutorialManager.Instance.IsRunning
                    || RebuildPopup.IsRunning
                    || ForceBackPopup.IsRunning
                    || SendBackPopup.IsRunning)
                {
                    return;
                }

                if (lockBack)
                {
                    return;
                }

                bool handled = _uiManager.OnEscapeHandler();

                if (!handled)
                {
                    string descStr = ScriptLocalization.Get("exit_game_description");
                    string ok = ScriptLocalization.Get("exit_game_confirm_button");
                    string cancel = ScriptLocalization.Get("exit_game_cancel_button");
                    string title = ScriptLocalization.Get("exit_game_title");
                    UI.UIManager.inst.OpenPopup("DoubleButtonPopup", new DoubleButtonPopup.Parameter
                        {
                            setType = DoubleButtonPopup.SetType.Title
                            | DoubleButtonPopup.SetType.ButtonLeftText
                            | DoubleButtonPopup.SetType.ButtonRightText
                            | DoubleButtonPopup.SetType.Description
                            | DoubleButtonPopup.SetType.ButtonLeftCallback
                            | DoubleButtonPopup.SetType.ButtonRightCallback,
                            title = title,
                            leftButtonText = cancel,
                            leftButtonClickEvent = null,
                            rightButtonText = ok,
                            rightButtonClickEvent = ConfirmQuitGameCallBack,
                            description = descStr
                        });
                }
            }
        }
    }
    void ConfirmQuitGameCallBack()
    {
        QuitGame();
    }

    public void QuitGame()
    {
        // Notifications are started before quitting, as on pause, but only once the game is
        // initialized.
        if (_initialized)
        {
            NotificationManager.Instance.Start();
        }
        Application.Quit();
    }

    private void FixedUpdate()
    {
        if (!_initialized)
        {
            return;
        }
        if (GameDataManager.inst.mScriptCommands.Count > 0)
        {
            // Walks backwards so RemoveAt does not skip the next element. Each fixed step
            // decrements every CmdAction's counter and drops it at 0 or below, so a counter of 3
            // is removed on the third fixed step.
            for (int i = GameDataManager.inst.mScriptCommands.Count - 1; i >= 0; --i)
            {
                CmdAction action = GameDataManager.inst.mScriptCommands[i] as CmdAction;
                action.counter--;
                if (action.counter <= 0)
                {
                    GameDataManager.inst.mScriptCommands.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Returns true to let a gesture through; a finger or NGUI touch that cannot be found rejects
    /// the gesture.
    /// </summary>
    private bool NGUITouchFilter(int fingerIndex, Vector2 position)
    {
        FingerGestures.Finger finger = FingerGestures.GetFinger(fingerIndex);
        if (finger == null)
        {
            return false;
        }

        UICamera.MouseOrTouch touch = finger.IsTouch ? UICamera.GetTouch(fingerIndex) : UICamera.GetMouse(fingerIndex);
        if (touch == null)
        {
            return false;
        }

        // we want to forbid gestures when touching world-space UI widgets (launcher, tooltips, whatever)
        // so we only enable gestures when touching nothing (camera dragging) or the 2D UIs
        return touch.current == null                    // camera dragging
            || touch.current.GetComponent<UIRoot>() != null     // 2D UI, handled by NGUI
            || touch.current.CompareTag("ClickThrough")         // UI element that allows clicks through
            || touch.current.layer == TileLayer                 // allow click via other layer
            ;
    }
    #endregion

    [DevSetting("Chat/RTM disable")]
    public static bool devChatDisable = true;

    /// <summary>
    /// Seconds a pause must last before CheckRestartGame marks a Lite restart.
    /// </summary>
    protected float m_restartTime = 120.0f;

    public static void devDeletePlayer()
    {
        String uuid = SystemInfo.deviceUniqueIdentifier;
        string apiAddr = PlayerPrefsEx.GetString("ServerURL", "http://dev-server.example/api/");

        // Sends the reset request for the current account id to the server URL kept in
        // PlayerPrefsEx. It then polls isDone in a loop on the calling thread, logging an error
        // and returning after 3 real seconds.
        WWW www = new WWW(apiAddr + "?key=1&class=Debug&method=resetAccountByUUID&params[uuid]=" + AccountManager.Instance.AccountId);
        var startTime = Time.realtimeSinceStartup;
        while (!www.isDone)
        {
            if (Time.realtimeSinceStartup - startTime > 3.0f)
            {
                D.error("Timeout resetting player");
                return;
            }
        }
    }

    #region Media 播放视频部分

    private const string movPath = "openingcinematic.mp4";
    private const string ockey = "openingcinematic";

    public void PlayOpeningCinematic()
    {
        // Plays only while the key is absent; the key is written right after playback starts, so
        // later calls return without playing.
        if (!PlayerPrefsEx.HasKey(ockey))
        {
			var present = Handheld.PlayFullScreenMovie(movPath,
			Color.black,
				FullScreenMovieControlMode.Hidden);

            PlayerPrefsEx.SetInt(ockey, 1);
        }
    }

    #endregion

    #region OnHandleUnresolvedException

    void LogCallback(string logString, string stackTrace, LogType type)
    {
        //向上一层请求日志发送
        LogPipeline.Log(logString, stackTrace, type);
        // Every message goes to LogPipeline; exceptions also go through HandleException, which
        // asks NetWorkDetector to restart the game.
        if (type == LogType.Exception)
        {
            HandleException(logString, stackTrace);
        }
    }

    private void LogHandle(string logString, string stackTrace, LogType type)
    {
        // Runs on whatever thread logged, and only builds and enqueues the message.
        LogMessage lm = new LogMessage();
        lm.logstring = logString;
        lm.stacktrace = stackTrace;
        lm.logtype = type;
        logqueue.Enqueue(lm);
    }

    /// <summary>
    /// Encapsulate DelayToInvokeDo for save usage. 
    /// </summary>
    /// <returns>The to invoke do.</returns>
    /// <param name="action">Action.</param>
    /// <param name="delaySeconds">Delay seconds.</param>
    private IEnumerator DelayToInvokeDo(Action action, float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);
        action();
    }

    public void DelayToInvoke(Action action, float delaySeconds)
    {
        // Runs on this engine, so StopAllCoroutines in the mode setter or RestartGame cancels a
        // pending call; DelayToInvoke(InitAll, 0.2f) runs InitAll about 0.2 seconds later.
        StartCoroutine(DelayToInvokeDo(action, delaySeconds));
    }

    /// <summary>
    /// Raises the on handle unresolved exception event.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="args">Arguments.</param>
    public void OnHandleUnresolvedException(System.Object sender, UnhandledExceptionEventArgs args)
    {
        if (args == null || args.ExceptionObject == null)
        {
            return;
        }

        // The comparison is exact, so only objects whose runtime type is System.Exception
        // continue; a derived type such as InvalidOperationException returns here.
        if (args.ExceptionObject.GetType() != typeof(System.Exception))
        {
            return;
        }

        Exception ex = (Exception)args.ExceptionObject;

        // ex.Source is passed as the log text for both the pipeline and HandleException.
        LogPipeline.Log(ex.Source, ex.StackTrace, LogType.Exception);
        HandleException(ex.Source, ex.StackTrace);
    }

    public void HandleException(string log, string stack)
    {
        D.warn("HandleException~~ " + log);
        NetWorkDetector.Instance.PushClientError(log, stack);

        // Once a restart is pending, later exceptions are only reported and do not request
        // another.
        if (NetWorkDetector.Instance.WaittingRestart)
        {
            return;
        }

        //清空当前UI响应
        UIButton.current = null;
        // The RUM error is sent only when NetWorkDetector is not already ready to restart; the
        // restart is requested either way.
        if (!NetWorkDetector.Instance.IsReadyRestart())
        {
            NetWorkDetector.Instance.SendRestartGameError2RUM(
                NetWorkDetector.RestartErrorType.Other, "UnHandleException",
                log + "|" + stack);
        }
        NetWorkDetector.Instance.RestartGame(true);
    }

    public static void ClearResourceCache()
    {
        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(Application.persistentDataPath);
        // Deletes persistentDataPath recursively, including the folder itself.
        dir.Delete(true);
    }

    #endregion

    public void ReceiveLocalNotificaitonData(string jsonData)
    {
        if (string.IsNullOrEmpty(jsonData))
            return;

        string json = jsonData;
        // When an '=' is present, the text after the first '=' and before any second one is used.
        // Example: "data={...}" yields "{...}", while "k=a=b" yields "a".
        if (jsonData.Contains("="))
        {
            var split = jsonData.Split('=');
            json = split[1];
        }
        NotificationManager.Instance.OnReviceNotificationData(json);
    }

    //对IPhone 平台  注册Client 结构体的aot constructor  
    private void RegisterConstructor()
    {
        Type constructor1 = AotTypes._unused1.GetType();

        Type constructor2 = AotTypes._unused2.GetType();

        Type constructor3 = AotTypes._unused3.GetType();

        Type constructor4 = AotTypes._unused4.GetType();

        Type constructor5 = AotTypes._unused5.GetType();

        Type constructor6 = AotTypes._unused6.GetType();
    }

    private delegate void ReadBundleFunction(WWW www);

    private delegate void ReadConfigFunction(string str);
}
