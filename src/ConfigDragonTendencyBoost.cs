/*
 * Loads the dragon tendency boost table keyed by string ID and maps each Tendency value to a fixed
 * row id, so the boost for a dragon's tendency can be fetched. The info rows build their icon path
 * and localized description on each access. Lookups read datas directly, so BuildDB must run
 * first.
 */
using System.Collections;
using System.Collections.Generic;


public class ConfigDragonTendencyBoostInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "light_boost")]
    public string light_boost;
    [Config(Name = "dark_boost")]
    public string dark_boost;
    [Config(Name = "localization")]
    public string localization;
    [Config(Name = "skill_description")]
    public string skill_description;
    [Config(Name = "icon")]
    public string icon;
    [Config(Name = "display_value")]
    public float display_value;
    [Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits Benefits;

    public string IconPath
    {
        get
        {
            // Example: icon "x" gives "Texture/Dragon/IndividualizedSkill/x".
            return "Texture/Dragon/IndividualizedSkill/" + icon;
        }
    }

    public string LocalSkillDesc
    {
        get
        {
            // skill_description is the I2 Localization term, looked up again each time the
            // property is read.
            return I2.Loc.ScriptLocalization.Get(skill_description, true);
        }
    }
}
public class ConfigDragonTendencyBoost
{
    private Dictionary<string, ConfigDragonTendencyBoostInfo> datas;
    private Dictionary<long, ConfigDragonTendencyBoostInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();
    /// <summary>
    /// Holds every parsed row in datas enumeration order; Clear empties it.
    /// </summary>
    private List<ConfigDragonTendencyBoostInfo> dragonTendencyBoosts = new List<ConfigDragonTendencyBoostInfo>();

    public void BuildDB(object res)
    {
        this.parse.Parse<ConfigDragonTendencyBoostInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);
        foreach (var kvp in datas)
        {
            dragonTendencyBoosts.Add(kvp.Value);
        }
    }
    public ConfigDragonTendencyBoostInfo GetData(DB.DragonData.Tendency tendence)
    {
        ConfigDragonTendencyBoostInfo boostInfo;
        // An id with no row gives null through TryGetValue.
        this.datas.TryGetValue(GetTendencySkillID(tendence),out boostInfo);
        return boostInfo;
    }

    public string GetTendencySkillID(DB.DragonData.Tendency tendence)
    {
        // Light tendencies map to light_1 and light_2 and dark ones to dark_1 and dark_2; any
        // other value gives string.Empty.
        switch (tendence)
        {
            case DB.DragonData.Tendency.pure:
                return "light_1";
            case DB.DragonData.Tendency.shine:
                return "light_2";
            case DB.DragonData.Tendency.normal:
                return "normal";
            case DB.DragonData.Tendency.swift:
                return "dark_1";
            case DB.DragonData.Tendency.ferocious:
                return "dark_2";
            default:
                return string.Empty;
        }
    }
    public ConfigDragonTendencyBoostInfo Get(string id)
    {
        ConfigDragonTendencyBoostInfo boostInfo;
        this.datas.TryGetValue(id, out boostInfo);
        return boostInfo;
    }
    public void Clear()
    {
        if (this.datas != null)
        {
            this.datas.Clear();
            this.datas = null;
        }
        if (this.dicByUniqueId != null)
        {
            this.dicByUniqueId.Clear();
            this.dicByUniqueId = null;
        }
        this.dragonTendencyBoosts.Clear();
    }
}
