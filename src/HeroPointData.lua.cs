/*
 * One hero level row mapped by ConfigAttribute column names, with read-only properties over its
 * fields.
 */
using UnityEngine;
public class HeroPointData
{
    public int _internalID;

    /// <summary>
    /// Kept as text because ConfigHeroPoint keys its table by this value and looks levels up with
    /// number.ToString().
    /// </summary>
    [ConfigAttribute(Name = "hero_level")]
    public string _level;

    [ConfigAttribute(Name = "skill_points")]
    public int    _skillPoints;

    /// <summary>
    /// LevelForXP compares experience against this total, where level N is reached once xp is at
    /// least this value.
    /// </summary>
    [ConfigAttribute(Name = "total_experience")]
    public long   _experienceRequired;

    [ConfigAttribute(Name = "power")]
    public int    _power;
    
    [ConfigAttribute(Name = "Rewards", CustomParse=true, CustomType=typeof(Reward))]
    public Reward Rewards;
    
    /// <summary>
    /// The properties below only read the matching fields and never convert or validate them.
    /// </summary>
    public string Level
    {
        get
        {
            return _level;
        }
    }

    public int SkillPoints
    {
        get
        {
            return _skillPoints;
        }
    }

    public long ExperienceRequired
    {
        get
        {
            return _experienceRequired;
        }
    }

    public int Power
    {
        get
        {
            return _power;
        }
    }
}
