/*
 * Lazily loads a JSON text asset of named float UI settings once and serves the parsed dictionary.
 */
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
using UnityEngine;

public class DragonKnightUIConfiguration
{
    public const string ASSET_PATH = "Prefab/DragonKnight/Objects/DragonKnightUI";

    private Dictionary<string, float> _configuration;

    private static DragonKnightUIConfiguration _instance;

    public static DragonKnightUIConfiguration Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DragonKnightUIConfiguration();
            }
            return _instance;
        }
    }

    public Dictionary<string, float> GetConfiguration()
    {
        // The first call loads, parses and unloads the asset. Every caller then gets the same
        // dictionary instance, so changes made to it are seen by later callers.
        if(_configuration == null)
        {
            var textAsset = AssetManager.Instance.Load(ASSET_PATH) as TextAsset;
            _configuration = JsonReader.Deserialize<Dictionary<string, float>>(textAsset.text);
            AssetManager.Instance.UnLoadAsset(ASSET_PATH);
        }
        return _configuration;
    }
}
