/*
 * Loads the world encounter table into a string-keyed and an internal-id-keyed dictionary. Each
 * encounter exposes a localized name and description, a texture path and a prefab path built from
 * its type. GetMonsterPrefabPath memoizes its strings in a static map shared by all instances, and
 * Clear leaves that map untouched.
 */
using I2.Loc;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class WorldEncounterData
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "name")]
    public string name;
    [ConfigAttribute(Name = "image")]
    public string image;
    /// <summary>
    /// Kept as the raw string from encounter_level, not converted to a number.
    /// </summary>
    [ConfigAttribute(Name = "encounter_level")]
    public string level;

    [ConfigAttribute(Name = "type")]
    public string type;

    [ConfigAttribute(Name = "FBRewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward FBRewards;
    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;

    [ConfigAttribute(Name = "reward_display_name_1")]
    public string reward_display_name_1;


    [ConfigAttribute(Name = "reward_display_image_1")]
    public string reward_display_image_1;

    [ConfigAttribute(Name = "reward_display_name_2")]
    public string reward_display_name_2;


    [ConfigAttribute(Name = "reward_display_image_2")]
    public string reward_display_image_2;

    [ConfigAttribute(Name = "reward_display_name_3")]
    public string reward_display_name_3;


    [ConfigAttribute(Name = "reward_display_image_3")]
    public string reward_display_image_3;

    [ConfigAttribute(Name = "reward_display_name_4")]
    public string reward_display_name_4;


    [ConfigAttribute(Name = "reward_display_image_4")]
    public string reward_display_image_4;

    [ConfigAttribute(Name = "reward_display_name_5")]
    public string reward_display_name_5;


    [ConfigAttribute(Name = "reward_display_image_5")]
    public string reward_display_image_5;

    

    [ConfigAttribute(Name = "cost_energy")]
    public int cost_energy;

    [ConfigAttribute(Name = "recommended_power")]
    public int recommended_power;

    [ConfigAttribute(Name = "equipment_level")]
    public int equipment_level;

    [ConfigAttribute(Name = "monster_description")]
    public string monster_description = string.Empty;

    /// <summary>
    /// Unlike the world boss properties, Name and Desc pass their keys to localization without an
    /// empty check.
    /// </summary>
    public string Name
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(name);
        }
    }

    public string Desc
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(monster_description);
        }
    }

    /// <summary>
    /// Type "orc" gives "Texture/Monster/orc", the same folder that world boss images use.
    /// </summary>
    public string MonsterImage
    {
        get
        {
            string value = "Texture/Monster/" + type;
            return value;
        }
    }
}




public class ConfigWorldEncounter
{
    private Dictionary<string, WorldEncounterData> datas;
    private Dictionary<long, WorldEncounterData> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// The map is static, so it keeps one entry per distinct type ever requested, across instances
    /// and across Clear.
    /// </summary>
    private static Dictionary<string, string> _type2path = new Dictionary<string, string>();
    public static string GetMonsterPrefabPath(string type)
    {
        if (!_type2path.ContainsKey(type))
        {
            _type2path[type] = "Prefab/Monster/" + type;
        }
        return _type2path[type];
    }

    public void BuildDB(object res)
    {
        parse.Parse<WorldEncounterData, string>(res as Hashtable, "id", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// Also returns null when dicByUniqueId is null, before BuildDB or after Clear; the string
    /// overload below has no such check.
    /// </summary>
    public WorldEncounterData GetData(long internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public WorldEncounterData GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
