// Stand-in for the engine's Resources: text assets from Assets/Resources, blank placeholders for prefabs and art.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            string file = Path.Combine(Application.dataPath, "Resources", path.Replace('\\', '/'));
            return LoadAsset(path, systemTypeInstance, "res:", () => ReadText(file));
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// Loads at once on the calling thread and returns an operation that is already done,
        /// unlike Unity, which completes the request over later frames.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) => AsyncOperation.Done(new ResourceRequest { m_Asset = Load(path, type) });

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);
        public static Object[] LoadAll(string path, Type type)
        {
            var list = new List<Object>();
            string dir = Path.Combine(Application.dataPath, "Resources", path ?? "");
            // Only text files lying directly in the folder are found, so any other type gives an
            // empty array, even where Unity would return assets.
            if ((type == typeof(TextAsset) || type == typeof(Object)) && Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir))
                    if (Array.IndexOf(s_TextExtensions, Path.GetExtension(f).ToLowerInvariant()) >= 0)
                        list.Add(new TextAsset(File.ReadAllBytes(f), Path.GetFileNameWithoutExtension(f)));
            return list.ToArray();
        }

        /// <summary>
        /// Frees nothing and is done at once in this stub, while Unity unloads unreferenced assets.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done(new AsyncOperation());
        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var pair in new List<KeyValuePair<string, Object>>(s_Cache))
                if (pair.Value == (object)assetToUnload) s_Cache.Remove(pair.Key);
        }

        static TextAsset ReadText(string fileWithoutExtension)
        {
            foreach (var ext in s_TextExtensions)
                if (File.Exists(fileWithoutExtension + ext))
                    return new TextAsset(File.ReadAllBytes(fileWithoutExtension + ext), Path.GetFileName(fileWithoutExtension));
            return null;
        }

        // The asset of that path and type, loaded once and cached (also used by AssetBundle).
        internal static Object LoadAsset(string path, Type type, string cacheScope, Func<TextAsset> text)
        {
            type ??= typeof(Object);
            if (type == typeof(TextAsset)) return Cached(cacheScope + "text:" + path, () => text());
            if (type == typeof(Object))
            {
                var t = Cached(cacheScope + "text:" + path, () => text());
                // Nothing but sound lives under an "Audio" folder: an untyped load there is a clip.
                if (t == null && path.Replace('\\', '/').StartsWith("Audio/", StringComparison.OrdinalIgnoreCase))
                    return LoadAsset(path, typeof(AudioClip), cacheScope, text);
                // A path with no text file still yields a placeholder GameObject here, and for
                // component types one is added to it, while Unity returns null when nothing exists
                // at the path.
                return t != null ? t : Prefab(cacheScope, path);
            }
            if (type == typeof(GameObject)) return Prefab(cacheScope, path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = Prefab(cacheScope, path);
                return go.GetComponent(type) ?? (type.IsAbstract || type.IsInterface ? null : PrefabPlaceholder.AddFilled(go, type, 0, new List<Type>()));
            }
            string name = PrefabPlaceholder.LastSegment(path);
            return Cached(cacheScope + type.FullName + ":" + path, () => Blank(type, name));
        }

        static GameObject Prefab(string scope, string path) => (GameObject)Cached(scope + "prefab:" + path, () => PrefabPlaceholder.Create(path));

        static Object Cached(string key, Func<Object> create)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out var o) && o != null) return o;
                o = create();
                if (o != null) s_Cache[key] = o;
                return o;
            }
        }

        static Object Blank(Type type, string name)
        {
            Object o;
            if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(4, 4);
            else if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            else if (type == typeof(AudioClip)) o = AudioClip.Create(name, 0, 1, 44100, false);
            else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (type == typeof(Shader)) o = Shader.Find(name);
            else if (type == typeof(Font)) o = new Font(name);
            else if (type == typeof(Mesh)) o = new Mesh();
            else if (type == typeof(AnimationClip)) o = new AnimationClip();
            else if (typeof(RuntimeAnimatorController).IsAssignableFrom(type) && !type.IsAbstract) o = (Object)Activator.CreateInstance(type, true);
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) o = ScriptableObject.CreateInstance(type);
            else return null;
            o.name = name;
            return o;
        }

        internal static void Reset()
        {
            lock (s_Cache)
            {
                foreach (var o in s_Cache.Values) if (o is GameObject go) EngineHost.DestroyNow(go);
                s_Cache.Clear();
            }
            TypeFinder.Clear();
        }
    }
}
