// Stand-in for the engine's Application: a desktop player, its folders, log events, level loading and quit.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Acts as a static facade over the host. Platform and language come from the running OS and
    /// culture. Folders are built from the program's base directory and a local data root, and are
    /// created on access. Level calls pass straight through to SceneManager.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
        Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        internal static bool HasLogHandlers => logMessageReceived != null || logMessageReceivedThreaded != null;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e) { Console.Error.WriteLine("Exception in a log handler: " + e); }
        }

        public static RuntimePlatform platform
            => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version => Environment.GetEnvironmentVariable("GAME_APP_VERSION") ?? "1.0.0";
        public static string unityVersion => "5.6.0f1";
        public static string identifier => "com.example.game";
        public static string productName => "Game";
        public static string companyName => "Example";
        public static string installerName => "";
        public static string cloudProjectId => "";
        /// <summary>
        /// Always reports a local network, whereas Unity reports the device's actual connection.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                string two = culture.TwoLetterISOLanguageName;
                if (culture.Name.Length == 0 || two == "iv") return SystemLanguage.English;
                if (two == "zh")
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO")
                        ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (two == "nb" || two == "nn") return SystemLanguage.Norwegian;
                string english = new CultureInfo(two).EnglishName;
                return Enum.TryParse(english, true, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        // Folders: the Assets folder beside the running program; persistent data under local app data, or GAME_PERSISTENT_DATA_PATH.
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath => EnsureDir(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") ?? Path.Combine(LocalRoot(), "persistent"));
        public static string temporaryCachePath => EnsureDir(Path.Combine(Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH") ?? LocalRoot(), "cache"));

        static string LocalRoot()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
            return Path.Combine(root, "game-client");
        }
        static string EnsureDir(string path) { Directory.CreateDirectory(path); return path; }

        /// <summary>
        /// Does nothing; Unity opens the URL with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { }

        public static void Quit()
        {
            if (EngineHost.QuitRequested) return;
            EngineHost.QuitRequested = true;
            foreach (var mb in EngineHost.Behaviours())
                if (!mb.m_Destroyed) Lifecycle.Send(mb, "OnApplicationQuit");
            quitting?.Invoke();
            PlayerPrefs.Save();
        }

        // Levels (the older scene API).
        public static int loadedLevel => SceneManagement.SceneManager.GetActiveScene().buildIndex;
        public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
        public static bool isLoadingLevel => SceneManagement.SceneManager.IsLoading;
        public static int levelCount => SceneManagement.SceneManager.sceneCountInBuildSettings;
        public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
        public static void LoadLevelAdditive(string name) => SceneManagement.SceneManager.LoadScene(name, SceneManagement.LoadSceneMode.Additive);
        public static AsyncOperation LoadLevelAsync(string name) => SceneManagement.SceneManager.LoadSceneAsync(name);
        public static AsyncOperation LoadLevelAsync(int index) => SceneManagement.SceneManager.LoadSceneAsync(index);
        public static AsyncOperation LoadLevelAdditiveAsync(string name) => SceneManagement.SceneManager.LoadSceneAsync(name, SceneManagement.LoadSceneMode.Additive);

        internal static void Reset()
        {
            targetFrameRate = -1;
            runInBackground = true;
        }
    }
}
