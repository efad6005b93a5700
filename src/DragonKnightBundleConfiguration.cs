/*
 * Lazily loads the dragon knight bundle list from a JSON text asset and reports which of those
 * bundles BundleManager has not cached yet.
 */
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
using UnityEngine;

public class DragonKnightBundleConfiguration
{
    public const string ASSET_PATH = "Prefab/DragonKnight/Objects/DragonKnightBundles";

    private class BundleConfiguratue
    {
        public string[] Bundles;
    }

    private BundleConfiguratue _configuration;

    private static DragonKnightBundleConfiguration _instance;

    public static DragonKnightBundleConfiguration Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DragonKnightBundleConfiguration();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Only the first call loads the asset, parses it into BundleConfiguratue and unloads it. Later
    /// calls return the same cached array.
    /// </summary>
    public string[] GetBundleNames()
    {
        if (_configuration == null)
        {
            var textAsset = AssetManager.Instance.Load(ASSET_PATH) as TextAsset;
            _configuration = JsonReader.Deserialize<BundleConfiguratue>(textAsset.text);
            AssetManager.Instance.UnLoadAsset(ASSET_PATH);
        }
        return _configuration.Bundles;
    }

    public string[] GetNonCachedBundleNames()
    {
        string[] Bundles = GetBundleNames();
        List<string> nonCachedBundles = new List<string>();
        // Keeps the list's order and returns a new array on each call. An empty array means every
        // bundle is cached.
        foreach (string bundle in Bundles)
        {
            if (!BundleManager.Instance.IsBundleCached(bundle))
            {
                nonCachedBundles.Add(bundle);
            }
        }
        return nonCachedBundles.ToArray();
    }
}
