// Stand-in for the missing prefabs: a blank GameObject named after the path carrying the script class of that
// name (or the class Assets/prefabs.tsv names for the path), its component fields filled with blank children;
// a field carries the scripts Assets/prefabs.tsv lists for it, by its place below the root script ("Root#field.field")
// or by its class ("Class#field") (space-separated lists; a path ending in "*" stands for every path it begins);
// an array or list field gets N such children from "Type*N", or children of those names from "Type*Name,Name,...";
// an array or list of a serializable class gets N of them, their fields filled; further "Type*N" entries beside a
// field's scripts give its object (each element) children carrying Type, and "^Name" puts the field's object in a
// row of its own of that name; an element's own row, "Class#array[Name]" or "Class#list[2].member" (its name or
// index), comes before the array's ("Class#field/Name.member" also gives the element so named its value);
// "=value" gives a plain field (number, flag, text, enum) its value, also on a library's component
// ("Class#field.activeSelf =false" saves the field's object inactive, a template the code copies);
// "@field.field" joins the field to the object at that path from the same script (the one both share in the saved
// prefab), "@^" to the nearest script of the field's type above it (its owner), "@/Name/Name" to a named child
// of the script's own; "Root#field/Name/Name" gives that object (the script's own when no field is named; each
// object of an array field) children of those names that no field holds, the last carrying the listed scripts (a
// part the code finds by name or that runs by itself); ">Name" among a prefab's scripts is a blank child of that
// name under its root; "&Type" gives the field a prefab of its own carrying Type (a template the screen copies,
// shared by every copy of the screen as a prefab reference is), not a child.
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
        static Dictionary<string, string> s_FieldClasses;
        static string s_ClassesFile;
        static List<(object target, FieldInfo field, string path)> s_Joins;
        static List<(string owner, string names, string spec)> s_Children;
        static int s_Templates;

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
        static void LoadList()
        {
            string file = Path.Combine(Application.dataPath, "prefabs.tsv");
            if (s_Classes == null || s_ClassesFile != file)
            {
                s_ClassesFile = file;
                s_Classes = new Dictionary<string, string>();
                s_FieldClasses = new Dictionary<string, string>();
                s_Children = new List<(string, string, string)>();
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        if (line.Length == 0 || line.StartsWith("#")) continue;
                        var parts = line.Split('\t');
                        if (parts.Length < 2 || parts[1].Trim().Length == 0) continue;
                        if (!parts[0].Contains('#'))
                        {
                            s_Classes[Normalize(parts[0])] = parts[1].Trim();
                            continue;
                        }
                        s_FieldClasses[parts[0].Trim().ToLowerInvariant()] = parts[1].Trim();
                        // "Root#field/Name/Name	Scripts": named children (their own fields and values are
                        // listed as "Root#field/Name/Name.member").
                        int slash = parts[0].IndexOf('/', parts[0].IndexOf('#'));
                        if (slash > 0 && parts[0].IndexOf('.', slash) < 0 && !"=@".Contains(parts[1].Trim()[0]))
                            s_Children.Add((parts[0].Substring(0, slash).Trim().ToLowerInvariant(), parts[0].Substring(slash + 1).Trim(), parts[1].Trim()));
                    }
            }
        }

        // The scripts the list names for a field: by its place below the prefab's root script
        // ("Root#field.field"), else by the class declaring it ("Class#field"); none when not listed.
        static Type[] FieldClasses(string chain, Type owner, string field)
        {
            string classes = ListedSpec(chain, owner, field);
            if (classes == null)
                return Array.Empty<Type>();
            var types = new List<Type>();
            foreach (var cls in classes.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Type ct = TypeFinder.Find(cls, typeof(Component));
                if (ct != null && Addable(ct)) types.Add(ct);
            }
            return types.ToArray();
        }

        // What the list gives for a field, as written ("Class ...", "Type*N"), or null.
        static string ListedSpec(string chain, Type owner, string field)
        {
            LoadList();
            string key = (chain + field).ToLowerInvariant();
            if (s_FieldClasses.TryGetValue(key, out var spec)
                || s_FieldClasses.TryGetValue(WithoutElements(key), out spec)
                || s_FieldClasses.TryGetValue((owner.Name + "#" + field).ToLowerInvariant(), out spec))
                return spec;
            return null;
        }

        // The place of an element's member read as the array's ("Root#array[2].member" as "Root#array.member").
        static string WithoutElements(string key)
        {
            int open;
            while ((open = key.IndexOf('[')) >= 0 && key.IndexOf(']', open) > open)
                key = key.Remove(open, key.IndexOf(']', open) - open + 1);
            return key;
        }

        // An element's own row ("Root#array[Name]"), or null.
        static string ElementSpec(string chain, string field, string element)
        {
            LoadList();
            return s_FieldClasses.TryGetValue((chain + field + "[" + element + "]").ToLowerInvariant(), out var spec) ? spec : null;
        }

        // "Class#field.activeSelf =false": the saved object is inactive.
        static void SetListedActive(GameObject go, string chain, Type owner, string field)
        {
            if (ListedSpec(chain, owner, field + ".activeSelf")?.Replace(" ", "") == "=false") go.m_ActiveSelf = false;
        }

        // "Type*N" for a list of a plain class: N elements, each with its fields filled.
        static void FillList(System.Collections.IList list, Type element, string spec, Component owner, int depth, List<Type> path, string chain, string field)
        {
            string[] parts = spec?.Trim().Split('*');
            if (parts == null || parts.Length != 2 || !int.TryParse(parts[1], out int count) || element.GetConstructor(Type.EmptyTypes) == null
                || typeof(Object).IsAssignableFrom(element) || !element.IsClass || element == typeof(string))
                return;
            for (int i = 0; i < count; i++)
            {
                object value = Activator.CreateInstance(element);
                FillObject(value, element, owner, depth, path, chain + field + "[" + i + "].");
                list.Add(value);
            }
        }

        static string ListedClass(string path)
        {
            LoadList();
            // The listed path may be the load path or its tail (callers add their folder); else the same last segment.
            string p = Normalize(path), last = p.Substring(p.LastIndexOf('/') + 1);
            if (s_Classes.TryGetValue(p, out var cls)) return cls;
            string best = null;
            foreach (var key in s_Classes.Keys)
                if ((p.EndsWith("/" + key) || key.EndsWith("/" + p)) && (best == null || key.Length > best.Length)) best = key;
            if (best == null)
                foreach (var key in s_Classes.Keys)
                    if (key.Substring(key.LastIndexOf('/') + 1) == last) { best = key; break; }
            // A listed path ending in "*" stands for every path it begins.
            if (best == null)
                foreach (var key in s_Classes.Keys)
                    if (key.EndsWith("*") && (p.StartsWith(key.TrimEnd('*')) || p.Contains("/" + key.TrimEnd('*')))) { best = key; break; }
            return best != null ? s_Classes[best] : null;
        }

        internal static GameObject Create(string path)
        {
            string name = LastSegment(path);
            var go = new GameObject(name, true);
            var outer = s_Joins;
            s_Joins = new List<(object, FieldInfo, string)>();
            // The list may name several scripts the prefab's root carries (space-separated).
            foreach (var cls in (ListedClass(path) ?? name).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (cls.StartsWith(">"))
                {
                    Child(go.transform, cls.Substring(1));
                    continue;
                }
                Type type = TypeFinder.Find(cls, typeof(Component));
                if (type != null) AddFilled(go, type, 0, new List<Type>());
            }
            foreach (var join in s_Joins) Join(join.target, join.field, join.path);
            s_Joins = outer;
            return go;
        }

        // chain: the field path from the prefab's root script ("Root#field."); a new root when null.
        internal static Component AddFilled(GameObject go, Type type, int depth, List<Type> path, string chain = null)
        {
            var c = go.AddComponent(type);
            if (c != null && !(c is Transform)) Fill(c, depth, path, chain ?? type.Name + "#");
            return c;
        }

        // A component the list fills no fields of (a library's) still takes the values the list gives it.
        static Component AddPlain(GameObject go, Type type, string chain)
        {
            var c = go.AddComponent(type);
            if (c != null) SetListedValues(c, chain, false);
            return c;
        }

        // exact: only the values listed at that place, not those listed for the class.
        static void SetListedValues(Component c, string chain, bool exact)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (Cloner.IsSerialized(f) && (!exact || s_FieldClasses.ContainsKey((chain + f.Name).ToLowerInvariant()))) SetListedValue(c, f, ListedSpec(chain, t, f.Name));
        }

        // "=value": the value of a plain field; true when the spec was one.
        static bool SetListedValue(object target, FieldInfo f, string spec)
        {
            if (spec == null || !spec.StartsWith("=")) return false;
            string text = spec.Substring(1).Trim();
            Type ft = f.FieldType;
            object value = ft == typeof(string) ? text : ft.IsEnum ? Enum.Parse(ft, text, true)
                : Convert.ChangeType(text, ft, System.Globalization.CultureInfo.InvariantCulture);
            f.SetValue(target, value);
            return true;
        }

        // "@a.b": the field and the object at that path from its script are one object; where the path
        // ends empty (a library's part the list fills nothing of), the end takes the field's object.
        static void Join(object target, FieldInfo field, string path)
        {
            // "@^": the nearest script of the field's type above it (an owner the saved prefab names).
            if (path == "^")
            {
                for (Transform t = (target as Component)?.transform.parent; t != null; t = t.parent)
                    if (t.GetComponent(field.FieldType) is Component up) { field.SetValue(target, up); return; }
                return;
            }
            // "@/Name/Name": the named child at that place below the script.
            if (path.StartsWith("/"))
            {
                Transform named = (target as Component)?.transform.Find(path.Substring(1));
                if (named != null) field.SetValue(target, As(named, field.FieldType));
                return;
            }
            object at = target, holder = null;
            FieldInfo last = null;
            foreach (var member in path.Split('.'))
            {
                if (at == null) return;
                holder = at;
                last = null;
                for (Type t = at.GetType(); t != null && last == null; t = t.BaseType)
                    last = t.GetField(member, Declared);
                if (last == null) return;
                at = last.GetValue(holder);
            }
            if (at is Object found && found != null)
                field.SetValue(target, As(found, field.FieldType));
            else if (field.GetValue(target) is Object own && own != null)
                last.SetValue(holder, As(own, last.FieldType));
        }

        static object As(Object o, Type type)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (type.IsInstanceOfType(o)) return o;
            return type == typeof(GameObject) ? go : go.GetComponent(type);
        }

        // Fills the serialized fields the way a saved prefab has them: components and objects as blank children,
        // strings empty, arrays and lists empty, serializable classes constructed with their own fields filled.
        static void Fill(Component c, int depth, List<Type> path, string chain)
        {
            path.Add(c.GetType());
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                FillFields(c, t, c, depth, path, chain);
            AddNamedChildren(c, depth, path, chain);
            path.RemoveAt(path.Count - 1);
        }

        // The named children the list gives below the script ("Root#field/Name", by its place or its class).
        static void AddNamedChildren(Component c, int depth, List<Type> path, string chain)
        {
            foreach (var (owner, names, spec) in s_Children)
            {
                string field = null;
                foreach (var start in new[] { chain.ToLowerInvariant(), c.GetType().Name.ToLowerInvariant() + "#" })
                    if (field == null && owner.StartsWith(start) && owner.IndexOf('.', start.Length) < 0) field = owner.Substring(start.Length);
                if (field == null) continue;
                // Below the script's own object, the field's object, or each object of an array field.
                var starts = new List<Transform>();
                if (field.Length == 0) starts.Add(c.transform);
                else
                {
                    FieldInfo f = null;
                    for (Type t = c.GetType(); t != null && f == null; t = t.BaseType)
                        f = t.GetField(field, Declared | BindingFlags.IgnoreCase);
                    object held = f?.GetValue(c);
                    foreach (var o in held is Array array ? array : new[] { held })
                        if (((o as GameObject)?.transform ?? (o as Component)?.transform) is Transform heldTransform) starts.Add(heldTransform);
                }
                foreach (var start in starts)
                {
                    Transform at = start;
                    foreach (var name in names.Split('/'))
                        at = at.Find(name) ?? Child(at, name);
                    foreach (var cls in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        Type ct = TypeFinder.Find(cls, typeof(Component));
                        if (ct != null && Addable(ct) && !path.Contains(ct)) AddFilled(at.gameObject, ct, depth + 1, path, chain + field + "/" + names + ".");
                    }
                }
            }
        }

        static void FillFields(object target, Type t, Component owner, int depth, List<Type> path, string chain)
        {
            var own = owner.GetType().Assembly;
            foreach (var f in t.GetFields(Declared))
            {
                if (!Cloner.IsSerialized(f)) continue;
                Type ft = f.FieldType;
                string given = ListedSpec(chain, t, f.Name);
                if (SetListedValue(target, f, given)) continue;
                if (given != null && given.StartsWith("@"))
                {
                    if (s_Joins != null) s_Joins.Add((target, f, given.Substring(1).Trim()));
                    if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) given = null;
                    else continue;
                }
                // "&Type": the field holds a prefab of its own (a template the screen copies), not a child;
                // a template holding templates of its own kind (a tree's rows) goes MaxDepth levels down.
                if (given != null && given.StartsWith("&") && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)))
                {
                    if (s_Templates >= MaxDepth) continue;
                    var asset = new GameObject(f.Name, true);
                    s_Templates++;
                    foreach (var cls in given.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        Type ct = TypeFinder.Find(cls, typeof(Component));
                        if (ct != null && Addable(ct)) AddFilled(asset, ct, 0, new List<Type>());
                    }
                    s_Templates--;
                    f.SetValue(target, As(asset, ft));
                    continue;
                }
                object current = f.GetValue(target);
                if (current != null)
                {
                    // A serializable class the script constructs itself still gets its fields filled.
                    if (ft.IsClass && ft != typeof(string) && !ft.IsArray && !ft.IsGenericType && !typeof(Object).IsAssignableFrom(ft))
                        FillObject(current, ft, owner, depth, path, chain + f.Name + ".");
                    // An array or list the script sizes itself still takes the elements the list gives.
                    else if (ft.IsArray)
                    {
                        Array listed = ArrayElements(chain, t, f.Name, ft.GetElementType(), owner, depth, path);
                        if (listed.Length > 0) f.SetValue(target, listed);
                    }
                    // So does a list the script makes itself (of components, or of a plain class).
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && ((IList)current).Count == 0)
                    {
                        if (typeof(Component).IsAssignableFrom(ft.GetGenericArguments()[0]))
                            foreach (var element in ArrayElements(chain, t, f.Name, ft.GetGenericArguments()[0], owner, depth, path))
                                ((IList)current).Add(element);
                        else FillList((IList)current, ft.GetGenericArguments()[0], given, owner, depth, path, chain, f.Name);
                    }
                    continue;
                }
                if (ft == typeof(GameObject))
                {
                    var go = Child(owner, f.Name).gameObject;
                    f.SetValue(target, go);
                    SetListedActive(go, chain, t, f.Name);
                    // As for a component field, the scripts the list names are added even below the usual depth.
                    foreach (var ct in FieldClasses(chain, t, f.Name))
                        if (depth < MaxDepth || !path.Contains(ct))
                            AddFilled(go, ct, depth + 1, path, chain + f.Name + ".");
                }
                else if (typeof(Component).IsAssignableFrom(ft))
                {
                    // The list may name the script the prefab has there (a subclass of the field's) and more.
                    Type[] listed = FieldClasses(chain, t, f.Name);
                    Type use = listed.Length > 0 && ft.IsAssignableFrom(listed[0]) ? listed[0] : ft;
                    if (!Addable(use)) continue;
                    // A field of a script already on the way down is a back-reference (an owner) that the
                    // code sets itself: the saved prefab leaves it empty.
                    if (path.Contains(use)) continue;
                    Transform child = Child(RowOf(owner, given), f.Name);
                    SetListedActive(child.gameObject, chain, t, f.Name);
                    if (use == typeof(Transform))
                    {
                        f.SetValue(target, child);
                        foreach (var ct in listed)
                            if (ct != use) AddFilled(child.gameObject, ct, depth + 1, path, chain + f.Name + ".");
                        continue;
                    }
                    // A script the list names for the field is filled even below the usual depth, and
                    // even when it is a library's.
                    bool deeper = (depth < MaxDepth || listed.Length > 0) && (use.Assembly == own || listed.Length > 0);
                    var added = deeper ? AddFilled(child.gameObject, use, depth + 1, path, chain + f.Name + ".") : AddPlain(child.gameObject, use, chain + f.Name + ".");
                    f.SetValue(target, added);
                    foreach (var ct in listed)
                        if (ct != use && depth < MaxDepth) AddFilled(child.gameObject, ct, depth + 1, path, chain + f.Name + ".");
                    AddChildren(added, given, depth + 1, path);
                }
                else if (ft == typeof(string)) f.SetValue(target, "");
                else if (ft.IsArray) f.SetValue(target, ArrayElements(chain, t, f.Name, ft.GetElementType(), owner, depth, path));
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var list = (IList)Activator.CreateInstance(ft);
                    if (ft.GetGenericArguments()[0] == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft.GetGenericArguments()[0]))
                        foreach (var e in ArrayElements(chain, t, f.Name, ft.GetGenericArguments()[0], owner, depth, path)) list.Add(e);
                    else FillList(list, ft.GetGenericArguments()[0], given, owner, depth, path, chain, f.Name);
                    f.SetValue(target, list);
                }
                else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    object value = Activator.CreateInstance(ft);
                    FillObject(value, ft, owner, depth, path, chain + f.Name + ".");
                    f.SetValue(target, value);
                }
            }
        }

        // An array of objects or components is empty unless the list gives its elements ("Class#field" with
        // "Type*N"): N blank children, each carrying Type (the element type or a subclass of it).
        static Array ArrayElements(string chain, Type owner, string field, Type element, Component c, int depth, List<Type> path)
        {
            int count = 0;
            Type use = element, carried = null;
            string[] names = null;
            string spec = ListedSpec(chain, owner, field);
            // An array of a serializable class ("Type*N"): N of them, their own fields filled.
            if (!typeof(Object).IsAssignableFrom(element) && element.IsClass && element != typeof(string) && element.GetConstructor(Type.EmptyTypes) != null)
            {
                var objects = Array.CreateInstance(element, spec != null && spec.Split('*') is var p && p.Length == 2 && int.TryParse(p[1], out int n) ? n : 0);
                for (int i = 0; i < objects.Length; i++)
                {
                    object value = Activator.CreateInstance(element);
                    FillObject(value, element, c, depth, path, chain + field + ".");
                    objects.SetValue(value, i);
                }
                return objects;
            }
            if (element != typeof(GameObject) && !typeof(Component).IsAssignableFrom(element)) spec = null;
            if (spec != null)
            {
                string[] parts = spec.Trim().Split(' ')[0].Split('*');
                // "Type*Name,Name,...": as many elements as names, each child named so.
                if (parts.Length == 2 && !int.TryParse(parts[1], out count))
                {
                    names = parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
                    count = names.Length;
                }
                if (parts.Length == 2 && element != typeof(GameObject))
                    use = TypeFinder.Find(parts[0], typeof(Component)) ?? element;
                // An array of objects may name the script each of them carries ("UIWidget*4").
                else if (parts.Length == 2 && element == typeof(GameObject))
                    carried = TypeFinder.Find(parts[0], typeof(Component));
            }
            if (!element.IsAssignableFrom(use) || (use != typeof(GameObject) && !Addable(use))) count = 0;
            var array = Array.CreateInstance(element, Math.Max(0, count));
            for (int i = 0; i < array.Length; i++)
            {
                string key = names != null ? names[i].Trim() : i.ToString(), at = chain + field + "[" + key + "].";
                Transform child = Child(c, names != null ? key : field + i);
                // An element's own row may name a subclass of the element type for it.
                Type own = TypeFinder.Find(ElementSpec(chain, field, key)?.Split(' ')[0] ?? "", typeof(Component));
                Type kind = own != null && use.IsAssignableFrom(own) && Addable(own) ? own : use;
                if (use == typeof(GameObject))
                {
                    array.SetValue(child.gameObject, i);
                    // The game's own script there gets its fields filled, as a component element's does.
                    if (carried != null && Addable(carried))
                        if (carried.Assembly == c.GetType().Assembly && depth < MaxDepth && !path.Contains(carried)) AddFilled(child.gameObject, carried, depth + 1, path, at);
                        else AddPlain(child.gameObject, carried, at);
                }
                else if (use == typeof(Transform)) array.SetValue(child, i);
                else array.SetValue(depth < MaxDepth && kind.Assembly == c.GetType().Assembly && !path.Contains(kind)
                    ? AddFilled(child.gameObject, kind, depth + 1, path, at) : AddPlain(child.gameObject, kind, at), i);
                AddChildren(child, spec.Trim().Substring(spec.Trim().Split(' ')[0].Length), depth + 1, path);
                // A named element's own values: "Class#field/Name.member".
                if (names != null && array.GetValue(i) is Component named) SetListedValues(named, chain + field + "/" + names[i].Trim() + ".", true);
            }
            return array;
        }

        // "^Name" among a field's scripts: the field's object sits in a row of its own of that name.
        static Component RowOf(Component owner, string spec)
        {
            foreach (var entry in (spec ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                if (entry.StartsWith("^")) return Child(owner, entry.Substring(1));
            return owner;
        }

        // "Type*N" or "Type*Name,Name,..." beside a field's scripts (after an array's own "Type*N"): the
        // field's object (each element) holds N children carrying Type, e.g. a list's rows, a button's parts.
        static void AddChildren(Component at, string spec, int depth, List<Type> path)
        {
            if (spec == null || at == null) return;
            foreach (var entry in spec.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('*');
                Type type = parts.Length == 2 ? TypeFinder.Find(parts[0], typeof(Component)) : null;
                if (type == null || (type != typeof(Transform) && !Addable(type))) continue;
                string[] names = int.TryParse(parts[1], out int count) ? null : parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < (names != null ? names.Length : count); i++)
                {
                    Transform child = Child(at, names != null ? names[i] : type.Name + i);
                    if (type != typeof(Transform)) AddFilled(child.gameObject, type, depth + 1, path);
                }
            }
        }

        static void FillObject(object value, Type ft, Component owner, int depth, List<Type> path, string chain)
        {
            if (path.Contains(ft)) return;
            path.Add(ft);
            for (Type vt = ft; vt != null && vt != typeof(object); vt = vt.BaseType)
                FillFields(value, vt, owner, depth, path, chain);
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
