// Stand-in host API (not part of the real engine): the frame loop, the scene's object registry, Reset between tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();

        /// <summary>Set when the game calls Application.Quit; the program running the frames may stop then.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs one frame: fixed steps, Start, Update, Invoke, coroutines, LateUpdate, destroys, end of frame, scene loads.</summary>
        public static void Step(float deltaTime = 1f / 30f)
        {
            // Frames advance by the deltaTime given here, 1/30 s unless told otherwise, and not by
            // real elapsed time as in Unity.
            Time.BeginFrame(deltaTime);
            Time.RunFixedSteps(() =>
            {
                ForLive("FixedUpdate");
                Coroutines.Run(Coroutines.Phase.Fixed);
            });

            foreach (var mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Live || mb.m_Started || mb.m_Destroyed) continue;
                mb.m_Started = true;
                Lifecycle.Send(mb, "Start");
            }
            ForLive("Update");
            Invoker.Run();
            Coroutines.Run(Coroutines.Phase.Update);
            ForLive("LateUpdate");
            ProcessDestroys();
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            ProcessDestroys();
            SceneManagement.SceneManager.ProcessPendingLoads();
        }

        /// <summary>Steps frames until done() is true (checked before each frame); returns whether it became true.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step(deltaTime);
            }
            return done();
        }

        /// <summary>The device sends the game to the background (true) or brings it back (false): every live script gets OnApplicationPause.</summary>
        public static void Pause(bool paused)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Live && !mb.m_Destroyed) Lifecycle.Send(mb, "OnApplicationPause", paused);
        }

        /// <summary>Destroys every object and clears the engine's state: time, invokes, coroutines, pending destroys, scenes, loaded assets, PlayerPrefs cache, screen size. Event subscriptions stay.</summary>
        public static void Reset()
        {
            foreach (var go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            foreach (var go in s_Objects.ToArray()) if (!go.m_Destroyed) DestroyNow(go);
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            Coroutines.Clear();
            Invoker.Clear();
            Time.Reset();
            Random.Reset();
            Resources.Reset();
            AssetBundle.UnloadAllAssetBundles(true);
            SceneManagement.SceneManager.Reset();
            Application.Reset();
            PlayerPrefs.Reload();
            Screen.Reset();
            QuitRequested = false;
        }

        static void ForLive(string message)
        {
            foreach (var mb in s_Behaviours.ToArray())
                if (mb.m_Live && mb.m_Started && !mb.m_Destroyed) Lifecycle.Send(mb, message);
        }

        // Registry of scene objects (prefab placeholders are not in it).
        internal static void Register(GameObject go) => s_Objects.Add(go);
        internal static void Unregister(GameObject go) => s_Objects.Remove(go);
        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Registered) return;
            mb.m_Registered = true;
            s_Behaviours.Add(mb);
        }
        internal static void UnregisterBehaviour(MonoBehaviour mb) => s_Behaviours.Remove(mb);
        internal static List<GameObject> SceneObjects() => new List<GameObject>(s_Objects);
        internal static List<MonoBehaviour> Behaviours() => new List<MonoBehaviour>(s_Behaviours);
        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (var go in s_Objects)
            {
                if (go.m_Transform == t) return i;
                if (go.m_Transform.m_Parent == null) i++;
            }
            return -1;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            var list = new List<Object>();
            foreach (var go in s_Objects)
            {
                if (go.m_Destroyed || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (var c in go.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            return list;
        }

        // Destroying.
        internal static void ScheduleDestroy(Object obj, float delay)
            => s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        static void ProcessDestroys()
        {
            if (s_PendingDestroy.Count == 0) return;
            float now = Time.time;
            var due = s_PendingDestroy.FindAll(p => p.Value <= now);
            s_PendingDestroy.RemoveAll(p => p.Value <= now);
            foreach (var p in due) DestroyNow(p.Key);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _: Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c: DestroyComponent(c); break;
                default: obj.OnDestroyNow(); break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb) Lifecycle.Destroy(mb);
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_BeingDestroyed) return;
            var all = new List<GameObject>();
            Collect(go, all, new HashSet<GameObject>());
            foreach (var g in all) g.m_BeingDestroyed = true;
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) Lifecycle.Destroy(mb);
            go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                g.OnDestroyNow();
            }
        }

        static void Collect(GameObject go, List<GameObject> all, HashSet<GameObject> seen)
        {
            if (go.m_Destroyed || go.m_BeingDestroyed || !seen.Add(go)) return;
            all.Add(go);
            foreach (var child in go.m_Transform.m_Children.ToArray()) Collect(child.m_GameObject, all, seen);
        }
    }
}
