/*
 * Holds a battle participant's identity and per-unit troop counts, and turns those counts into
 * totals. Each troop map goes from a unit id to a count stored as text, and every sum parses with
 * Int64.TryParse, so a missing or unreadable count adds 0. CalculatePowerLost and
 * SummarizeTroopDetail look each unit id up in ConfigManager's unit statistics and skip ids that
 * have no entry, while the plain sums do not. SummarizeTroopDetail fills a caller-owned dictionary
 * grouped by unit type for display.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class TroopDetail
{
    public string uid = null;
    public string name = null;
    public string acronym = null;
    public string portrait = null;
    public string icon = null;
    public int lord_title = 0;
    public int lord_level = 0;
    public List<Hashtable> legends = null;
    public Dictionary<string, string> kill_troops = null;
    public Dictionary<string, string> start_troops = null;
    public Dictionary<string, string> end_troops = null;
    public Dictionary<string, string> wounded_troops = null;
    public Hashtable dragon = null;
    public string legend_id = null;
    public List<string> skills = null;
    /// <summary>
    /// Cache for SkillsInt64, built on its first read from skills.
    /// </summary>
    private List<Int64> skillsInt64 = null;
    public Int64 LegendInt64
    {
        get
        {
            // A null or unparsable legend_id yields 0.
            if (legend_id == null) return 0;
            Int64 tmp = 0;
            Int64.TryParse(legend_id, out tmp);
            return tmp;
        }
    }
    public List<Int64> SkillsInt64
    {
        get
        {
            if (skills == null) return null;
            // Once built, the cache is returned as is, so later edits to skills are not reflected;
            // a null skills list bypasses the cache and returns null.
            if (skillsInt64 != null) return skillsInt64;
            skillsInt64 = new List<Int64>();
            foreach (string skill in skills)
            {
                Int64 tmp = 0;
                // An unparsable skill adds 0 rather than being dropped, so the result keeps the
                // length and order of skills.
                Int64.TryParse(skill, out tmp);
                skillsInt64.Add(tmp);
            }
            return skillsInt64;
        }
    }
    /// <summary>
    /// Sums (start - end) * Power over every unit id in start_troops, and an id missing from
    /// end_troops counts as none left. Example: start "100", end "60", Power 5 adds (100 - 60) * 5
    /// = 200. Ids without a unit definition add nothing. Wounded troops are not subtracted, so here
    /// they count as lost.
    /// </summary>
    public Int64 CalculatePowerLost()
    {
        if(start_troops == null) return 0;
        Int64 powerLost = 0;
        foreach (string id in start_troops.Keys)
        {
            string end_troop = null;
            if (end_troops != null)
                end_troops.TryGetValue(id, out end_troop);
            if (end_troop == null) end_troop = "0";
            Unit_StatisticsInfo def = ConfigManager.inst.DB_Unit_Statistics.GetData(id);
            if (def != null)
            {
                Int64 total = 0;
                Int64 left = 0;
                Int64.TryParse(start_troops[id], out total);
                Int64.TryParse(end_troop, out left);
                powerLost += (total - left) * def.Power;
            }
        }
        return powerLost;
    }
    /// <summary>
    /// Unlike CalculatePowerLost, this subtracts wounded as well as survivors and needs no unit
    /// definition. Example: start 100, end 60, wounded 25 gives 100 - 60 - 25 = 15. A missing end
    /// or wounded entry subtracts nothing.
    /// </summary>
    public Int64 CalculateTroopLost()
    {
        if (start_troops == null) return 0;
        Int64 total = 0;
        foreach (string id in start_troops.Keys)
        {
            string end_troop = null;
            string wounded_troop = null;
            if (end_troops != null)
                end_troops.TryGetValue(id, out end_troop);
            if (wounded_troops != null)
                wounded_troops.TryGetValue(id, out wounded_troop);
            Int64 start_troop = 0;
            Int64.TryParse(start_troops[id], out start_troop);
            total += start_troop;
            if (end_troop != null)
            {
                Int64 survived_troop = 0;
                Int64.TryParse(end_troop, out survived_troop);
                total -= survived_troop;
            }
            if (wounded_troop != null)
            {
                Int64 wounded = 0;
                Int64.TryParse(wounded_troop, out wounded);
                total -= wounded;
            }
        }
        return total;
    }
    /// <summary>
    /// Total of all starting counts across unit ids; CalculateTroopWounded, CalculateTroopSurvived
    /// and CalculateTroopKill do the same over their own maps, each returning 0 when its map is
    /// null.
    /// </summary>
    public Int64 CalculateTroop()
    {
        if (start_troops == null) return 0;
        Int64 troopnum = 0;
        foreach (string num in start_troops.Values)
        {
            Int64 tmp = 0;
            Int64.TryParse(num, out tmp);
            troopnum += tmp;
        }
        return troopnum;
    }
    public Int64 CalculateTroopWounded()
    {
        if (wounded_troops == null) return 0;
        Int64 troopnum = 0;
        foreach (string num in wounded_troops.Values)
        {
            Int64 tmp = 0;
            Int64.TryParse(num, out tmp);
            troopnum += tmp;
        }
        return troopnum;
    }
    public Int64 CalculateTroopSurvived()
    {
        if (end_troops == null) return 0;
        Int64 troopnum = 0;
        foreach (string num in end_troops.Values)
        {
            Int64 tmp = 0;
            Int64.TryParse(num, out tmp);
            troopnum += tmp;
        }
        return troopnum;
    }
    public Int64 CalculateTroopKill()
    {
        if (kill_troops == null) return 0;
        Int64 total = 0;
        foreach (string troopKill in kill_troops.Values)
        {
            Int64 num = 0;
            Int64.TryParse(troopKill, out num);
            total += num;
        }
        return total;
    }
    /// <summary>
    /// Clears the caller's dictionary first, then adds one SoldierInfo.Data for each unit id that
    /// has a unit definition, keyed by that definition's Type. If start_troops is null, the
    /// dictionary is left empty.
    /// </summary>
    public void SummarizeTroopDetail(ref Dictionary<string, List<SoldierInfo.Data>> troopdetail)
    {
        troopdetail.Clear();
        if (start_troops == null) return;
        foreach (string troop in start_troops.Keys)
        {
            Unit_StatisticsInfo def = ConfigManager.inst.DB_Unit_Statistics.GetData(troop);
            if (def == null) continue;
            string troop_category = def.Type;
            SoldierInfo.Data soldierInfo = new SoldierInfo.Data();
            soldierInfo.icon = def.Troop_ICON;
            soldierInfo.name = I2.Loc.ScriptLocalization.Get(def.Troop_Name_LOC_ID, true);
            soldierInfo.level = Utils.GetRomaNumeralsBelowTen(def.Troop_Tier);
            soldierInfo.priority = def.Priority;
            string end_troop = null;
            string wounded_troop = null;
            string kill_troop = null;
            if (end_troops != null)
                end_troops.TryGetValue(troop, out end_troop);
            // An absent end, wounded or kill entry becomes "0", so every parse below sees a
            // number.
            if (end_troop == null) end_troop = "0";
            if (wounded_troops != null)
                wounded_troops.TryGetValue(troop, out wounded_troop);
            if (wounded_troop == null) wounded_troop = "0";
            if (kill_troops != null)
                kill_troops.TryGetValue(troop, out kill_troop);
            if (kill_troop == null) kill_troop = "0";
            Int64 start = 0;
            Int64 survived = 0;
            Int64 wounded = 0;
            Int64.TryParse(start_troops[troop], out start);
            Int64.TryParse(end_troop, out survived);
            Int64.TryParse(wounded_troop, out wounded);
            // Dead is derived, not stored: start 100, survived 60 and wounded 25 give 15.
            soldierInfo.dead = start - survived - wounded;
            // Because these parse straight into soldierInfo through out, survived, wounded and
            // kill are fields of SoldierInfo.Data.
            Int64.TryParse(end_troop, out soldierInfo.survived);
            Int64.TryParse(wounded_troop, out soldierInfo.wounded);
            Int64.TryParse(kill_troop, out soldierInfo.kill);
            if (troopdetail.ContainsKey(troop_category))
            {
                troopdetail[troop_category].Add(soldierInfo);
            }
            else
            {
                List<SoldierInfo.Data> list = new List<SoldierInfo.Data>();
                list.Add(soldierInfo);
                troopdetail.Add(troop_category, list);
            }
        }
        foreach (KeyValuePair<string, List<SoldierInfo.Data>> item in troopdetail)
        {
            // Sorts each type's list by priority, highest first, since the comparison is s2 minus
            // s1.
            item.Value.Sort((SoldierInfo.Data s1, SoldierInfo.Data s2) => { return s2.priority - s1.priority; });
        }
    }
};
