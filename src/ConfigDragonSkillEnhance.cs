/*
 * Loads the dragon skill enhance table, where each row gives the item and item count needed to
 * reach a target enhance level, plus the effect value gained. BuildDB logs an error and leaves the
 * dictionaries unchanged when the resource is not a Hashtable.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
/// <summary>
/// Config dragon skill enhance info.
/// </summary>
public class DragonSkillEnhanceInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "target_enhance_level")]
    public int TargetEnhanceLevel;
    [Config(Name = "item_id")]
    public long ItemId;
    [Config(Name = "item_value")]
    public int ItemCount;
    [Config(Name = "enhance_effect")]
    public float EnhanceEffect;
}

/// <summary>
/// Config dragon skill enhance.
/// </summary>
public class ConfigDragonSkillEnhance
{
    private Dictionary<string, DragonSkillEnhanceInfo> _dataByKey;
    private Dictionary<long, DragonSkillEnhanceInfo> _dataByInternalid;

    public void BuildDB(object res)
    {
        ConfigParse parser = new ConfigParse();
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }
        parser.Parse(table, "ID", out _dataByKey, out _dataByInternalid);
    }

    public DragonSkillEnhanceInfo GetByStarLevel(int starLevel)
    {
        // Linear scan that returns the first row, in dictionary order, whose TargetEnhanceLevel
        // matches, or null if none does.
        foreach (var current in this._dataByKey)
        {
            if (current.Value.TargetEnhanceLevel == starLevel)
            {
                return current.Value;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Clear this instance.
    /// </summary>
    public void Clear()
    {
        // Empties both dictionaries but keeps them, so afterwards GetByStarLevel returns null
        // rather than failing.
        if (_dataByKey != null)
        {
            this._dataByKey.Clear();
        }
        if (_dataByInternalid != null)
        {
            this._dataByInternalid.Clear();
        }
    }

}
