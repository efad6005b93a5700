/*
 * Loads main quest group rows into QuestGroupMainInfo, a QuestInfo subtype that adds nothing, so
 * code that takes QuestInfo can use them. BuildDB finds column positions from the header row and
 * fills one object per row whose key parses as a long. PushData keeps the first entry per internal
 * id, maps the string ID to it and registers it with ConfigManager.inst. Lookups by internal id or
 * string ID return null when missing. Clear empties both maps but keeps them usable for the next
 * BuildDB.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;

using UnityEngine;

/// <summary>
/// Adds no members; its own type lets this table's Dictionary hold only main group rows while each
/// row is still usable as a QuestInfo.
/// </summary>
public class QuestGroupMainInfo : QuestInfo
{
    public QuestGroupMainInfo()
        : base()
    {
    }
}

public class ConfigQuestGroupMain
{
    /// <summary>
    /// Keyed by internal id, and public for direct reads.
    /// </summary>
    public Dictionary<long, QuestGroupMainInfo> datas;
    /// <summary>
    /// Maps the string ID to the internal id; string lookups pass through datas.
    /// </summary>
    private Dictionary<string, long> dicByUniqueId;

    public ConfigQuestGroupMain()
    {
        datas = new Dictionary<long, QuestGroupMainInfo>();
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

        // Reads the same columns as ConfigQuest except quests_group_id and dialogue_id. As a
        // result groupId and DialogueId stay 0, and GetDialogues on these rows returns an empty
        // list.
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

        // Keeps the header entry out of the row loop; the caller's Hashtable is changed.
        table.Remove("headers"); // remove header
        foreach (object key in table.Keys)
        {
            QuestGroupMainInfo questGroupMainInfo = new QuestGroupMainInfo();
            // The key parses directly into internalId, and non-numeric keys are skipped.
            if (!long.TryParse(key.ToString(), out questGroupMainInfo.internalId))
                continue;

            ArrayList p = table[key] as ArrayList;
            if (p == null)
                continue;
            
            questGroupMainInfo.ID = ConfigManager.GetString(p, id);
            questGroupMainInfo.Type = ConfigManager.GetInt(p, type);
            questGroupMainInfo.Priority = ConfigManager.GetInt(p, priority);
            questGroupMainInfo.Image = ConfigManager.GetString(p, image);
            questGroupMainInfo.Category = ConfigManager.GetString(p, category);
            questGroupMainInfo.Quality = ConfigManager.GetInt(p, quality);
            questGroupMainInfo.DailyStreak = ConfigManager.GetInt(p, daily_streak);
            questGroupMainInfo.Formula = ConfigManager.GetString(p, formula);
            questGroupMainInfo.Value = ConfigManager.GetInt(p, value);
            questGroupMainInfo.Food_Payout = ConfigManager.GetInt(p, food_payout);
            questGroupMainInfo.Wood_Payout = ConfigManager.GetInt(p, wood_payout);
            questGroupMainInfo.Ore_Payout = ConfigManager.GetInt(p, ore_payout);
            questGroupMainInfo.Silver_Payout = ConfigManager.GetInt(p, silver_payout);
            questGroupMainInfo.Reward_ID_1 = ConfigManager.GetInt(p, reward_id_1);
            questGroupMainInfo.Reward_ID_2 = ConfigManager.GetInt(p, reward_id_2);
            questGroupMainInfo.Reward_Value_1 = ConfigManager.GetInt(p, reward_value_1);
            questGroupMainInfo.Reward_Value_2 = ConfigManager.GetInt(p, reward_value_2);
            // The player_xp column fills Hero_XP, and Name and Loc_Name both take loc_name_id.
            questGroupMainInfo.Hero_XP = ConfigManager.GetInt(p, player_xp);
            questGroupMainInfo.Visible = ConfigManager.GetBool(p, visible);
            questGroupMainInfo.Name = ConfigManager.GetString(p, loc_name_id);
            questGroupMainInfo.Gold_PayOut = ConfigManager.GetInt(p, gold);
            questGroupMainInfo.power = ConfigManager.GetInt(p, power);
            questGroupMainInfo.normalChance = ConfigManager.GetDouble(p, normal_chance);
            questGroupMainInfo.refreshChance = ConfigManager.GetDouble(p, refresh_chance);
            questGroupMainInfo.LinkHudId = ConfigManager.GetInt(p, goto_id);
            questGroupMainInfo.Loc_Name = ConfigManager.GetString(p, loc_name_id);
            questGroupMainInfo.Loc_Desc = ConfigManager.GetString(p, loc_description_id);

            PushData(questGroupMainInfo.internalId, questGroupMainInfo.ID, questGroupMainInfo);
        }
    }

    public Dictionary<long, QuestGroupMainInfo>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    void PushData(long internalId, string uniqueId,QuestGroupMainInfo data)
    {
        // The first entry per internal id wins and a later duplicate is dropped without a log. A
        // repeated string ID stays bound to the earlier internal id.
        if (!datas.ContainsKey(internalId))
        {
            datas.Add(internalId, data);
            if (!dicByUniqueId.ContainsKey(uniqueId))
            {
                dicByUniqueId.Add(uniqueId, internalId);
            }
            // Only accepted rows are registered with ConfigManager.
            ConfigManager.inst.AddData(internalId, data);
        }
    }

    public void Clear()
    {
        // The maps are emptied, not replaced, so lookups after Clear return null instead of
        // throwing.
        datas.Clear();
        dicByUniqueId.Clear();
    }

    public QuestGroupMainInfo GetData(long internalId)
    {
        // Unlike ConfigQuest there is no alliance fallback here, so a missing id gives null.
        if (datas.ContainsKey(internalId))
        {
            return datas[internalId];
        }
        return null;
    }

    public QuestGroupMainInfo GetData(string uniqueId)
    {
        // Unknown string IDs give null. Known ones resolve to the internal id and then read datas.
        if (!dicByUniqueId.ContainsKey(uniqueId))
        {
            return null;
        }
        return datas[dicByUniqueId[uniqueId]];
    }
}
