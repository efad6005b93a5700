/*
 * Loads the main dragon skill table, one row per skill level, and indexes it by string ID, by
 * internal id, and by group id then level. Level lookups hide rows whose CanLearn is false unless
 * the caller asks for all rows. The min-level, max-level and upgrade queries all build on that
 * lookup. GetCurrentMaxLevSkillByGrounpId joins the skill ids the player holds in DB_DragonSkill
 * with these rows. CheckCanUpgrade compares the next level's cost with the dragon's dark or light
 * points.
 */
using System;
using System.Collections;
using System.Collections.Generic;


public class ConfigDragonSkillMainInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "group_id")]
    public long group_id;
    [Config(Name = "level")]
    public int level;
    [Config(Name = "req_id")]
    public long req_id;
    [Config(Name = "req_dragon_level")]
    public int req_dragon_level;
    /// <summary>
    /// Points needed to reach this level; CheckCanUpgrade compares this with the dragon's
    /// DarkPoint.
    /// </summary>
    [Config(Name = "dark")]
    public int dark;
    /// <summary>
    /// Compared with the dragon's LightPoint in CheckCanUpgrade, but only when dark is not
    /// positive.
    /// </summary>
    [Config(Name = "light")]
    public int light;
    [Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefit;
    [Config(Name = "power")]
    public int power;
    /// <summary>
    /// When false, GetSkillMainInfoOfGrounpByLevel returns null for this row unless all is true, so
    /// CheckIsMaxLev treats the level before it as the maximum.
    /// </summary>
    [Config(Name = "is_learn")]
    public bool CanLearn;
    [Config(Name = "cost_item_id1")]
    public long item_id1;
    [Config(Name = "cost_item_count1")]
    public int item_count1;
    [Config(Name = "cost_item_id2")]
    public long item_id2;
    [Config(Name = "cost_item_count2")]
    public int item_count2;
    [Config(Name = "cost_item_id3")]
    public long item_id3;
    [Config(Name = "cost_item_count3")]
    public int item_count3;
}
public class ConfigDragonSkillMain
{
    private Dictionary<string, ConfigDragonSkillMainInfo> datas;
    private Dictionary<long, ConfigDragonSkillMainInfo> dicByUniqueId;
    

    private ConfigParse parse = new ConfigParse();
    private List<ConfigDragonSkillMainInfo> dragonSkills = new List<ConfigDragonSkillMainInfo>();
    /// <summary>
    /// Maps group_id to a map of level to row; BuildDB fills it and Clear empties it.
    /// </summary>
    Dictionary<long, Dictionary<int, ConfigDragonSkillMainInfo>> skillMainInfoListofGroup = new Dictionary<long, Dictionary<int, ConfigDragonSkillMainInfo>>();
    public List<ConfigDragonSkillMainInfo> DragonSkills
    {
        get
        {
            return dragonSkills;
        }
    }

    public void BuildDB(object res)
    {
        this.parse.Parse<ConfigDragonSkillMainInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);
        foreach (var kvp in datas)
        {
            dragonSkills.Add(kvp.Value);
            if(!skillMainInfoListofGroup.ContainsKey(kvp.Value.group_id))
            {
                skillMainInfoListofGroup.Add(kvp.Value.group_id, new Dictionary<int, ConfigDragonSkillMainInfo>());
            }
            // Dictionary.Add throws ArgumentException when two rows share a group_id and a level.
            skillMainInfoListofGroup[kvp.Value.group_id].Add(kvp.Value.level,kvp.Value);
        }
    }
    public ConfigDragonSkillMainInfo GetSkillMainInfo(long internalID)
    {
        ConfigDragonSkillMainInfo info;
        dicByUniqueId.TryGetValue(internalID, out info);
        return info;
    }
    public Dictionary<int,ConfigDragonSkillMainInfo> GetSkillMainInfosofGroup(long groupID)
    {
        // Returns the stored inner map; the indexer throws KeyNotFoundException for a group with
        // no rows.
        return skillMainInfoListofGroup[groupID];
    }
    public ConfigDragonSkillMainInfo GetSkillMainInfoOfGrounpByLevel(long groupID, int level, bool all = false)
    {
        // The indexer throws for an unknown group. Example: a level 2 row with CanLearn false
        // returns null, but with all true the row is returned.
        if (skillMainInfoListofGroup[groupID].ContainsKey(level))
        {
            ConfigDragonSkillMainInfo info = skillMainInfoListofGroup[groupID][level];
            if (all)
            {
                return info;
            }
            if(info.CanLearn)
            {
                return info;
            }
        }
        return null;
    }
    public ConfigDragonSkillMainInfo GetCurrentMinLevSkillByGrounpId(long groupId)
    {
        return GetSkillMainInfoOfGrounpByLevel(groupId, 1);
    }
    public ConfigDragonSkillMainInfo GetCurrentMaxLevSkillByGrounpId(long groupId)
    {
        // Takes the skill ids the player holds in the group, keeps the learnable rows, sorts them
        // by level ascending and returns the last one. Example: held levels 1, 3, 2 sort to 1, 2,
        // 3 and the level 3 row comes back. The result is null when the id list is null or no held
        // row is learnable.
        List<long> ids = DB.DBManager.inst.DB_DragonSkill.GetSkillDataByGroupId(groupId);
        if(ids==null)
        {
            return null;
        }
        List<ConfigDragonSkillMainInfo> infos = new List<ConfigDragonSkillMainInfo>();
        for (int i = 0; i < ids.Count; i++)
        {
            int id = (int)ids[i];
            ConfigDragonSkillMainInfo info = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(id);
            if (!info.CanLearn)
            {
                continue;
            }
            infos.Add(info);
        }
        infos.Sort(CompareByLevl);
        if(infos.Count>0)
        {
            return infos[infos.Count - 1];
        }
        return null;
    }
    public bool CheckIsMaxLev(int skillId)
    {
        ConfigDragonSkillMainInfo mainInfo = GetSkillMainInfo(skillId);
        // The skill is at max level when level + 1 has no row or that row is not learnable.
        // Example: a skill at level 5 in a group whose rows stop at 5 returns true.
        ConfigDragonSkillMainInfo nextMainInfo = GetSkillMainInfoOfGrounpByLevel(mainInfo.group_id, mainInfo.level+1);
        if(nextMainInfo == null)
        {
            return true;
        }
        return false;
    }
    public bool CheckCanUpgrade(long skillId)
    {
        ConfigDragonSkillMainInfo mainInfo = GetSkillMainInfo(skillId);
        ConfigDragonSkillMainInfo nextMainInfo = GetSkillMainInfoOfGrounpByLevel(mainInfo.group_id, mainInfo.level + 1);
        if (nextMainInfo == null)
        {
            return false;
        }
        // Only one cost is checked. A positive dark cost decides alone, and light is looked at
        // only when dark is not positive. Example: dark 5 with DarkPoint 4 returns false. When
        // neither cost is positive, the upgrade is allowed.
        if(nextMainInfo.dark>0)
        {
            return nextMainInfo.dark <= PlayerData.inst.dragonData.DarkPoint;
        }
        else if(nextMainInfo.light>0)
        {
            return nextMainInfo.light <= PlayerData.inst.dragonData.LightPoint;
        }
        return true;
    }
    int CompareByLevl(ConfigDragonSkillMainInfo a, ConfigDragonSkillMainInfo b)
    {
        return a.level.CompareTo(b.level);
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
        this.dragonSkills.Clear();
        this.skillMainInfoListofGroup.Clear();
    }
}
