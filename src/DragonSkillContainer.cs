/*
 * Shows one category of dragon skill slots (attack, defense, gather or monster) as a row of
 * DragonSkillItem views. On first use, Refresh creates eight items under the table from the
 * prefab. It then fills each slot in one of three ways: the equipped skill id, an empty slot with
 * the category icon if the dragon's current level unlocks that slot, or a locked slot with the
 * next dragon level that raises the slot count. The category chooses the icon path, the localized
 * title, the key into the player's skill data and the tab index passed to the config dialog.
 */
using UnityEngine;
using System;
using DB;
using System.Collections.Generic;
using UI;

public class DragonSkillContainer : MonoBehaviour
{
    public UILabel title;
    public UITexture typeIcon;
    public DragonSkillItem[] skills;
    public SkillType type = SkillType.Attack;
    public UITable table;
    public DragonSkillItem SkillItemPrefab;

    /// <summary>
    /// Number of slots created when no items are assigned in the inspector.
    /// </summary>
    int MaxCount = 8;

    void Start()
    {
    }

    void Init()
    {
        // Items assigned in the inspector are kept, and items are only created when the array is
        // null or empty, so repeated Refresh calls do not add duplicate children.
        if (skills == null || skills.Length == 0)
        {
            skills = new DragonSkillItem[MaxCount];
            for(int i = 0; i < MaxCount; ++i)
            {
                GameObject item = NGUITools.AddChild(table.gameObject, SkillItemPrefab.gameObject);
                NGUITools.SetActive(item, true);
                DragonSkillItem skillItem = item.GetComponent<DragonSkillItem>();
                skills[i] = skillItem;
            }
        }
    }

    public void ConfigSkill()
    {
        DragonSkillConfigDialog.Parameter param = new DragonSkillConfigDialog.Parameter();
        param.tabIndex = GetIndex();
        UIManager.inst.OpenDlg("Dragon/DragonSkillConfigDialog", param, true);
    }

    public void Clear()
    {
        BuilderFactory.Instance.Release(typeIcon);
        for(int i = 0; i < skills.Length; i++)
        {
            DragonSkillItem skillItem = skills[i];
            skillItem.Clear();
        }
    }

    public void Refresh()
    {
        Init();
        List<long> skillData = GetSkillData();
        title.text = GetTitle();
        string iconPath = GetTypeIconPath();
        BuilderFactory.Instance.HandyBuild(typeIcon, iconPath, null);
        var dragons = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoList();
        // Sorting by ascending level makes list order match level order, so the search that starts
        // after the current level only walks through higher levels.
        dragons.Sort(CompareDragon);
        var dragon = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(PlayerData.inst.dragonData.Level);
        int curLevelSlot = dragon.skill_slot;
        // Position of the current level's entry in the sorted list; the required-level search
        // starts just after it.
        var maxLevel = dragons.IndexOf(dragon);
        int playCount = 0;
        for(int i = 0; i < skills.Length; ++i)
        {
            DragonSkillItem item = skills[i];
            // A stored id of zero or less counts as an empty slot.
            if (i < skillData.Count && skillData[i] > 0)
            {
                item.SetData(skillData[i]);
            }
            else if (curLevelSlot > i)
            {
                item.Empty(GetSkillTypeName());
            }
            else
            {
                // reqLevel stays 0 when no higher level adds a slot, and Lock then hides the
                // requirement label.
                int reqLevel = 0;
                //find the require level
                for(int j = maxLevel + 1; j < dragons.Count; ++j)
                {
                    var info = dragons[j];
                    if (info.skill_slot > curLevelSlot)
                    {
                        reqLevel = info.level;
                        break;
                    }
                }
                item.Lock(reqLevel);
                // Raising curLevelSlot makes each further locked slot look for the next level that
                // adds another slot. For example, with 3 slots now, 4 slots at level 10 and 5 at
                // level 20, index 3 gets 10, curLevelSlot becomes 4, and index 4 gets 20.
                curLevelSlot++;
            }
        }
    }

    string GetTypeIconPath()
    {
        string path = "Texture/Dragon/";
        switch(type)
        {

            case SkillType.Attack:
                path += "icon_dragon_skill_attack";
                break;
            case SkillType.Defense:
                path += "icon_dragon_skill_defense";
                break;
            case SkillType.Gather:
                path += "icon_dragon_skill_gather";
                break;
            case SkillType.Monster:
                path += "icon_dragon_skill_monster";
                break;

        }
        return path;
    }

    string GetTitle()
    {
        string value = string.Empty;
        switch (type)
        {
            case SkillType.Attack:
                value = "dragon_skill_attack_title";
                break;
            case SkillType.Defense:
                value = "dragon_skill_defense_title";
                break;
            case SkillType.Gather:
                value = "dragon_skill_gather_title";
                break;
            case SkillType.Monster:
                value = "dragon_skill_monster_title";
                break;
        }
        return I2.Loc.ScriptLocalization.Get(value);
    }

    int GetIndex()
    {
        // Attack, and any type not listed here, maps to tab 0.
        int tabIndex = 0;
        switch (type)
        {
            case SkillType.Defense:
                tabIndex = 1;
                break;
            case SkillType.Gather:
                tabIndex = 2;
                break;
            case SkillType.Monster:
                tabIndex = 3;
                break;
        }
        return tabIndex;
    }

    public enum SkillType
    {
        Attack,
        Defense,
        Gather,
        Monster
    }

    string GetSkillTypeName()
    {
        // These strings are the keys into the player's skill data, and they are also the values
        // that DragonSkillItem.Empty switches on.
        string type = string.Empty;
        switch (this.type)
        {
            case SkillType.Attack:
                type = "attack";
                break;
            case SkillType.Defense:
                type = "defend";
                break;
            case SkillType.Gather:
                type = "gather";
                break;
            case SkillType.Monster:
                type = "attack_monster";
                break;
        }
        return type;
    }

    int CompareDragon(DragonInfo a, DragonInfo b)
    {
        return a.level.CompareTo(b.level);
    }

    List<long> GetSkillData()
    {
        DragonData.DragonSkillInfo info = PlayerData.inst.dragonData.Skills;
        string type = GetSkillTypeName();

        List<long> skills = new List<long>();
        // A missing key yields an empty list, so every slot then becomes either empty or locked.
        if (info.datas.Count > 0 && info.datas.ContainsKey(type))
        {
            skills = info.datas[type];
        }
        return skills;
    }
}
