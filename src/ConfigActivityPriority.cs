/*
 * Picks activity priority settings by the player's stronghold level. Each ActivityPriorityInfo row
 * covers a level range and names up to eleven priority slots, each with a star value. Its getters
 * map a slot name either to that star value or to the slot's position. ConfigActivityPriority
 * selects the row whose range contains the current stronghold level, read from PlayerData.inst,
 * and falls back to the row with the highest internalId when none matches. It then hands the name
 * lookup to that row. After Clear the priority getters return 0, and the other lookups need a new
 * BuildDB.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class ActivityPriorityInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;
    [Config(Name = "start_level")]
    public int MinLevel;
    [Config(Name = "end_level")]
    public int MaxLevel;
    [Config(Name = "priority_1")]
    public string PriorityName1;
    [Config(Name = "priority_2")]
    public string PriorityName2;
    [Config(Name = "priority_3")]
    public string PriorityName3;
    [Config(Name = "priority_4")]
    public string PriorityName4;
    [Config(Name = "priority_5")]
    public string PriorityName5;
    [Config(Name = "priority_6")]
    public string PriorityName6;
    [Config(Name = "priority_7")]
    public string PriorityName7;
    [Config(Name = "priority_8")]
    public string PriorityName8;
    [Config(Name = "priority_9")]
    public string PriorityName9;
    [Config(Name = "priority_10")]
    public string PriorityName10;
    [Config(Name = "priority_11")]
    public string PriorityName11;

    [Config(Name = "priority_1_star")]
    public int PriorityStart1;
    [Config(Name = "priority_2_star")]
    public int PriorityStart2;
    [Config(Name = "priority_3_star")]
    public int PriorityStart3;
    [Config(Name = "priority_4_star")]
    public int PriorityStart4;
    [Config(Name = "priority_5_star")]
    public int PriorityStart5;
    [Config(Name = "priority_6_star")]
    public int PriorityStart6;
    [Config(Name = "priority_7_star")]
    public int PriorityStart7;
    [Config(Name = "priority_8_star")]
    public int PriorityStart8;
    [Config(Name = "priority_9_star")]
    public int PriorityStart9;
    [Config(Name = "priority_10_star")]
    public int PriorityStart10;
    [Config(Name = "priority_11_star")]
    public int PriorityStart11;

    /// <summary>
    /// Checks the slot names in order from 1 to 11 and returns the star value of the first name
    /// equal to key, or 0 if none matches. Example: if PriorityName3 equals "x",
    /// GetPriorityStart("x") returns PriorityStart3.
    /// </summary>
    public int GetPriorityStart(string key)
    {
        int output = 0;
        // String == compares by value, so a null key matches the first slot whose name is null.
        if (PriorityName1 == key)
            output = PriorityStart1;
        else if (PriorityName2 == key)
            output = PriorityStart2;
        else if (PriorityName3 == key)
            output = PriorityStart3;
        else if (PriorityName4 == key)
            output = PriorityStart4;
        else if (PriorityName5 == key)
            output = PriorityStart5;
        else if (PriorityName6 == key)
            output = PriorityStart6;
        else if (PriorityName7 == key)
            output = PriorityStart7;
        else if (PriorityName8 == key)
            output = PriorityStart8;
        else if (PriorityName9 == key)
            output = PriorityStart9;
        else if (PriorityName10 == key)
            output = PriorityStart10;
        else if (PriorityName11 == key)
            output = PriorityStart11;
        return output;
    }

    /// <summary>
    /// Uses the same scan as GetPriorityStart but returns the slot position 1 to 11, with 0 meaning
    /// the name is not listed. A name that appears in two slots gives the lower position.
    /// </summary>
    public int GetPriority(string key)
    {
        int output = 0;
        if (PriorityName1 == key)
            output = 1;
        else if (PriorityName2 == key)
            output = 2;
        else if (PriorityName3 == key)
            output = 3;
        else if (PriorityName4 == key)
            output = 4;
        else if (PriorityName5 == key)
            output = 5;
        else if (PriorityName6 == key)
            output = 6;
        else if (PriorityName7 == key)
            output = 7;
        else if (PriorityName8 == key)
            output = 8;
        else if (PriorityName9 == key)
            output = 9;
        else if (PriorityName10 == key)
            output = 10;
        else if (PriorityName11 == key)
            output = 11;
        return output;
    }
}

public class ConfigActivityPriority
{
    public Dictionary<string, ActivityPriorityInfo> datas = null;
    private Dictionary<long, ActivityPriorityInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();
    
    public void BuildDB(object res)
    {
        parse.Parse<ActivityPriorityInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// Returns 0 when no table is loaded; otherwise it selects a row as below and returns that
    /// row's star value for key.
    /// </summary>
    public int GetPriorityStart(string key)
    {
        if (datas == null || datas.Count == 0)
            return 0;
        else
        {
            // Needs PlayerData.inst to have its city and stronghold loaded. The level is tested
            // against each row's inclusive MinLevel to MaxLevel range.
            long strongholdLv = PlayerData.inst.CityData.mStronghold.mLevel;

            ActivityPriorityInfo infoData = null;
            ActivityPriorityInfo lastData = null;
            long lastInternalId = 0;
            // If ranges overlap, the row reached first while enumerating the dictionary wins.
            foreach (ActivityPriorityInfo info in datas.Values)
            {
                // Tracks the row with the highest internalId seen so far. When no range matches,
                // the loop visits every row, so this ends as the highest in the table. Example:
                // level 40 with rows for 1–10 and 11–30 picks whichever of the two has the larger
                // internalId.
                if (info.internalId > lastInternalId)
                {
                    lastInternalId = info.internalId;
                    lastData = info;
                }
                if (strongholdLv >= info.MinLevel && strongholdLv <= info.MaxLevel)
                {
                    infoData = info;
                    break;
                }
            }
            // No range matched, so the fallback row is used.
            if (infoData == null)
                infoData = lastData;
            return infoData.GetPriorityStart(key);
        }
    }

    /// <summary>
    /// Selects the row the same way as GetPriorityStart but returns the slot position instead of
    /// the star value.
    /// </summary>
    public int GetPriority(string key)
    {
        if (datas == null || datas.Count == 0)
            return 0;
        else
        {
            long strongholdLv = PlayerData.inst.CityData.mStronghold.mLevel;

            ActivityPriorityInfo infoData = null;
            ActivityPriorityInfo lastData = null;
            long lastInternalId = 0;
            foreach (ActivityPriorityInfo info in datas.Values)
            {
                if (info.internalId > lastInternalId)
                {
                    lastInternalId = info.internalId;
                    lastData = info;
                }
                if (strongholdLv >= info.MinLevel && strongholdLv <= info.MaxLevel)
                {
                    infoData = info;
                    break;
                }
            }
            if (infoData == null)
                infoData = lastData;
            return infoData.GetPriority(key);
        }
    }
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }

    }

    /// <summary>
    /// Throws if called before BuildDB or after Clear, because the table is then null.
    /// </summary>
    public bool Contains(long internalId)
    {
        return dicByUniqueId.ContainsKey(internalId);
    }

    public bool Contains(string id)
    {
        return datas.ContainsKey(id);
    }
    /// <summary>
    /// Unlike the other lookups, returns null when the table is not loaded; the int argument is
    /// widened to long for the key.
    /// </summary>
    public ActivityPriorityInfo GetItem(int internalId)
    {
        if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
        {
            return dicByUniqueId[internalId];
        }
        return null;
    }

    public ActivityPriorityInfo GetItem(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
}
