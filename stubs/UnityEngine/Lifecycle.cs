// Stand-in for the engine's script messages: finds Awake/OnEnable/Start/Update/... by reflection and delivers them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();

        // The most derived methods of that name (script classes may declare them private in a base class).
        static MethodInfo[] Methods(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var found)) return found;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                    foreach (var m in t.GetMethods(Declared))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
                            && !list.Exists(x => x.GetParameters().Length == m.GetParameters().Length))
                            list.Add(m);
                found = list.ToArray();
                s_Methods[(type, name)] = found;
                return found;
            }
        }

        internal static bool Has(MonoBehaviour mb, string name) => Methods(mb.GetType(), name).Length > 0;

        // Calls a method by name with no argument or the one given; returns whether one was found.
        internal static object InvokeByName(object target, string name, object arg, out bool found, bool parameterless = false)
        {
            MethodInfo zero = null, one = null;
            foreach (var m in Methods(target.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) zero = m;
                else if (arg == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(arg)) one = m;
            }
            MethodInfo chosen = parameterless ? zero : arg != null ? one ?? zero : zero ?? one;
            found = chosen != null;
            if (chosen == null) return null;
            object[] args = chosen.GetParameters().Length == 0 ? null : new[] { arg };
            return chosen.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        // Delivers an engine message; an IEnumerator result runs as a coroutine; exceptions are logged.
        internal static void Send(MonoBehaviour mb, string name, object arg = null)
        {
            try
            {
                object r = InvokeByName(mb, name, arg, out bool found, arg == null);
                if (found && r is IEnumerator e && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Coroutines.Start(mb, e, null);
            }
            catch (Exception ex) { Debug.LogException(ex, mb); }
        }

        // A message to a plain script object (ScriptableObject); exceptions are logged.
        internal static void SendPlain(object target, string name)
        {
            try { InvokeByName(target, name, null, out _, true); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static bool SendToObject(GameObject go, string name, object arg)
        {
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour mb) || Methods(mb.GetType(), name).Length == 0) continue;
                any = true;
                try
                {
                    object r = InvokeByName(mb, name, arg, out _);
                    if (r is IEnumerator e) mb.StartCoroutine(e);
                }
                catch (Exception ex) { Debug.LogException(ex, mb); }
            }
            return any;
        }

        // A new script on a scene object: registered for the frame loop, then Awake/OnEnable if its object is active.
        internal static void Attach(MonoBehaviour mb)
        {
            if (mb.m_GameObject.m_IsAsset) return;
            EngineHost.RegisterBehaviour(mb);
            Refresh(mb);
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (var c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb) Refresh(mb);
            foreach (var child in go.m_Transform.m_Children.ToArray()) RefreshHierarchy(child.m_GameObject);
        }

        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || !mb.m_Registered) return;
            GameObject go = mb.m_GameObject;
            if (go.IsLive && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
                if (mb.m_Destroyed) return;
            }
            bool live = go.IsLive;
            bool want = live && mb.m_Enabled;
            if (want && !mb.m_Live)
            {
                mb.m_Live = true;
                Send(mb, "OnEnable");
            }
            else if (!want && mb.m_Live)
            {
                mb.m_Live = false;
                Send(mb, "OnDisable");
            }
            if (!live) Coroutines.StopAll(mb);
        }

        // Destroying: OnDisable for live scripts, then OnDestroy for scripts that were awoken.
        internal static void Destroy(MonoBehaviour mb)
        {
            if (mb.m_Live)
            {
                mb.m_Live = false;
                Send(mb, "OnDisable");
            }
            Coroutines.StopAll(mb);
            if (mb.m_Awoken) Send(mb, "OnDestroy");
            Coroutines.StopAll(mb);
            EngineHost.UnregisterBehaviour(mb);
        }
    }
}
