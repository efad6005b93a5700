using System;
using System.Collections.Generic;
using DB;

/// <summary>
/// The player's dragon (PlayerData.dragonController): its server actions through DragonAPI and the
/// lookups on the learned skills (DB_DragonSkill) against the skill config.
/// </summary>
public class DragonController
{
    private readonly DragonAPI _api;
    private bool _inited;

    public DragonController(DragonAPI api)
    {
        _api = api;
    }

    public void Init()
    {
        if (!_inited)
        {
            _api.Initialize();
            _inited = true;
        }
    }

    public void CollectDragon(long buildingId, Action<object> callback)
    {
        _api.CollectDragon(buildingId, callback);
    }

    public void RenameDragon(string name, Action<object> callback)
    {
        _api.Rename(name, callback);
    }

    /// <summary>
    /// Upgrades to the skill of the given config id (the next level of its group).
    /// </summary>
    public void UpgradeSkill(long skillMainId, Action<object> callback)
    {
        _api.UpgradeSkill(skillMainId, callback);
    }

    /// <summary>
    /// The highest level learned in the group, 0 when none; unless all, levels that cannot be
    /// learned (is_learn false) are skipped.
    /// </summary>
    public int GetTopLevelofGroup(long groupId, bool all)
    {
        ConfigDragonSkillMainInfo top = GetTopLearned(groupId, all);
        return top != null ? top.level : 0;
    }

    /// <summary>
    /// The config of the highest learnable level learned in the group, null when none is learned.
    /// </summary>
    public ConfigDragonSkillMainInfo GetLearnedTopLevelSkillOfGroup(long groupId)
    {
        return GetTopLearned(groupId, false);
    }

    /// <summary>
    /// Whether every skill slot the dragon's level unlocks is taken for the usability.
    /// </summary>
    public bool IsFull(string usability)
    {
        DragonInfo dragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level);
        int slots = dragonInfo != null ? dragonInfo.skill_slot : 0;
        int used = 0;
        List<long> bar = PlayerData.inst.dragonData.Skills.GetSkillBar(usability);
        for (int i = 0; i < bar.Count; i++)
        {
            if (bar[i] != 0)
            {
                used++;
            }
        }
        return used >= slots;
    }

    ConfigDragonSkillMainInfo GetTopLearned(long groupId, bool all)
    {
        ConfigDragonSkillMainInfo top = null;
        List<long> ids = DBManager.inst.DB_DragonSkill.GetSkillDataByGroupId(groupId);
        for (int i = 0; i < ids.Count; i++)
        {
            ConfigDragonSkillMainInfo info = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(ids[i]);
            if (info == null || (!all && !info.CanLearn))
            {
                continue;
            }
            if (top == null || info.level > top.level)
            {
                top = info;
            }
        }
        return top;
    }
}
