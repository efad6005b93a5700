/*
 * Declares the string codes for temple skill groups, types and target types, the per-row
 * TempleSkillInfo record, and ConfigTempleSkill, which holds every record by internal id. BuildDB
 * lets ConfigParse fill the records from the hashtable by matching each Config attribute name to a
 * column. It then derives the integer time fields from the raw float ones. Every lookup reads that
 * one dictionary, so BuildDB must run before any of them. GetSkillDescription picks the
 * placeholder values that each skill type's localized text needs and fills them from the record.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class TempleSkillGroup
{
    public const string DEVELOPMENT = "development";
    public const string DEFENSE = "defense";
    public const string ATTACK = "attack";
}

public class TempleSkillType
{
    public const string HEAL_SPEED = "heal_speed";
    public const string INTERRUPT = "interrupt";
    public const string CHAINS = "chains";
    public const string RESEARCH_SPEED = "research_speed";
    public const string SHIELD = "shield";
    public const string FLAME = "flame";
    public const string ALERT = "alert";
    public const string BUILDING_SPEED = "building_speed";
    public const string FORCE_TELEPORT = "force_teleport";
    public const string WOUNDED_KILLER = "wounded_killer";
    public const string GATHER_SPEED = "gather_speed";
    public const string TENACIOUS = "tenacious";
    public const string MARCH_SPEED = "march_speed";
}

public class TempleSkillTargetType
{
    public const string SELF_ALLIANCE = "self_alliance";
    public const string TARGET_ALLIANCE = "target_alliance";
    public const string OPS_ALLIANCE_TEMPLE = "ops_alliance_temple";
    public const string OPS_CITY = "ops_city";
    public const string AREA = "area";
    public const string SELF_HIVE_OPS_CITY = "self_hive_ops_city";
}

public class TempleSkillInfo
{
    /// <summary>
    /// Not bound to a column; the parse call in BuildDB names this field as the key of the
    /// resulting dictionary.
    /// </summary>
    public long internalId;

    [Config(Name = "group")]
    public string Group;
    [Config(Name = "type")]
    public string Type;
    [Config(Name = "tier")]
    public int Tier;
    [Config(Name = "unlock_level")]
    public int UnlockLevel;
    [Config(Name = "spend")]
    public int spend;
    [Config(Name = "cd_time")]
    public float _CdTimeInMinute;
    public int CdTime;
    [Config(Name = "need_donation")]
    public int NeedDonation;
    [Config(Name = "donation_time")]
    public float _DonationTimeInMinute;
    public int DonationTime;
    [Config(Name = "max_donation")]
    public int MaxDonation;
    [Config(Name = "target_type")]
    public string TargetType;
    [Config(Name = "target_area")]
    public int TargetArea;
    [Config(Name = "effect_time_min")]
    public float _EffectTimeMinInMinute;
    public int EffectTimeMin;
    [Config(Name = "effect_time_max")]
    public float _EffectTimeMaxInMinute;
    public int EffectTimeMax;
    [Config(Name = "param_1_min")]
    public float Param1Min;
    [Config(Name = "param_1_max")]
    public float Param1Max;
    [Config(Name = "param_2_min")]
    public float Param2Min;
    [Config(Name = "param_2_max")]
    public float Param2Max;
    [Config(Name = "name")]
    public string NameKey;
    [Config(Name = "description")]
    public string DescriptionKey;
    [Config(Name = "icon")]
    public string Icon;
    [Config(Name = "is_harmful")]
    public int IsHarmfull;
    [Config(Name = "display_effect")]
    public string DisplayEffect;
    [Config(Name = "display_effect_buff")]
    public string DisplayBuff;

    /// <summary>
    /// Resolves NameKey through the I2 localization lookup. A missing key yields the literal text
    /// "NULL" rather than null, so callers can display it directly.
    /// </summary>
    public string Name
    {
        get
        {
            if (NameKey == null)
                return "NULL";

            return I2.Loc.ScriptLocalization.Get(NameKey, true);
        }
    }

    public string Desc
    {
        get
        {
            if (DescriptionKey == null)
                return "NULL";

            return I2.Loc.ScriptLocalization.Get(DescriptionKey, true);
        }
    }

    public string IconPath
    {
        get { return string.Format("Texture/DragonAltarSkills/{0}", Icon); }
    }

    /// <summary>
    /// True for target types where the player must pick a map target, and the bare "target" string
    /// is accepted alongside the constants. SELF_ALLIANCE and any unknown type need no selection.
    /// </summary>
    public bool NeedSelection
    {
        get 
        { 
            switch (TargetType)
            {
                case TempleSkillTargetType.OPS_ALLIANCE_TEMPLE:
                case TempleSkillTargetType.OPS_CITY:
                case TempleSkillTargetType.AREA:
                case TempleSkillTargetType.TARGET_ALLIANCE:
                case "target":
                case TempleSkillTargetType.SELF_HIVE_OPS_CITY:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Checks whether a chosen tile fits TargetType: city tiles for the city and alliance targets,
    /// the alliance temple tile for the temple target, and any tile for an area skill. AREA returns
    /// before reading the tile, but every other listed case reads tile.TileType, so tile must be
    /// non-null there. Unlisted types, including SELF_ALLIANCE, return false.
    /// </summary>
    public bool MeetCondition(TileData tile)
    {
        switch (TargetType)
        { 
            case TempleSkillTargetType.OPS_CITY:
                return  tile.TileType == TileType.City;
            case TempleSkillTargetType.SELF_HIVE_OPS_CITY:
                return tile.TileType == TileType.City;
            case TempleSkillTargetType.OPS_ALLIANCE_TEMPLE:
                return tile.TileType == TileType.AllianceTemple;
            case TempleSkillTargetType.AREA:
                return true;
            case TempleSkillTargetType.TARGET_ALLIANCE:
            case "target":
                return tile.TileType == TileType.City;
        }

        return false;
    }
}

public class ConfigTempleSkill
{
    private Dictionary<long, TempleSkillInfo> m_allTemleSkillInfo;
    private ConfigParse parse = new ConfigParse();

    public ConfigTempleSkill()
    {
    }

    public void BuildDB(object res)
    {
        // Parse is told to key the dictionary by internalId, and the loop below then runs over
        // every parsed record.
        parse.Parse<TempleSkillInfo, long>(res as Hashtable, "internalId", out m_allTemleSkillInfo);

        foreach (TempleSkillInfo info in m_allTemleSkillInfo.Values)
        {
            info.CdTime = (int)(info._CdTimeInMinute * 3600);
            // The cast truncates toward zero after scaling minutes to seconds. A donation time of
            // 2.5 gives 150, and 0.99 gives 59. The effect bounds follow the same rule.
            info.DonationTime = (int)(info._DonationTimeInMinute * 60);
            info.EffectTimeMin = (int)(info._EffectTimeMinInMinute * 60);
            info.EffectTimeMax = (int)(info._EffectTimeMaxInMinute * 60);
        }
    }

    public void Clear()
    {
        if (m_allTemleSkillInfo != null)
        {
            m_allTemleSkillInfo.Clear();
        }
    }

    /// <summary>
    /// Returns the first record in dictionary enumeration order whose Type matches, or null if none
    /// does. If several records share a type, the dictionary does not define which one comes back.
    /// </summary>
    public TempleSkillInfo GetBySkillType(string type)
    {
        foreach (KeyValuePair<long, TempleSkillInfo> kvp in m_allTemleSkillInfo)
        {
            if (kvp.Value.Type == type)
            {
                return kvp.Value;
            }
        }
        return null;
    }

    public TempleSkillInfo GetById(long internalId)
    {
        if (m_allTemleSkillInfo.ContainsKey(internalId))
        {
            return m_allTemleSkillInfo[internalId];
        }
        return null;
    }

    /// <summary>
    /// True as soon as one record unlocks at exactly this level. False when none does, including
    /// for an empty table.
    /// </summary>
    public bool IsHaveSkillUnlockAtLevel(int level)
    {
        foreach (KeyValuePair<long, TempleSkillInfo> kvp in m_allTemleSkillInfo)
        {
            if (kvp.Value.UnlockLevel == level)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds a new list on each call holding the records that match both the exact group string
    /// and the unlock level. The list is empty rather than null when nothing matches.
    /// </summary>
    public List<TempleSkillInfo> GetByLevelAndGroup(int unlockLevel, string group)
    {
        List<TempleSkillInfo> all = new List<TempleSkillInfo>();

        foreach (KeyValuePair<long, TempleSkillInfo> kvp in m_allTemleSkillInfo)
        {
            if (kvp.Value.Group == group && kvp.Value.UnlockLevel == unlockLevel)
            {
                all.Add(kvp.Value);
            }
        }

        return all;
    }

    public string GetSkillDescription(long internalId)
    {
        TempleSkillInfo skill = GetById(internalId);

        // Unknown ids, like types outside the switch, produce an empty string, never null.
        if (skill == null) return string.Empty;

        Dictionary<string, string> filter = new Dictionary<string, string>();
        // Converts the stored seconds back to minutes for display; for example, 300 seconds gives
        // 5.
        float minutes = skill.EffectTimeMin / 60f;
        float maxminutes = skill.EffectTimeMax / 60f;

        switch (skill.Type)
        { 
            case TempleSkillType.HEAL_SPEED:
                // Percent values are the fraction times 100 with "%" appended, so a Param1Min of
                // 0.25 becomes "25%".
                filter.Add("0", skill.Param1Min * 100 + "%");
                filter.Add("1", minutes.ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.INTERRUPT:
                // This type has no placeholders, so the text is only translated through
                // Utils.XLAT.
                return Utils.XLAT(skill.DescriptionKey);
            case TempleSkillType.CHAINS:
                filter.Add("0", minutes.ToString());
                filter.Add("1", maxminutes.ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.RESEARCH_SPEED:
                filter.Add("0", skill.Param1Min * 100 + "%");
                filter.Add("1", minutes.ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.SHIELD:
                // Divides the minutes once more to show hours. An EffectTimeMin of 7200 seconds is
                // 120 minutes and is shown as "2".
                filter.Add("0", (minutes / 60.0f).ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.ALERT:
                filter.Add("0", (minutes / 60.0f).ToString());
                // Uses a fixed localization key instead of the record's DescriptionKey.
                return I2.Loc.ScriptLocalization.GetWithPara("alliance_altar_spell_def_alert_desc", filter, true);
            case TempleSkillType.FLAME:
                // Placeholder 0 is the integer area, 1 and 2 are the first parameter's percent
                // range, and 3 and 4 are the second parameter's raw range.
                filter.Add("0", skill.TargetArea.ToString());
                filter.Add("1", skill.Param1Min * 100 + "%");
                filter.Add("2", skill.Param1Max * 100 + "%");
                filter.Add("3", skill.Param2Min.ToString());
                filter.Add("4", skill.Param2Max.ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.BUILDING_SPEED:
                filter.Add("0", skill.Param1Min * 100 + "%");
                filter.Add("1", minutes.ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.FORCE_TELEPORT:
                return Utils.XLAT(skill.DescriptionKey);
            case TempleSkillType.WOUNDED_KILLER:
                filter.Add("0", skill.Param1Min * 100 + "%");
                filter.Add("1", skill.Param1Max * 100 + "%");
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.GATHER_SPEED:
                filter.Add("0", skill.Param1Min * 100 + "%");
                filter.Add("1", minutes.ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.TENACIOUS:
                filter.Add("0", skill.Param1Min * 100 + "%");
                filter.Add("1", minutes.ToString());
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            case TempleSkillType.MARCH_SPEED:
                // Both time bounds in minutes come first, then the first parameter's percent
                // range.
                filter.Add("0", minutes.ToString());
                filter.Add("1", maxminutes.ToString());
                filter.Add("2", skill.Param1Min * 100 + "%");
                filter.Add("3", skill.Param1Max * 100 + "%");
                return I2.Loc.ScriptLocalization.GetWithPara(skill.DescriptionKey, filter, true);
            default:
                break;
        }
        return string.Empty;
    }
}
