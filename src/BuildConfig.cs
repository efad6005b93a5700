using UnityEngine;

/// <summary>
/// Folders of the game's shipped data. The config data files live in CONFIG_FOLDER
/// (StreamingAssets/Config, one &lt;table&gt;.json per table): ConfigManager reads them from there and
/// BuildLoader downloads fresh copies into it. Language files go below LANGUAGE_CACHE_FOLDER
/// (the Resources folder, where Localization loads them), bundles into BUNDLE_CACHE_FOLDER.
/// </summary>
public static class BuildConfig
{
    public static string CONFIG_FOLDER
    {
        get { return Application.streamingAssetsPath + "/Config"; }
    }

    public static string CONFIG_CACHE_FOLDER
    {
        get { return CONFIG_FOLDER; }
    }

    public static string BUNDLE_CACHE_FOLDER
    {
        get { return Application.streamingAssetsPath; }
    }

    public static string LANGUAGE_CACHE_FOLDER
    {
        get { return Application.dataPath + "/Resources"; }
    }
}
