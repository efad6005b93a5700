/*
 * Loads legend skill definitions and answers lookups by ID, by internal ID and for the next level.
 * Some fields hold benefit dictionaries that need a custom parser, so BuildDB registers ParseDict
 * under "ParseBenfits" before parsing. That is the key named by the Benefits and OppBenefits
 * attributes, so those columns become integer-to-float maps. GetNextLevel relies on skill IDs
 * ending in an underscore followed by the level number.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class LegendSkillInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "type")]
    public string type;
    [ConfigAttribute(Name = "trigger")]
    public int trigger;
    [ConfigAttribute(Name = "general_level")]
    public int generalLevel;
    [ConfigAttribute(Name = "power")]
    public int power;
    [ConfigAttribute(Name = "value")]
    public float value;
    [ConfigAttribute(Name = "Costs", CustomParse = true, CustomType = typeof(Costs))]
    public Costs cost;
    [ConfigAttribute(Name = "skill_points")]
    public int skillPoints;
    [ConfigAttribute(Name = "image")]
    public string image;
    [ConfigAttribute(Name = "Requirements", CustomParse = true, CustomType = typeof(Requirements))]
    public Requirements require;

    [ConfigAttribute(Name = "loc_id")]
    public string Loc_ID_Key;
    [ConfigAttribute(Name = "loc_description")]
    public string Loc_DESC_Key;
    [ConfigAttribute(Name = "loc_ effect")]
    public string Loc_EFFECT_Key;

    [ConfigAttribute(Name = "display_id")]
    public int Display_Effect_InternalID;
    [ConfigAttribute(Name = "level")]
    public int Level;
    [ConfigAttribute(Name = "performance")]
    public int Performance;

    [ConfigAttribute(Name = "Benefits", CustomParse = true, ParseFuncKey = "ParseBenfits")]
    public Dictionary<int, float> Benefits;
    [ConfigAttribute(Name = "OppBenefits", CustomParse = true, ParseFuncKey = "ParseBenfits")]
    public Dictionary<int, float> OppBenefits;

    private const string IMAGE_FOLDER = "Texture/LegendSkill/Icon/";
    public string Image
    {
        get
        {
            // IMAGE_FOLDER already ends in a slash, so image "fire" becomes
            // "Texture/LegendSkill/Icon/fire".
            return string.Format("{0}{1}", IMAGE_FOLDER, image);
        }
    }

    public string Skill_Desc;

    public string Loc_Desc
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(this.Loc_DESC_Key, true);
        }
    }

    public string Loc_Effect
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(this.Loc_EFFECT_Key, true);
        }
    }

    public string Loc_Name
    {
        get
        {
            return I2.Loc.ScriptLocalization.Get(this.Loc_ID_Key, true);
        }
    }
}

public class ConfigLegendSkill
{
    private Dictionary<string, LegendSkillInfo> datas;
    private Dictionary<long, LegendSkillInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// Turns a hashtable of benefit entries into a map from integer key to float value; any input
    /// that is not a Hashtable gives an empty map.
    /// </summary>
    public object ParseDict(object rs)
    {
        Hashtable table = rs as Hashtable;
        Dictionary<int, float> dic = new Dictionary<int, float>();
        if(table == null)
        {
            return dic;
        }

        IEnumerator iter = table.Keys.GetEnumerator();
        while(iter.MoveNext())
        {
            string ss = iter.Current.ToString();
            int iKey = -1;
            bool bSuccess = int.TryParse(ss, out iKey);
            // Entries whose key is not an integer, or whose value is not a float, are skipped
            // silently. Two keys that parse to the same integer, such as "1" and "01", make Add
            // throw.
            if(bSuccess)
            {
                ss = table[iter.Current].ToString();
                float fValue;
                bSuccess = float.TryParse(ss, out fValue);
                if(bSuccess)
                {
                    dic.Add(iKey, fValue);
                }

                
            }
        }

        return dic;
    }

    public void BuildDB(object res)
    {
        this.parse.AddParseFunc("ParseBenfits", ParseDict);
        this.parse.Parse<LegendSkillInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);
    }

    /// <summary>
    /// Builds the next level's ID by keeping everything up to the last underscore and appending
    /// Level + 1, so "skill_fire_3" with Level 3 becomes "skill_fire_4". An ID without an
    /// underscore keeps nothing, so "abc" at Level 2 looks up "3". The given id must exist, or the
    /// indexer throws. Null means no higher level is configured.
    /// </summary>
    public LegendSkillInfo GetNextLevel(string id, string type)
    {
        LegendSkillInfo info = this.datas[id];
        int index = id.LastIndexOf('_');
        string head = id.Substring(0, index + 1);
        var newid = head + (info.Level + 1);
        if(this.datas.ContainsKey(newid))
        {
            return this.datas[newid];
        }
        return null;
    }

    /// <summary>
    /// After Clear the string lookup needs another BuildDB, since datas becomes null; the
    /// internal-ID lookup returns null instead.
    /// </summary>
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
    }
    public LegendSkillInfo GetSkillInfo(long internalId)
    {
        if (this.dicByUniqueId != null && this.dicByUniqueId.ContainsKey(internalId))
        {
            return this.dicByUniqueId[internalId];
        }
        return null;
    }

    public LegendSkillInfo GetSkillInfo(string id)
    {
        if (this.datas.ContainsKey(id))
            return this.datas[id];
        return null;
    }
}
