using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Loads the game's assets (prefabs, textures, ...) by their Resources path through the engine's
/// Resources. Load keeps a use count per path that UnLoadAsset gives back; HandyLoad loads without
/// counting. LoadAsync answers through its callback one frame later, unless UnLoadAsset with the
/// same callback cancels it first.
/// </summary>
public class AssetManager : MonoBehaviour
{
    private class Entry
    {
        public UnityEngine.Object asset;
        public int refCount;
    }

    private class AsyncLoad
    {
        public string path;
        public Type type;
        public Action<UnityEngine.Object, bool> callback;
        public bool cancelled;
    }

    private static AssetManager _instance;

    private readonly Dictionary<string, Entry> _assets = new Dictionary<string, Entry>();

    private readonly List<AsyncLoad> _pending = new List<AsyncLoad>();

    public static AssetManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("AssetManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<AssetManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Assets come from the Resources folders of the build; no asset bundle is read for them.
    /// </summary>
    public static bool IsLoadAssetFromBundle
    {
        get { return false; }
    }

    public void Init()
    {
        ClearTempData();
    }

    /// <summary>
    /// Loads the asset at path (of type, when given) without counting a use.
    /// </summary>
    public UnityEngine.Object HandyLoad(string path, Type type = null)
    {
        Entry entry = GetEntry(path, type);
        return entry == null ? null : entry.asset;
    }

    /// <summary>
    /// Loads the asset at path and counts one use of it; UnLoadAsset gives the use back.
    /// </summary>
    public UnityEngine.Object Load(string path, Type type = null)
    {
        Entry entry = GetEntry(path, type);
        if (entry == null)
        {
            return null;
        }
        entry.refCount++;
        return entry.asset;
    }

    /// <summary>
    /// Loads the asset at path in the background; callback gets it and whether it was found.
    /// </summary>
    public void LoadAsync(string path, Action<UnityEngine.Object, bool> callback, Type type = null)
    {
        AsyncLoad load = new AsyncLoad();
        load.path = path;
        load.type = type;
        load.callback = callback;
        _pending.Add(load);
        StartCoroutine(RunAsyncLoad(load));
    }

    private IEnumerator RunAsyncLoad(AsyncLoad load)
    {
        yield return null;
        _pending.Remove(load);
        if (load.cancelled)
        {
            yield break;
        }
        UnityEngine.Object asset = Load(load.path, load.type);
        if (load.callback != null)
        {
            load.callback(asset, asset != null);
        }
    }

    /// <summary>
    /// Gives back one use of the asset at path; a pending LoadAsync of path with the same callback
    /// is cancelled instead. The asset is dropped when no use is left.
    /// </summary>
    public void UnLoadAsset(string path, UnityEngine.Object asset = null, Action<UnityEngine.Object, bool> callback = null)
    {
        if (callback != null)
        {
            for (int i = 0; i < _pending.Count; i++)
            {
                AsyncLoad load = _pending[i];
                if (load.path == path && load.callback == callback && !load.cancelled)
                {
                    load.cancelled = true;
                    _pending.RemoveAt(i);
                    return;
                }
            }
        }
        Entry entry;
        if (!_assets.TryGetValue(path, out entry))
        {
            return;
        }
        if (entry.refCount > 0)
        {
            entry.refCount--;
        }
        if (entry.refCount == 0)
        {
            _assets.Remove(path);
        }
    }

    /// <summary>
    /// Writes the loaded assets with their use counts to the log.
    /// </summary>
    public void PrintContent()
    {
        StringBuilder text = new StringBuilder();
        text.AppendFormat("AssetManager: {0} assets loaded, {1} loads pending", _assets.Count, _pending.Count);
        foreach (KeyValuePair<string, Entry> pair in _assets)
        {
            text.AppendFormat("\n  {0} ({1})", pair.Key, pair.Value.refCount);
        }
        Debug.Log(text.ToString());
    }

    /// <summary>
    /// Forgets every loaded asset and cancels the pending loads (restart of the game).
    /// </summary>
    public void ClearTempData()
    {
        for (int i = 0; i < _pending.Count; i++)
        {
            _pending[i].cancelled = true;
        }
        _pending.Clear();
        _assets.Clear();
    }

    private Entry GetEntry(string path, Type type)
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        Entry entry;
        if (_assets.TryGetValue(path, out entry) && entry.asset != null
            && (type == null || type.IsInstanceOfType(entry.asset)))
        {
            return entry;
        }
        UnityEngine.Object asset = type == null ? Resources.Load(path) : Resources.Load(path, type);
        if (asset == null)
        {
            return null;
        }
        if (entry == null)
        {
            entry = new Entry();
            _assets[path] = entry;
        }
        entry.asset = asset;
        return entry;
    }
}
