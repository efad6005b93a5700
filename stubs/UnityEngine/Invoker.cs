// Stand-in for the engine's MonoBehaviour.Invoke/InvokeRepeating timers, run by the frame loop of EngineHost.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Invoker
    {
        sealed class Entry
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time, Repeat;
            public bool Cancelled;
        }

        static readonly List<Entry> s_Entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string method, float delay, float repeat)
            => s_Entries.Add(new Entry { Target = target, Method = method, Time = UnityEngine.Time.time + delay, Repeat = repeat });

        internal static void Cancel(MonoBehaviour target, string method)
        {
            foreach (var e in s_Entries)
                if (e.Target == (object)target && (method == null || e.Method == method)) e.Cancelled = true;
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
            => s_Entries.Exists(e => !e.Cancelled && e.Target == (object)target && (method == null || e.Method == method));

        internal static void Run()
        {
            float now = UnityEngine.Time.time;
            var due = s_Entries.FindAll(e => e.Time <= now);
            due.Sort((a, b) => a.Time.CompareTo(b.Time));
            foreach (var e in due)
            {
                if (e.Cancelled) continue;
                if (e.Target.m_Destroyed) { e.Cancelled = true; continue; }
                if (e.Repeat > 0f) e.Time += e.Repeat * System.Math.Max(1, (int)((now - e.Time) / e.Repeat) + 1);
                else e.Cancelled = true;
                try
                {
                    Lifecycle.InvokeByName(e.Target, e.Method, null, out bool found, true);
                    if (!found) Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
                }
                catch (System.Exception ex) { Debug.LogException(ex, e.Target); }
            }
            s_Entries.RemoveAll(e => e.Cancelled);
        }

        internal static void Clear() => s_Entries.Clear();
    }
}
