// Stand-in for the missing prefabs: a blank GameObject named after the path carrying the script class of that
// name (or the class Assets/prefabs.tsv names for the path), its component fields filled with blank children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    internal static class PrefabPlaceholder
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 3;
        static Dictionary<string, string> s_Classes;
        static string s_ClassesFile;

        internal static string LastSegment(string path)
        {
            path = path.Replace('\\', '/').TrimEnd('/');
            string last = path.Substring(path.LastIndexOf('/') + 1);
            int dot = last.LastIndexOf('.');
            return dot > 0 ? last.Substring(0, dot) : last;
        }

        internal static string Normalize(string path)
        {
            path = path.Replace('\\', '/').Trim().Trim('/');
            int dot = path.LastIndexOf('.');
            if (dot > path.LastIndexOf('/')) path = path.Substring(0, dot);
            return path.ToLowerInvariant();
        }

        // The class named by Assets/prefabs.tsv for the path, or null.
        static string ListedClass(string path)
        {
            string file = Path.Combine(Application.dataPath, "prefabs.tsv");
            if (s_Classes == null || s_ClassesFile != file)
            {
                s_ClassesFile = file;
                s_Classes = new Dictionary<string, string>();
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        if (line.Length == 0 || line.StartsWith("#")) continue;
                        var parts = line.Split('\t');
                        if (parts.Length >= 2 && parts[1].Trim().Length > 0) s_Classes[Normalize(parts[0])] = parts[1].Trim();
                    }
            }
            // The listed path may be the load path or its tail (callers add their folder); else the same last segment.
            string p = Normalize(path), last = p.Substring(p.LastIndexOf('/') + 1);
            if (s_Classes.TryGetValue(p, out var cls)) return cls;
            string best = null;
            foreach (var key in s_Classes.Keys)
                if ((p.EndsWith("/" + key) || key.EndsWith("/" + p)) && (best == null || key.Length > best.Length)) best = key;
            if (best == null)
                foreach (var key in s_Classes.Keys)
                    if (key.Substring(key.LastIndexOf('/') + 1) == last) { best = key; break; }
            return best != null ? s_Classes[best] : null;
        }

        internal static GameObject Create(string path)
        {
            string name = LastSegment(path);
            var go = new GameObject(name, true);
            Type type = TypeFinder.Find(ListedClass(path) ?? name, typeof(MonoBehaviour));
            if (type != null) AddFilled(go, type, 0, new List<Type>());
            return go;
        }

        internal static Component AddFilled(GameObject go, Type type, int depth, List<Type> path)
        {
            var c = go.AddComponent(type);
            if (c != null && !(c is Transform)) Fill(c, depth, path);
            return c;
        }

        // Fills the serialized fields the way a saved prefab has them: components and objects as blank children,
        // strings empty, arrays and lists empty, serializable classes constructed.
        static void Fill(Component c, int depth, List<Type> path)
        {
            path.Add(c.GetType());
            var own = c.GetType().Assembly;
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if (!Cloner.IsSerialized(f) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(GameObject))
                        f.SetValue(c, Child(c, f.Name).gameObject);
                    else if (typeof(Component).IsAssignableFrom(ft))
                    {
                        if (!Addable(ft)) continue;
                        Transform child = Child(c, f.Name);
                        if (ft == typeof(Transform)) { f.SetValue(c, child); continue; }
                        bool deeper = depth < MaxDepth && ft.Assembly == own && !path.Contains(ft);
                        var added = deeper ? AddFilled(child.gameObject, ft, depth + 1, path) : child.gameObject.AddComponent(ft);
                        f.SetValue(c, added);
                    }
                    else if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(c, Activator.CreateInstance(ft));
                }
            }
            path.RemoveAt(path.Count - 1);
        }

        static bool Addable(Type t)
            => !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && t != typeof(Component) && t != typeof(Behaviour)
               && t != typeof(MonoBehaviour) && t != typeof(Renderer) && t != typeof(Collider) && t != typeof(Collider2D);

        static Transform Child(Component owner, string name)
        {
            var child = new GameObject(name, true);
            child.m_Transform.m_Parent = owner.transform;
            owner.transform.m_Children.Add(child.m_Transform);
            return child.m_Transform;
        }
    }
}
