/*
 * Defines the quest row type QuestInfo and ConfigQuest, which fills it from a config table.
 * BuildDB finds each column's position from the header row and builds one QuestInfo per row whose
 * key parses as a long. PushData keeps the first entry per internal id, maps the string ID to that
 * internal id and registers the quest with ConfigManager.inst. Lookups by internal id fall back to
 * the alliance quest table held by ConfigManager, while lookups by string ID consult only this
 * table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Plain data for one quest row. Every field is public and is set field by field by the table
/// loaders, and QuestGroupMainInfo reuses it unchanged.
/// </summary>
public class QuestInfo
{
    public long internalId;
    public string ID;
    public int Type;
    public int Priority;
    public string Prerequisite;
    public string Image;
    public string Category;
    public int Quality;

    //Requirement
    public class Requirement
    {
        public RequirementType Requirement_Type;
        public string Requirement_ID;
        public int Requirement_Value;
    }

    /// <summary>
    /// BuildDB does not set this list, so on a quest it loads the list is null.
    /// </summary>
    public List<Requirement> requirements;

    //Reward
    public int Food_Payout;
    public int Wood_Payout;
    public int Ore_Payout;
    public int Silver_Payout;
    public int Gold_PayOut;

    public long Reward_ID_1;
    public int Reward_ID_2;
    public int Reward_Value_1;
    public int Reward_Value_2;

    public int DailyStreak;
    public bool Visible;
    public string Name;
    public string Brief;
    public string Description;
    public int LinkHudId;
    public long DialogueId;
    public int power;

    public double normalChance;
    public double refreshChance;
    public string Formula;
    public int Value;
   
    public string Loc_Name;
    public string Loc_Desc;

    public int groupId;

    public int Hero_XP;

    public int Honor;

    public int Alliance_XP;

    public int Alliance_Fund;

    public int Duration_Time;

    public List<long> GetDialogues()
    {
        // Returns a fresh list on each call, holding DialogueId only when it is positive; zero or
        // a negative value yields an empty list.
        List<long> dialogues = new List<long>();
        if (DialogueId > 0)
		    dialogues.Add(DialogueId);
        return dialogues;
    }

    /// <summary>
    /// Values run from 0 as the trailing comments show, so COUNT is 9 and equals the number of
    /// categories before it. The loader keeps Category as a string and does not convert it to this
    /// enum.
    /// </summary>
    public enum Cat
    {
        Build,         //0
        March,         //1
        Train,         //2
        Research,      //3
        Daily,         //4
        Alliance,      //5
        PVE,           //6
        PVP,           //7
        Resource,      //8
        COUNT
    }

    /// <summary>
    /// Only the first member has an explicit value and the rest count up from it, so pve is 1 and
    /// event_pve is 14.
    /// </summary>
    public enum RequirementType
    {
        event_building_built = 0,//完成某项建筑的建造
        pve,//战胜某个精灵关卡
        event_unit_trained,
        timer,
        player,
        resource,
        alliance,
        event_research_finished,
        daily,
        alliance_point,
        daily_point,
        event_march,
        event_alliance_joined,
        event_unit_killed,
        event_pve,
    }
}

public class ConfigQuest
{
    /// <summary>
    /// Keyed by internal id, and public so callers can read or iterate it directly.
    /// </summary>
    public Dictionary<long, QuestInfo> datas;
    /// <summary>
    /// Maps the string ID to the internal id, so string lookups go through datas.
    /// </summary>
    private Dictionary<string, long> dicByUniqueId;

    public ConfigQuest()
    {
        datas = new Dictionary<long, QuestInfo>();
        dicByUniqueId = new Dictionary<string, long>();
    }

    public void BuildDB(System.Object res)
    {
        Hashtable table = res as Hashtable;
        if (table == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
            return;
        }

        ArrayList headers = table["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", this.GetType());
            return;
        }

        int id = ConfigManager.GetIndex(headers, "id");
        int type = ConfigManager.GetIndex(headers, "type");
        int priority = ConfigManager.GetIndex(headers, "priority");
        int image = ConfigManager.GetIndex(headers, "image");
        int category = ConfigManager.GetIndex(headers, "category");
        int quality = ConfigManager.GetIndex(headers, "quality");
        int food_payout = ConfigManager.GetIndex(headers, "food_payout");
        int wood_payout = ConfigManager.GetIndex(headers, "wood_payout");
        int ore_payout = ConfigManager.GetIndex(headers, "ore_payout");
        int silver_payout = ConfigManager.GetIndex(headers, "silver_payout");
        int gold = ConfigManager.GetIndex(headers, "gold");
        int reward_id_1 = ConfigManager.GetIndex(headers, "reward_id_1");
        int reward_id_2 = ConfigManager.GetIndex(headers, "reward_id_2");
        int reward_value_1 = ConfigManager.GetIndex(headers, "reward_value_1");
        int reward_value_2 = ConfigManager.GetIndex(headers, "reward_value_2");
        int player_xp = ConfigManager.GetIndex(headers, "player_xp");
        int visible = ConfigManager.GetIndex(headers, "visible");
        int loc_name_id = ConfigManager.GetIndex(headers, "loc_name_id");
        int power = ConfigManager.GetIndex(headers, "power");
        int normal_chance = ConfigManager.GetIndex(headers, "normal_chance");
        int refresh_chance = ConfigManager.GetIndex(headers, "refresh_chance");
        int daily_streak = ConfigManager.GetIndex(headers, "daily_streak");       
        int goto_id = ConfigManager.GetIndex(headers, "goto_id");
        int formula = ConfigManager.GetIndex(headers, "formula");
        int value = ConfigManager.GetIndex(headers, "value");
        int loc_description_id = ConfigManager.GetIndex(headers, "loc_description_id");
        int quests_group_id = ConfigManager.GetIndex(headers, "quests_group_id");
        int dialogueId = ConfigManager.GetIndex(headers, "dialogue_id");

        // Removing the header entry stops it being read as a row; the caller's Hashtable is
        // changed.
        table.Remove("headers"); // remove header
        foreach (object key in table.Keys)
        {
            QuestInfo questInfo = new QuestInfo();
            // The row key is parsed straight into the new quest's internalId. Keys that are not
            // longs are skipped along with the half-built object.
            if (!long.TryParse(key.ToString(), out questInfo.internalId))
                continue;
            ArrayList p = table[key] as ArrayList;
            if (p == null)
                continue;

            questInfo.ID = ConfigManager.GetString(p, id);
            questInfo.Type = ConfigManager.GetInt(p, type);
            questInfo.Priority = ConfigManager.GetInt(p, priority);
            questInfo.Image = ConfigManager.GetString(p, image);
            questInfo.Category = ConfigManager.GetString(p, category);
            questInfo.Quality = ConfigManager.GetInt(p, quality);
            questInfo.DailyStreak = ConfigManager.GetInt(p, daily_streak);
            questInfo.Formula = ConfigManager.GetString(p, formula);
            questInfo.Value = ConfigManager.GetInt(p, value);
            questInfo.Food_Payout = ConfigManager.GetInt(p, food_payout);
            questInfo.Wood_Payout = ConfigManager.GetInt(p, wood_payout);
            questInfo.Ore_Payout = ConfigManager.GetInt(p, ore_payout);
            questInfo.Silver_Payout = ConfigManager.GetInt(p, silver_payout);
            // Reward_ID_1 is a long but is read with GetInt, so from this table it only receives
            // values in int range.
            questInfo.Reward_ID_1 = ConfigManager.GetInt(p, reward_id_1);
            questInfo.Reward_ID_2 = ConfigManager.GetInt(p, reward_id_2);
            questInfo.Reward_Value_1 = ConfigManager.GetInt(p, reward_value_1);
            questInfo.Reward_Value_2 = ConfigManager.GetInt(p, reward_value_2);
            // The player_xp column fills Hero_XP.
            questInfo.Hero_XP = ConfigManager.GetInt(p, player_xp);
            questInfo.Visible = ConfigManager.GetBool(p, visible);
            // Name and Loc_Name both come from the loc_name_id column. Honor, Alliance_XP,
            // Alliance_Fund and Duration_Time have no column here and stay 0.
            questInfo.Name = ConfigManager.GetString(p, loc_name_id);
            questInfo.Gold_PayOut = ConfigManager.GetInt(p, gold);
            questInfo.power = ConfigManager.GetInt(p, power);
            questInfo.normalChance = ConfigManager.GetDouble(p, normal_chance);
            questInfo.refreshChance = ConfigManager.GetDouble(p, refresh_chance);
            questInfo.LinkHudId = ConfigManager.GetInt(p, goto_id);
            questInfo.DialogueId = ConfigManager.GetInt(p, dialogueId);
            questInfo.Loc_Name = ConfigManager.GetString(p, loc_name_id);
            questInfo.Loc_Desc = ConfigManager.GetString(p, loc_description_id);
            questInfo.groupId = ConfigManager.GetInt(p, quests_group_id);

            PushData(questInfo.internalId, questInfo.ID, questInfo);
        }
    }

    public Dictionary<long, QuestInfo>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    void PushData(long internalId, string uniqueId, QuestInfo data)
    {
        // The first row per internal id wins and a later duplicate is dropped silently. A repeated
        // string ID keeps pointing at the earlier internal id.
        if (!datas.ContainsKey(internalId))
        {
            datas.Add(internalId, data);
            if (!dicByUniqueId.ContainsKey(uniqueId))
            {
                dicByUniqueId.Add(uniqueId, internalId);
            }
            // Each accepted quest is also registered with the shared ConfigManager.
            ConfigManager.inst.AddData(internalId, data);
        }
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
        }
    }

    /// <summary>
    /// Checks this table first, then the alliance quest table, and returns null when neither holds
    /// the id.
    /// </summary>
    public QuestInfo GetData(long internalId)
    {
        if (datas.ContainsKey(internalId))
        {
            return datas[internalId];
        }
        else if (ConfigManager.inst.DB_AllianceQuest.Contains(internalId))
        {
            return ConfigManager.inst.DB_AllianceQuest.GetQuestInfo(internalId);
        }
        return null;
    }

    public QuestInfo GetData(string uniqueId)
    {
        // Returns null for an unknown ID; this path has no alliance fallback.
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            return null;
        }
        return datas[dicByUniqueId[uniqueId]];
    }
}
