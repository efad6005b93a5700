using System;
using UnityEngine;
using UI;

/// <summary>
/// The boot scene's loader: runs the loading steps one after another in the order of their
/// phases, moving the splash bar with them. The login step (LoadUserData) hands over to the
/// Preloader, which loads the extra data and then sets GameEngine.canStartGame; after the login the
/// opening cinematic has its turn, then the loader waits for the Preloader (the LoadExtraData
/// phase), runs the last steps, starts the game and hides the splash.
/// A step that cannot go on offers its own retry or restart, so the loader only waits for it.
/// </summary>
public class BootLoader : MonoBehaviour
{
    /// <summary>
    /// The phases in loading order (the order of their SplashDataConfig values).
    /// </summary>
    private static readonly SplashDataConfig.Phase[] Phases = new SplashDataConfig.Phase[]
    {
        SplashDataConfig.Phase.Init,
        SplashDataConfig.Phase.ClientVersion,
        SplashDataConfig.Phase.SetupSDK,
        SplashDataConfig.Phase.ConfigFileVersion,
        SplashDataConfig.Phase.BunldeInfoVersion,
        SplashDataConfig.Phase.LoadBundles,
        SplashDataConfig.Phase.LoadConfigFiles,
        SplashDataConfig.Phase.Prelogin,
        SplashDataConfig.Phase.LoadUserData,
        SplashDataConfig.Phase.ConnectRTM,
        SplashDataConfig.Phase.LoadExtraData,
        SplashDataConfig.Phase.LoadPreUI,
        SplashDataConfig.Phase.PreOpenUpdate,
    };

    private int _index = -1;
    private LoadBaseState _state;
    private bool _stateFinished;
    private bool _gameStarted;
    private bool _cinematicStarted;
    private bool _cinematicEnded;

    /// <summary>
    /// Raised when a phase begins.
    /// </summary>
    public event Action<SplashDataConfig.Phase> phaseChanged;

    public SplashDataConfig.Phase CurrentPhase { get; private set; }

    public bool GameStarted
    {
        get { return _gameStarted; }
    }

    /// <summary>
    /// The steps begin in the first Update, after the boot scene's objects (the engine among
    /// them) have all run Start.
    /// </summary>
    private void Update()
    {
        if (_gameStarted || !GameEngine.IsAvailable)
        {
            return;
        }
        if (_index < 0)
        {
            Begin();
            return;
        }
        if (Phases[_index] == SplashDataConfig.Phase.LoadExtraData)
        {
            if (GameEngine.Instance.canStartGame)
            {
                Next();
            }
            return;
        }
        if (_stateFinished)
        {
            if (Phases[_index] == SplashDataConfig.Phase.LoadUserData && !_cinematicEnded)
            {
                if (!_cinematicStarted)
                {
                    PlayOpeningCinematic();
                }
                return;
            }
            Next();
        }
    }

    /// <summary>
    /// After the login, the opening cinematic of the scene plays where the server chose it for the
    /// player and the device has not shown it; the loading goes on once it ends.
    /// </summary>
    private void PlayOpeningCinematic()
    {
        _cinematicStarted = true;
        OpeningCinematicManager cinematic = OpeningCinematicManager.Instance;
        cinematic.onOpeningCinematicTerminate = () => _cinematicEnded = true;
        cinematic.Startup();
    }

    private void Begin()
    {
        SplashDataConfig.Init();
        SplashScreen splash = UIManager.inst.splashScreen;
        if (splash != null)
        {
            splash.Show();
            splash.SetVersion();
            splash.SetValue(SplashDataConfig.GetValue(SplashDataConfig.Phase.First));
            splash.SetMessage(SplashDataConfig.GetTipFromPhaseKey(SplashDataConfig.Phase.First));
        }
        Next();
    }

    private void Next()
    {
        DisposeState();
        _index++;
        if (_index >= Phases.Length)
        {
            StartGame();
            return;
        }
        SplashDataConfig.Phase phase = Phases[_index];
        SetPhase(phase);
        if (phase == SplashDataConfig.Phase.LoadExtraData)
        {
            // The Preloader runs this step once the login data is in.
            if (UIManager.inst.splashScreen != null)
            {
                UIManager.inst.splashScreen.SetValue(SplashDataConfig.GetValue(phase));
            }
            return;
        }
        _state = CreateState(phase, _index);
        _state.finishedEvent += OnStateFinished;
        _state.Start();
    }

    private LoadBaseState CreateState(SplashDataConfig.Phase phase, int step)
    {
        switch (phase)
        {
            case SplashDataConfig.Phase.Init:
                return new InitState(step);
            case SplashDataConfig.Phase.ClientVersion:
                return new ClientVersionState(step);
            case SplashDataConfig.Phase.SetupSDK:
                return new SetupSDKState(step);
            case SplashDataConfig.Phase.ConfigFileVersion:
                return new ConfigFileVersionState(step);
            case SplashDataConfig.Phase.BunldeInfoVersion:
                return new BundleInfoVersionState(step);
            case SplashDataConfig.Phase.LoadBundles:
                return new LoadBundlesState(step);
            case SplashDataConfig.Phase.LoadConfigFiles:
                return new LoadConfigFilesState(step);
            case SplashDataConfig.Phase.Prelogin:
                return new PreloginState(step);
            case SplashDataConfig.Phase.LoadUserData:
                return new InitUserDataState(step);
            case SplashDataConfig.Phase.ConnectRTM:
                return new ConnectRTMState(step);
            case SplashDataConfig.Phase.LoadPreUI:
                return new LoadPreUIState(step);
            case SplashDataConfig.Phase.PreOpenUpdate:
                return new PreOpenUpdateState(step);
        }
        throw new ArgumentException("no loading step for the phase " + phase);
    }

    /// <summary>
    /// The next step starts in the next frame, outside the finishing step's own call.
    /// </summary>
    private void OnStateFinished(LoadBaseState state)
    {
        if (state != _state)
        {
            return;
        }
        D.Log("[BootLoader] {0} finished", state.Key);
        if (state is InitUserDataState)
        {
            // Logged into the game: a restart from now on keeps the channel account.
            TorlaZoSdkManager.Instance.IsLoggedInGame = true;
        }
        _stateFinished = true;
    }

    private void SetPhase(SplashDataConfig.Phase phase)
    {
        CurrentPhase = phase;
        D.Log("[BootLoader] phase {0}", phase);
        if (phaseChanged != null)
        {
            phaseChanged(phase);
        }
    }

    private void StartGame()
    {
        _gameStarted = true;
        D.Log("[BootLoader] start game");
        GameEngine.Instance.StartGame();
        if (UIManager.inst.splashScreen != null)
        {
            UIManager.inst.splashScreen.Hide();
        }
    }

    private void DisposeState()
    {
        if (_state != null)
        {
            _state.Dispose();
            _state = null;
        }
        _stateFinished = false;
    }

    private void OnDestroy()
    {
        DisposeState();
    }
}
