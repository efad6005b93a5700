// Stand-in for the engine's scene management: scenes are not written, so a load destroys the objects that
// are not kept (DontDestroyOnLoad) and raises the scene-loaded events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        public int handle => m_Handle;
        public string name => SceneManager.NameOf(m_Handle);
        /// <summary>
        /// Made up from the scene name in this stub, while Unity reports the scene asset's real
        /// project path.
        /// </summary>
        public string path => m_Handle == SceneManager.DontDestroyHandle ? "" : "Assets/Scenes/" + name + ".unity";
        public int buildIndex => m_Handle == SceneManager.DontDestroyHandle ? -1 : SceneManager.BuildIndex(name);
        public bool isLoaded => SceneManager.IsLoaded(m_Handle);
        public bool isDirty => false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => m_Handle != 0;
        /// <summary>
        /// Gives an empty array for a scene that is not loaded, while Unity throws an
        /// ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in EngineHost.SceneObjects())
                if (go.m_Transform.m_Parent == null && SceneManager.SceneOf(go).m_Handle == m_Handle) list.Add(go);
            return list.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public bool Equals(Scene other) => other.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        const string FirstSceneName = "Main";

        sealed class PendingLoad
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        static readonly List<string> s_BuildScenes = new List<string>();
        static readonly Dictionary<int, string> s_Loaded = new Dictionary<int, string>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static int s_NextHandle, s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager() { Reset(); }

        public static int sceneCount => s_Loaded.Count;
        public static int sceneCountInBuildSettings => s_BuildScenes.Count;
        internal static bool IsLoading => s_Pending.Count > 0;

        public static Scene GetActiveScene() => new Scene { m_Handle = s_Active };
        public static bool SetActiveScene(Scene scene)
        {
            if (!s_Loaded.ContainsKey(scene.m_Handle)) return false;
            var old = GetActiveScene();
            s_Active = scene.m_Handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            int i = 0;
            foreach (var h in s_Loaded.Keys) if (i++ == index) return new Scene { m_Handle = h };
            throw new ArgumentException("Invalid scene index");
        }
        public static Scene GetSceneByName(string name)
        {
            foreach (var p in s_Loaded) if (p.Value == name) return new Scene { m_Handle = p.Key };
            return new Scene();
        }
        public static Scene GetSceneByBuildIndex(int index) => index >= 0 && index < s_BuildScenes.Count ? GetSceneByName(s_BuildScenes[index]) : new Scene();

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Queue(NameAt(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Queue(NameAt(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (scene.IsValid() && s_Loaded.ContainsKey(scene.m_Handle) && s_Loaded.Count > 1)
            {
                foreach (var go in scene.GetRootGameObjects()) EngineHost.DestroyNow(go);
                s_Loaded.Remove(scene.m_Handle);
                if (s_Active == scene.m_Handle) foreach (var h in s_Loaded.Keys) { s_Active = h; break; }
                sceneUnloaded?.Invoke(scene);
            }
            op.Complete();
            return op;
        }

        static string NameAt(int index) => index >= 0 && index < s_BuildScenes.Count ? s_BuildScenes[index] : "Scene" + index;

        static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            // Progress starts at 0.9 and stays there until the end-of-frame processing completes
            // the load, whereas Unity's progress climbs from 0 toward 0.9.
            var op = new AsyncOperation { progress = 0.9f };
            // Any name is accepted and appended to the build list, so the load always succeeds,
            // while Unity refuses a scene that is not in the build settings.
            BuildIndex(name);
            s_Pending.Add(new PendingLoad { Name = name, Mode = mode, Operation = op });
            return op;
        }

        // Run by EngineHost at the end of a frame.
        internal static void ProcessPendingLoads()
        {
            foreach (var load in s_Pending.ToArray())
            {
                if (!load.Operation.allowSceneActivation) continue;
                s_Pending.Remove(load);
                Scene old = GetActiveScene();
                if (load.Mode == LoadSceneMode.Single)
                {
                    foreach (var go in EngineHost.SceneObjects())
                        if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad) EngineHost.DestroyNow(go);
                    foreach (var h in new List<int>(s_Loaded.Keys)) sceneUnloaded?.Invoke(new Scene { m_Handle = h });
                    s_Loaded.Clear();
                }
                int handle = ++s_NextHandle;
                s_Loaded[handle] = load.Name;
                var scene = new Scene { m_Handle = handle };
                if (load.Mode == LoadSceneMode.Single)
                {
                    s_Active = handle;
                    Time.LevelLoaded();
                    activeSceneChanged?.Invoke(old, scene);
                }
                sceneLoaded?.Invoke(scene, load.Mode);
                load.Operation.Complete();
            }
        }

        internal static Scene SceneOf(GameObject go)
        {
            var root = go.m_Transform.root.m_GameObject;
            if (go.m_IsAsset) return new Scene();
            if (root.m_DontDestroyOnLoad) return new Scene { m_Handle = DontDestroyHandle };
            return new Scene { m_Handle = root.m_SceneHandle > 0 && s_Loaded.ContainsKey(root.m_SceneHandle) ? root.m_SceneHandle : s_Active };
        }

        internal static int ActiveHandle => s_Active;
        internal static string NameOf(int handle) => handle == DontDestroyHandle ? "DontDestroyOnLoad" : s_Loaded.TryGetValue(handle, out var n) ? n : null;
        internal static bool IsLoaded(int handle) => handle == DontDestroyHandle || s_Loaded.ContainsKey(handle);
        internal static int BuildIndex(string name)
        {
            if (name == null) return -1;
            int i = s_BuildScenes.IndexOf(name);
            if (i < 0) { s_BuildScenes.Add(name); i = s_BuildScenes.Count - 1; }
            return i;
        }

        internal static void Reset()
        {
            s_Pending.Clear();
            s_Loaded.Clear();
            s_BuildScenes.Clear();
            s_NextHandle = 0;
            s_Active = ++s_NextHandle;
            s_Loaded[s_Active] = FirstSceneName;
            BuildIndex(FirstSceneName);
        }
    }
}
