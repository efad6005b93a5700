// The engine's part of starting the game (the boot scene is not written): points the client's
// server-address setting at the game server stand-in, loads the boot scene, whose objects this class
// makes (the UI root with its splash screen, the sound player, the city and world cameras, the
// GameEngine object with its request manager, the opening cinematic's manager, the BootLoader that
// runs the loading steps up to GameEngine.StartGame), and steps the frame loop until the game is in
// city mode or the time limit passes. A restart of the game (GameEngine.RestartGame loads the boot
// scene again) gets the same objects anew.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using GameServerStandIn;
using RubyDLL;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GamePlayer
{
    public sealed class BootOptions
    {
        /// <summary>API address of a running server stand-in ("http://127.0.0.1:port/api/"); null or empty: one is started in this process.</summary>
        public string ServerUrl;

        /// <summary>Port of the server started in this process (0: any free port).</summary>
        public int Port;

        /// <summary>Seed of the server started in this process (null: seed.json beside the program).</summary>
        public string SeedPath;

        public TimeSpan TimeLimit = TimeSpan.FromSeconds(120);

        public TextWriter Log = Console.Out;
    }

    public sealed class BootResult
    {
        public bool ReachedCity;
        public GameEngine.GameMode Mode;
        public readonly List<SplashDataConfig.Phase> Phases = new List<SplashDataConfig.Phase>();
        public int Frames;
        public string ServerUrl;
    }

    public static class Boot
    {
        public const string BootScene = "BootScene";

        /// <summary>The path whose prefab carries the boot scene's splash screen.</summary>
        public const string SplashPrefab = "Prefab/UI/SplashScreen";

        /// <summary>The language of the device the player stands for. NetApi ignores the server-address
        /// setting on devices set to a CN or RU language, so the device is set to this one.</summary>
        public const string DeviceLanguage = "en-US";

        /// <summary>The boot scene's builder of the last Run, kept for restarts of the game.</summary>
        private static UnityEngine.Events.UnityAction<Scene, LoadSceneMode> s_bootSceneBuilder;

        public static BootResult Run(BootOptions options)
        {
            BootResult result = new BootResult();
            TextWriter log = options.Log ?? TextWriter.Null;
            GameServer server = null;
            CultureInfo uiCulture = CultureInfo.CurrentUICulture;
            CultureInfo defaultUiCulture = CultureInfo.DefaultThreadCurrentUICulture;
            bool running = true;
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onSceneLoaded = (scene, mode) =>
            {
                if (scene.name == BootScene)
                {
                    BuildBootScene(phase =>
                    {
                        if (running)
                        {
                            result.Phases.Add(phase);
                        }
                        log.WriteLine("[player] phase {0}", phase);
                    });
                }
            };
            try
            {
                string url = options.ServerUrl;
                if (string.IsNullOrEmpty(url))
                {
                    server = string.IsNullOrEmpty(options.SeedPath) ? new GameServer() : new GameServer(options.SeedPath);
                    server.Start(options.Port);
                    url = server.ApiUrl;
                    log.WriteLine("[player] game server stand-in started at {0}", url);
                }
                result.ServerUrl = url;

                CultureInfo device = CultureInfo.GetCultureInfo(DeviceLanguage);
                CultureInfo.DefaultThreadCurrentUICulture = device;
                CultureInfo.CurrentUICulture = device;

                // The client's server-address setting: the server switch list NetApi reads (one address).
                PlayerPrefsEx.SetString(NetApi.SERVER_IP, url);
                PlayerPrefsEx.Save();
                NetApi.DefaultServerURL = url;
                log.WriteLine("[player] server address {0}", url);

                // The channel SDK's Java side, as installed on the device.
                AndroidJavaHost.Register(TorlaZoFacade.ClassName, TorlaZoFacade.CallStatic);

                // The first scene holds only the loader of the boot scene. The boot scene is built
                // on every load of it, also after Run returns (a restart of the game in this
                // process), until the next Run takes over.
                if (s_bootSceneBuilder != null)
                {
                    SceneManager.sceneLoaded -= s_bootSceneBuilder;
                }
                s_bootSceneBuilder = onSceneLoaded;
                SceneManager.sceneLoaded += onSceneLoaded;
                new GameObject("SceneAutoLoader").AddComponent<SceneAutoLoader>().sceneName = BootScene;

                Stopwatch clock = Stopwatch.StartNew();
                while (true)
                {
                    if (CityReached())
                    {
                        result.ReachedCity = true;
                        break;
                    }
                    if (EngineHost.QuitRequested)
                    {
                        log.WriteLine("[player] the game quit");
                        break;
                    }
                    if (clock.Elapsed > options.TimeLimit)
                    {
                        log.WriteLine("[player] time limit of {0} s passed", options.TimeLimit.TotalSeconds);
                        break;
                    }
                    EngineHost.Step();
                    result.Frames++;
                    // Leaves the machine to the network calls the frame waits on.
                    Thread.Sleep(1);
                }
                result.Mode = GameEngine.IsAvailable ? GameEngine.Instance.CurrentGameMode : GameEngine.GameMode.InitMode;
                log.WriteLine("[player] game mode {0}{1} after {2} frames", result.Mode, GameEngine.IsReady() ? " (ready)" : string.Empty, result.Frames);
                return result;
            }
            finally
            {
                running = false;
                CultureInfo.CurrentUICulture = uiCulture;
                CultureInfo.DefaultThreadCurrentUICulture = defaultUiCulture;
                if (server != null)
                {
                    server.Dispose();
                }
            }
        }

        /// <summary>The city is shown and the game has taken over (GameEngine.InitAll ran).</summary>
        private static bool CityReached()
        {
            return GameEngine.IsAvailable
                && GameEngine.Instance.CurrentGameMode == GameEngine.GameMode.CityMode
                && GameEngine.IsReady();
        }

        /// <summary>The objects of the boot scene, in the order the code needs them: the UI root
        /// before the engine (its Awake reads UIManager.inst), the loader last.</summary>
        private static void BuildBootScene(Action<SplashDataConfig.Phase> onPhase)
        {
            // The UI root makes its own cameras and layers; it lives across scene loads, until
            // GameEngine.RestartGame destroys it.
            GameObject uiRoot = new GameObject("UIManager");
            UnityEngine.Object.DontDestroyOnLoad(uiRoot);
            UIManager ui = uiRoot.AddComponent<UIManager>();
            // The finger hover detector the city's collect buttons listen to (UIManager.inst.GetComponent).
            uiRoot.AddComponent<FingerHoverDetector>();

            GameObject splash = NGUITools.AddChild(ui.ui2DCamera.gameObject, Resources.Load<GameObject>(SplashPrefab));
            ui.splashScreen = splash.GetComponent<SplashScreen>();

            // The sound player the splash and the game play through (with its music source, which loops).
            GameObject audio = new GameObject("AudioManager");
            audio.AddComponent<AudioSource>().loop = true;
            audio.AddComponent<AudioManager>();

            // The city and world cameras, which UIManager finds when first asked for. The engine
            // hides them until its managers exist and destroys them when the game restarts. The world
            // camera is an orthographic one in front of the map plane (z 0), looking at it.
            GameObject cityCamera = new GameObject("CityCamera");
            cityCamera.AddComponent<Camera>();
            cityCamera.AddComponent<DragRecognizer>();
            cityCamera.AddComponent<PinchRecognizer>();
            cityCamera.AddComponent<CityCamera>();
            GameObject tileCamera = new GameObject("TileCamera");
            tileCamera.transform.position = new Vector3(0f, 0f, -10f);
            tileCamera.AddComponent<Camera>().orthographic = true;
            tileCamera.AddComponent<TileCamera>();
            UnityEngine.Object.DontDestroyOnLoad(cityCamera);
            UnityEngine.Object.DontDestroyOnLoad(tileCamera);

            // The engine object, set up before it wakes, with the request manager beside it.
            GameObject engine = new GameObject("GameEngine");
            engine.SetActive(false);
            engine.AddComponent<GameEngine>().needDeactive = new GameObject[] { cityCamera, tileCamera };
            engine.AddComponent<RequestManager>();
            engine.SetActive(true);

            // The opening cinematic's manager, which the login and the loader find in the scene.
            new GameObject("OpeningCinematicManager").AddComponent<OpeningCinematicManager>();

            BootLoader loader = new GameObject("BootLoader").AddComponent<BootLoader>();
            loader.phaseChanged += onPhase;
        }
    }
}
