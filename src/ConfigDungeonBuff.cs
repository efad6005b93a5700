using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Episode notice.
/// </summary>
public class DungeonBuffStaticInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;                                       // 项目		ID		备注
    [Config(Name = "name")]
    public string Name;                                     // 项目		name		备注
    [Config(Name = "dialog_1")]
    public string Dialog1;                                  // 项目		dialog_1		备注
    [Config(Name = "dialog_2")]
    public string Dialog2;                                  // 项目		dialog_2		备注
    [Config(Name = "image")]
    public string Image;                                    // 项目		image		备注
    [Config(Name = "weight")]
    public float Weight;                                  // 项目		weight		备注
    [Config(Name = "effect")]
    public string Effect;                                   // 项目		effect		备注
    [Config(Name = "effect_value")]
    public float EffectValue;                               // 项目		effect_value		备注
    [Config(Name = "benefit")]
    public long Benefit;                                    // 项目		benefit		备注
    [Config(Name = "benefit_value")]
    public float BenefitValue;                              // 项目		benefit_value		备注
    [Config(Name = "benefit_round")]
    public int BenefitRound;                                // 项目		benefit_round		备注

    public string ImageFullPath
    {
        get
        {
            // Image is loaded from the Prefabs/Npc folder.
            return "Prefabs/Npc/" + this.Image;
        }
    }
};

/// <summary>
/// Config dungeon buff.
/// </summary>
public class ConfigDungeonBuff
{
    /// <summary>
    /// Both keyed by the same rows: by string ID and by internal id.
    /// </summary>
    private Dictionary<string, DungeonBuffStaticInfo> _datas;
    private Dictionary<long, DungeonBuffStaticInfo> _dicByUniqueId;
    /// <summary>
    /// Builds the DB.
    /// </summary>
    /// <param name="res">Resource.</param>
    public void BuildDB(object res)
    {
        ConfigParse parser = new ConfigParse();
        parser.Parse(res as Hashtable, "ID", out _datas, out _dicByUniqueId);
    }

    /// <summary>
    /// Gets the data.
    /// </summary>
    /// <returns>The data.</returns>
    /// <param name="internalId">Internal identifier.</param>
    public DungeonBuffStaticInfo GetData(long internalId)
    {
        if (_dicByUniqueId != null && _dicByUniqueId.ContainsKey(internalId))
        {
            return _dicByUniqueId[internalId];
        }
        return null;
    }

    /// <returns>The data.</returns>
    /// <param name="id">unique id.</param>
    public DungeonBuffStaticInfo GetData(string id)
    {
        // Null-checked, unlike the other configs' string lookups, so this returns null before
        // BuildDB.
        if (_datas != null && _datas.ContainsKey(id))
        {
            return _datas[id];
        }
        return null;
    }

    /// <summary>
    /// Clear this instance.
    /// </summary>
    public void Clear()
    {
        // Empties the dictionaries but keeps them, so later lookups return null rather than
        // throwing.
        if (_datas != null)
        {
            this._datas.Clear();
        }
        if (_dicByUniqueId != null)
        {
            this._dicByUniqueId.Clear();
        }
    }
}
