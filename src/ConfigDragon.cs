/*
 * Loads the dragon table and answers queries over its rows: lookups by internal id, string id or
 * level, plus scans for tendency skill levels and skill slot unlocks. BuildDB passes the raw
 * Hashtable to a ConfigParseEx and then builds a level cache from that parser, so BuildDB must run
 * before any query. Every row fetch goes through GetDragonInfo, and the scans walk the parser's
 * internal ids and filter the rows. Level lookups are memoized in _dragonByLevel, which Clear
 * empties without touching the parsed table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the dragon table; ConfigAttribute fields are filled from the named columns, and
/// internalId is written by ConfigDragon.GetDragonInfo each time the row is fetched.
/// </summary>
public class DragonInfo
{
    /// <summary>
    /// Internal identification name. Could be assigned at DBManager.LoadTable
    /// </summary>
    public long internalId;

    /// <summary>
    /// id
    /// </summary>
    [ConfigAttribute(Name = "id")]
    public string ID;

    /// <summary>
    /// level
    /// </summary>
    [ConfigAttribute(Name = "level")]
    public int level;

    /// <summary>
    /// exp
    /// </summary>
    [ConfigAttribute(Name = "exp")]
    public int exp;

    [ConfigAttribute(Name = "level_boost")]
    public float level_boost;

    /// <summary>
    /// age
    /// </summary>
    [ConfigAttribute(Name = "age")]
    public int age;

    /// <summary>
    /// power
    /// </summary>
    [ConfigAttribute(Name = "power")]
    public int power;

    /// <summary>
    ///  skill_slot
    /// </summary>
    [ConfigAttribute(Name = "skill_slot")]
    public int skill_slot;

    /// <summary>
    /// tendency_min
    /// </summary>
    [ConfigAttribute(Name = "tendency_min")]
    public int tendency_min;

    [ConfigAttribute(Name = "min_light_1")]
    public float min_light_1;

    [ConfigAttribute(Name = "min_light_2")]
    public float min_light_2;

    [ConfigAttribute(Name = "min_dark_1")]
    public float min_dark_1;

    [ConfigAttribute(Name = "min_dark_2")]
    public float min_dark_2;

    /// <summary>
    /// tendency_skill_level
    /// </summary>
    [ConfigAttribute(Name = "tendency_skill_level")]
    public int tendency_skill_level;

    /// <summary>
    /// tendency_skill_rate
    /// </summary>
    [ConfigAttribute(Name = "tendency_skill_rate")]
    public float tendency_skill_rate;


    [ConfigAttribute(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;

    [ConfigAttribute(Name = "tendency_light_1_min")]
    public int tendency_light_1_min;
    [ConfigAttribute(Name = "tendency_light_2_min")]
    public int tendency_light_2_min;
    [ConfigAttribute(Name = "tendency_dark_1_min")]
    public int tendency_dark_1_min;
    [ConfigAttribute(Name = "tendency_dark_2_min")]
    public int tendency_dark_2_min;


}


public class ConfigDragon
{
    private ConfigParseEx<DragonInfo> _parse = new ConfigParseEx<DragonInfo>();

    private ConfigFieldCache<int> _levelCache = new ConfigFieldCache<int>();

    public void BuildDB(object res)
    {
        _parse.Initialize(res as Hashtable);
        // This cache is built from the parser initialized just above and is keyed on the "level"
        // column; GetDragonInfoByLevel reads each row's level through it.
        _levelCache.Initialize(_parse, "level");
    }

    /// <summary>
    /// Builds a new list in the parser's internal-id order, so each row carries its internalId.
    /// </summary>
    public List<DragonInfo> GetDragonInfoList()
    {
        List<DragonInfo> dragonInfos = new List<DragonInfo>();
        List<int> ids = _parse.InternalIds;
        for (int i = 0; i < ids.Count; i++)
        {
            DragonInfo info = GetDragonInfo(ids[i]);
            dragonInfos.Add(info);
        }
        return dragonInfos;
    }

    /// <summary>
    /// Returns null when the parser has no row for the id; otherwise writes the id onto the row
    /// before returning it.
    /// </summary>
    public DragonInfo GetDragonInfo(long internalId)
    {
        DragonInfo item = _parse.Get(internalId);
        if (item != null)
        {
            item.internalId = internalId;
        }
        return item;
    }

    public DragonInfo GetDragonInfo(string id)
    {
        int key = _parse.s2i(id);
        return GetDragonInfo(key);
    }

    /// <summary>
    /// The first call for a level scans every row's cached level and stores the matching row in
    /// _dragonByLevel. When nothing matches, info stays null and nothing is stored, so the next
    /// call for that level scans again.
    /// </summary>
    public DragonInfo GetDragonInfoByLevel(long level)
    {
        DragonInfo info;
        if (!_dragonByLevel.TryGetValue(level, out info))
        {
            List<int> ids = _parse.InternalIds;
            for (int i = 0; i < ids.Count; i++)
            {
                int id = ids[i];
                int current = _levelCache.Get(id);
                if (current == level)
                {
                    info = GetDragonInfo(id);
                    _dragonByLevel.Add(level, info);
                }
            }
        }

        return info;
    }

    /// <summary>
    /// Gives the lowest dragon level among rows whose tendency_skill_level equals the argument. For
    /// example, matches at levels 8 and 5 give 5, and with no match the result stays int.MaxValue.
    /// </summary>
    public int GetDragonTendencySkillLevelLimit(int tendencySkillLevel)
    {
        List<DragonInfo> dragonInfos = GetDragonInfosByTendencySkillLevel(tendencySkillLevel);
        int lvLimit = int.MaxValue;
        for (int i = 0; i < dragonInfos.Count; i++)
        {
            if (dragonInfos[i].level < lvLimit)
            {
                lvLimit = dragonInfos[i].level;
            }
        }
        return lvLimit;
    }

    /// <summary>
    /// With no matching row the limit is int.MaxValue, and that level is what gets looked up.
    /// </summary>
    public DragonInfo GetDragonTendencySkillUnlockLevel(int tendencySkillLevel)
    {
        int lvLimit = GetDragonTendencySkillLevelLimit(tendencySkillLevel);
        return GetDragonInfoByLevel(lvLimit);
    }

    public int GetDragonTendencySkillLevelCount()
    {
        // The dictionary is used as a set, so Count is the number of distinct tendency_skill_level
        // values; values 0, 1, 1 and 2 give 3.
        Dictionary<int, int> tendencySkillLevels = new Dictionary<int, int>();
        List<int> ids = _parse.InternalIds;
        for (int i = 0; i < ids.Count; i++)
        {
            DragonInfo info = GetDragonInfo(ids[i]);
            tendencySkillLevels[info.tendency_skill_level] = info.tendency_skill_level;
        }
        return tendencySkillLevels.Count;
    }

    private List<DragonInfo> GetDragonInfosByTendencySkillLevel(int tendencySkillLevel)
    {
        List<DragonInfo> dragonInfos = new List<DragonInfo>();
        List<int> ids = _parse.InternalIds;
        for (int i = 0; i < ids.Count; i++)
        {
            DragonInfo info = GetDragonInfo(ids[i]);
            if (info.tendency_skill_level == tendencySkillLevel)
            {
                dragonInfos.Add(info);
            }
        }
        return dragonInfos;
    }

    public int GetSlotUnlockLevel(int slotIndex)
    {
        // slotIndex is zero-based while skill_slot is a count, so index 0 needs skill_slot of at
        // least 1. The result is the lowest level with enough slots, or int.MaxValue if no row has
        // that many.
        int slot_num = slotIndex + 1;
        int minLv = int.MaxValue;
        List<int> ids = _parse.InternalIds;
        for (int i = 0; i < ids.Count; i++)
        {
            DragonInfo curInfo = GetDragonInfo(ids[i]);
            if (curInfo.skill_slot >= slot_num)
            {
                minLv = Math.Min(curInfo.level, minLv);
            }
        }
        return minLv;
    }

    private Dictionary<long, DragonInfo> _dragonByLevel = new Dictionary<long, DragonInfo>();

    /// <summary>
    /// Only the level memo is dropped; the parsed rows and the level cache stay in place.
    /// </summary>
    public void Clear()
    {
        _dragonByLevel.Clear();
    }
}
