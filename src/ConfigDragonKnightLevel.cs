/*
 * Loads one row per dragon-knight level with its experience, power and stat values. BuildDB keys
 * the rows by their dragonKnightLevel member and also copies every non-null row into a list.
 * GetDragonKnightLevelInfoList returns that list directly and DragonKnightMaxLevel counts it. All
 * lookups depend on BuildDB having filled the dictionaries first.
 */
using System.Collections;
using System.Collections.Generic;

public class DragonKnightLevelInfo
{
    public long internalId;

    [Config(Name = "dragon_knight_level")]
    public int dragonKnightLevel;
    [Config(Name = "skill_points")]
    public int skillPoints;
    [Config(Name = "total_experience")]
    public long totalExperience;
    [Config(Name = "power")]
    public long power;
    [Config(Name = "strength")]
    public int strength;
    [Config(Name = "intelligent")]
    public int intelligent;
    [Config(Name = "armor")]
    public int armor;
    [Config(Name = "constitution")]
    public int constitution;
    [Config(Name = "attack")]
    public int attack;
    [Config(Name = "defence")]
    public int defence;
    [Config(Name = "health")]
    public int health;
    [Config(Name = "mana")]
    public int mana;
    [Config(Name = "magic")]
    public int magic;
    [Config(Name = "health_recovery")]
    public int healthRecovery;
    [Config(Name = "mana_recovery")]
    public int manaRecovery;
    [Config(Name = "dungeon_stamina")]
    public int dungeonStamina;
 
}

public class ConfigDragonKnightLevel
{
    private Dictionary<string, DragonKnightLevelInfo> datas;
    private Dictionary<long, DragonKnightLevelInfo> dicByUniqueId;
    private List<DragonKnightLevelInfo> dragonKnightLevelInfoList = new List<DragonKnightLevelInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        // Passing "dragonKnightLevel" as the key member is what lets GetByLevel find a row by the
        // level's string form.
        parse.Parse<DragonKnightLevelInfo, string>(res as Hashtable, "dragonKnightLevel", out datas, out dicByUniqueId);

        foreach (var item in datas.Values)
        {
            if (item == null)
                continue;

            if (!string.IsNullOrEmpty(item.dragonKnightLevel.ToString()))
                dragonKnightLevelInfoList.Add(item);
        }
    }

    public List<DragonKnightLevelInfo> GetDragonKnightLevelInfoList()
    {
        // Returns the internal list itself, so changes a caller makes to it alter what later
        // callers see.
        return dragonKnightLevelInfoList;
    }

    public DragonKnightLevelInfo Get(long interalId)
    {
        if (dicByUniqueId.ContainsKey(interalId))
            return dicByUniqueId[interalId];
        return null;
    }

    public DragonKnightLevelInfo Get(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    /// <summary>
    /// Uses the indexer, so a level with no row throws KeyNotFoundException rather than returning
    /// null; level 5 looks up "5".
    /// </summary>
    public DragonKnightLevelInfo GetByLevel(long level)
    {
        return datas[level.ToString()];
    }

    public int DragonKnightMaxLevel
    {
        // Counts loaded rows, so it equals the top level only when levels run from 1 without gaps;
        // for example, rows 1 to 60 give 60.
        get
        {
            return dragonKnightLevelInfoList.Count;
        }
    }
}
