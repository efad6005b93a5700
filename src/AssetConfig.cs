using System.IO;
using UnityEngine;

/// <summary>
/// Local folders of downloaded assets: localPath for loose files, BundleCacheDir for bundles.
/// </summary>
public static class AssetConfig
{
    public static string localPath
    {
        get { return Path.Combine(Application.persistentDataPath, "assets").Replace('\\', '/'); }
    }

    public static string BundleCacheDir
    {
        get { return Path.Combine(Application.persistentDataPath, "bundles").Replace('\\', '/'); }
    }
}
