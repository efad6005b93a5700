/*
 * KingSkillType holds the skill_type strings the code branches on, and KingSkillInfo is one king
 * skill row filled from the columns named in its Config attributes. Name and Description hold
 * localization keys, and Icon holds an icon file name. The switch-based properties classify each
 * skill by its SkillType string.
 */
using System.Collections.Generic;
using I2.Loc;

public class KingSkillType
{
    public const string AfterWarTrainning = "after_war_training";
    public const string GetGold = "get_gold";
    public const string ForceTeleport = "force_teleport";
    public const string SendTroopForbidden = "send_troop_forbidden";
    public const string FindTarget = "find_target";
}

public class KingSkillInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "skill_type")]
    public string SkillType;
    [Config(Name = "kingdom_buff_id")]
    public long KingdomBuffId;
    [Config(Name = "cost")]
    public int Cost;
    [Config(Name = "cd")]
    public int CD;
    [Config(Name = "max_use")]
    public int MaxUse;
    [Config(Name = "auto_open_type")]
    public string AutoOpenType;
    [Config(Name = "skill_param_1")]
    public float SkillParam1;
    [Config(Name = "skill_param_2")]
    public float SkillParam2;
    [Config(Name = "name")]
    public string Name;
    [Config(Name = "description")]
    public string Description;
    [Config(Name = "icon")]
    public string Icon;

    private static Dictionary<string, int> KINGDOM_SKILL_EFFECT_WEIGHT;

    private static Dictionary<string, int> KINGDOM_SKILL_COOLDOWN_WEIGHT;

    private static Dictionary<string, int> KINGDOM_SKILL_PUNISH_WEIGHT;

    public string Loc_Name
    {
        get { return ScriptLocalization.Get(Name, true); }
    }

    public string Loc_Desc
    {
        get { return ScriptLocalization.Get(Description, true); }
    }

    /// <summary>
    /// Appends the icon file name to the KingdomSkillIcons folder; for example, Icon "teleport"
    /// gives "Texture/KingdomSkillIcons/teleport".
    /// </summary>
    public string ImagePath
    {
        get { return "Texture/KingdomSkillIcons/" + Icon; }
    }

    /// <summary>
    /// Only force teleport and send troop forbidden are single-cast; the other KingSkillType values
    /// and any unknown string are not.
    /// </summary>
    public bool IsSingleCast
    {
        get
        {
            switch (SkillType)
            {
                case KingSkillType.ForceTeleport:
                case KingSkillType.SendTroopForbidden:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Covers the same two types as IsSingleCast, so the two properties agree for every skill.
    /// </summary>
    public bool IsHarmful
    {
        get
        {
            switch (SkillType)
            {
                case KingSkillType.ForceTeleport:
                case KingSkillType.SendTroopForbidden:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Only the two single-target types can meet a condition, and only on a tile whose TileType is
    /// City; every other skill returns false for any tile.
    /// </summary>
    public bool MeetCondition(TileData tileData)
    {
        switch (SkillType)
        {
            case KingSkillType.ForceTeleport:
            case KingSkillType.SendTroopForbidden:
                return tileData.TileType == TileType.City;
            default:
                return false;
        }
    }
}
