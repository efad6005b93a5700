using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps track of the asset bundles the game asks for. Assets are read from the Resources folders
/// (AssetManager.IsLoadAssetFromBundle is false), so a requested bundle is ready at once: it is
/// recorded as cached and onBundleLoaded reports it (with its file extension) as loaded.
/// </summary>
public class BundleManager
{
    public const string EXTENSION = ".assetbundle";

    private static BundleManager _instance;

    private readonly HashSet<string> _cached = new HashSet<string>();

    /// <summary>
    /// Bundle file name and whether it loaded.
    /// </summary>
    public event Action<string, bool> onBundleLoaded;

    public static BundleManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BundleManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Loads one of the basic bundles the game needs from the start.
    /// </summary>
    public void LoadBasicBundle(string bundleName)
    {
        CacheBundle(bundleName);
    }

    /// <summary>
    /// Makes the bundle available locally and reports it through onBundleLoaded.
    /// </summary>
    public void CacheBundle(string bundleName)
    {
        string name = StripExtension(bundleName);
        _cached.Add(name);
        if (onBundleLoaded != null)
        {
            onBundleLoaded(name + EXTENSION, true);
        }
    }

    public bool IsBundleCached(string bundleName)
    {
        return !AssetManager.IsLoadAssetFromBundle || _cached.Contains(StripExtension(bundleName));
    }

    /// <summary>
    /// Whether the asset at path can be loaded now.
    /// </summary>
    public bool IsFileCached(string path)
    {
        return AssetManager.Instance.HandyLoad(path) != null;
    }

    private static string StripExtension(string bundleName)
    {
        return bundleName.EndsWith(EXTENSION) ? bundleName.Substring(0, bundleName.Length - EXTENSION.Length) : bundleName;
    }
}
