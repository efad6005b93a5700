/*
 * Loads the dragon skill group table, indexes its rows by string ID and by internal id, and splits
 * them into dark and light lists sorted by priority. BuildDB must run before the lookups. The
 * getters return the stored sorted lists themselves, so every caller sees the same instances. The
 * unlock checks combine a group row with its level-1 row from the main skill table held by
 * ConfigManager and with the player's dragon data. They pass only when that level-1 row exists and
 * is learnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;


public class ConfigDragonSkillGroup
{
    /// <summary>
    /// datas is keyed by string ID and dicByUniqueId by internal id; parse.Parse fills both, and
    /// both are null before BuildDB and after Clear.
    /// </summary>
    private Dictionary<string, ConfigDragonSkillGroupInfo> datas;
    private Dictionary<long, ConfigDragonSkillGroupInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();
    /// <summary>
    /// skillGroups holds every row in datas enumeration order, while darkSkills and lightSkills
    /// split the same rows by type.
    /// </summary>
    private List<ConfigDragonSkillGroupInfo> skillGroups = new List<ConfigDragonSkillGroupInfo>();
    private List<ConfigDragonSkillGroupInfo> darkSkills = new List<ConfigDragonSkillGroupInfo>();
    private List<ConfigDragonSkillGroupInfo> lightSkills = new List<ConfigDragonSkillGroupInfo>();

    public void BuildDB(object res)
    {
        this.parse.Parse<ConfigDragonSkillGroupInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);

        foreach(var kvp in datas)
        {
            skillGroups.Add(kvp.Value);
            // Only the DARK type goes to darkSkills; every other type value lands in lightSkills.
            if(kvp.Value.type == ConfigDragonSkillGroupInfo.DARK)
            {
                darkSkills.Add(kvp.Value);
            }
            else
            {
                lightSkills.Add(kvp.Value);
            }
        }

        // Sorted ascending by priority, so a row with priority 1 comes before one with 3.
        // List.Sort is not stable, so rows with equal priority may come out in any order.
        darkSkills.Sort(CompareItem);
        lightSkills.Sort(CompareItem);
    }
    private int CompareItem(ConfigDragonSkillGroupInfo a, ConfigDragonSkillGroupInfo b)
    {
        return a.priority.CompareTo(b.priority);
    }
    public ConfigDragonSkillGroupInfo GetDragonSkillGroupInfo(long internalId)
    {
        // Before BuildDB or after Clear the map is null and the result is null; an unknown id also
        // gives null through TryGetValue.
        if (this.dicByUniqueId != null)
        {
            ConfigDragonSkillGroupInfo skillGroupInfo;
            this.dicByUniqueId.TryGetValue(internalId, out skillGroupInfo);
            return skillGroupInfo;
        }
        return null;
    }
    public ConfigDragonSkillGroupInfo GetDragonSkillGroupBySkillId(long skillId)
    {
        // Resolves a skill's internal id to its main row, then resolves the row's group_id through
        // ConfigManager's group table; an unknown skill gives null.
        ConfigDragonSkillMainInfo skillInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skillId);
        return skillInfo ==null? null: ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(skillInfo.group_id);
    }
    public ConfigDragonSkillGroupInfo GetDragonSkillGroupInfo(string id)
    {
        // Unlike the long overload, this reads datas without a null check, so BuildDB must have
        // run.
        if (this.datas.ContainsKey(id))
        {
            return this.datas[id];
        }
        return null;
    }
    public List<ConfigDragonSkillGroupInfo> GetDarkDragonSkillGroupInfo()
    {
        // Returns the stored list, not a copy, so changes made by a caller alter what later calls
        // see.
        return darkSkills;
    }
    public List<ConfigDragonSkillGroupInfo> GetLightDragonSkillGroupInfo()
    {
        return lightSkills;
    }

    public bool CheckDragonSkillGroupIsUnLock(long groupId)
    {
        // Without dragon data, no group counts as unlocked.
        if(PlayerData.inst.dragonData == null)
        {
            return false;
        }

        ConfigDragonSkillGroupInfo groupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupInfo(groupId);
        if (groupInfo == null)
        {
            return false;
        }
        
        // This is also null when the level-1 row exists but has CanLearn false, because the lookup
        // hides such rows. The lookup indexes the group map directly and throws
        // KeyNotFoundException when the group has no main skill rows.
        ConfigDragonSkillMainInfo mainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfoOfGrounpByLevel(groupId, 1);
        if (mainInfo == null)
        {
            return false;
        }

        // learn_method 1 also requires the player to already hold at least one skill record of the
        // group in DB_DragonSkill; any other value needs only the dragon level. Example:
        // req_dragon_level 10 with dragon level 12 unlocks a self-taught group, but a learn_method
        // 1 group also needs a non-empty id list.
        if(groupInfo.learn_method == 1 ) //  前置式
        {
            List<long> ids = DB.DBManager.inst.DB_DragonSkill.GetSkillDataByGroupId(groupId);
            return ids != null && ids.Count > 0 && mainInfo.req_dragon_level <= PlayerData.inst.dragonData.Level;
        }
        else//自学式
        {
            return mainInfo.req_dragon_level <= PlayerData.inst.dragonData.Level;
        }
    }

    public bool IsDragonLevelSatisfied(long groupId,int LevelUpPara = 1)
    {
        if (PlayerData.inst.dragonData == null)
        {
            return false;
        }
        
        // Applies the same level test as the unlock check, without the group row or held-skill
        // requirement.
        ConfigDragonSkillMainInfo mainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfoOfGrounpByLevel(groupId, 1);
        if (mainInfo == null)
        {
            return false;
        }

        return mainInfo.req_dragon_level <= PlayerData.inst.dragonData.Level;
    }

    /// <summary>
    /// The sorted lists are emptied as well, so BuildDB can run again after Clear.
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
        this.skillGroups.Clear();
        this.darkSkills.Clear();
        this.lightSkills.Clear();
    }
}
