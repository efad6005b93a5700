// Stand-in for the engine's AssetBundle: bundles are missing, so their assets load as the same blank
// placeholders Resources gives (text assets from Assets/Resources when a file of that name exists).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        string m_Scope;

        AssetBundle() { }

        static AssetBundle Open(string name)
        {
            var b = new AssetBundle { name = name ?? "", m_Scope = "bundle:" + Guid.NewGuid().ToString("N") + ":" };
            s_Loaded.Add(b);
            return b;
        }

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0);
        /// <summary>
        /// Any path, even a missing file, gives a bundle named after its file name, with crc and
        /// offset unused; Unity returns null for a file it can't load.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) => Open(Path.GetFileName(path));
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0)
            => AsyncOperation.Done(new AssetBundleCreateRequest { m_Bundle = LoadFromFile(path, crc, offset) });
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0) => Open("memory");
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc = 0)
            => AsyncOperation.Done(new AssetBundleCreateRequest { m_Bundle = LoadFromMemory(binary, crc) });
        [Obsolete("use LoadFromMemory")]
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary) => LoadFromMemory(binary);
        [Obsolete("use LoadFromFile")]
        public static AssetBundle CreateFromFile(string path) => LoadFromFile(path);

        public static AssetBundle[] GetAllLoadedAssetBundles() => s_Loaded.ToArray();
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects);
        }

        public Object mainAsset => null;
        public bool isStreamedSceneAssetBundle => false;
        /// <summary>
        /// True for every name, unlike Unity, which checks the bundle's contents.
        /// </summary>
        public bool Contains(string name) => true;
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed || name == null) return null;
            return Resources.LoadAsset(name, type, m_Scope, () =>
            {
                string bare = PrefabPlaceholder.LastSegment(name);
                return Resources.Load(Path.ChangeExtension(name, null).Replace("Assets/Resources/", ""), typeof(TextAsset)) as TextAsset
                       ?? Resources.Load(bare, typeof(TextAsset)) as TextAsset;
            });
        }
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => LoadAssetAsync(name, typeof(T));
        /// <summary>
        /// Done at once, where Unity finishes loading on a later frame.
        /// </summary>
        public AssetBundleRequest LoadAssetAsync(string name, Type type) => AsyncOperation.Done(new AssetBundleRequest { m_Asset = LoadAsset(name, type) });
        public Object[] LoadAllAssets() => new Object[0];
        public Object[] LoadAllAssets(Type type) => new Object[0];
        public T[] LoadAllAssets<T>() where T : Object => new T[0];
        [Obsolete("use LoadAsset")]
        public Object Load(string name) => LoadAsset(name);
        [Obsolete("use LoadAsset")]
        public Object Load(string name, Type type) => LoadAsset(name, type);

        /// <summary>
        /// The argument is ignored, so loaded assets survive; Unity destroys them when it is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle => m_Bundle;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
        public Object[] allAssets => m_Asset != null ? new[] { m_Asset } : new Object[0];
    }
}
