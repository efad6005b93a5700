/*
 * Loads gift levels from a Hashtable resource keyed by numeric internal id. Each row carries a
 * level number and a cumulative gift point threshold, and the class maps a point total to a level.
 * BuildDB reads the "gift_level" and "total_gift_value" columns and passes each row to PushData.
 * PushData drops repeated internal ids and registers each kept row with ConfigManager.inst.
 * GetLevelByPoints asks GetDataByLevel for levels 1 upward.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class ConfigGift_Level
{
    public Dictionary<long, Gift_LevelInfo> datas;

    public ConfigGift_Level()
    {
        datas = new Dictionary<long, Gift_LevelInfo>();
    }

    public void BuildDB(object res)
    {
        Hashtable resTable = res as Hashtable;
        if (resTable == null)
        {
            D.error("The Config({0}) load error ; res is not a hashtable or not exsit", GetType());
            return;
        }

        ArrayList headers = resTable["headers"] as ArrayList;
        if (headers == null)
        {
            D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", GetType());
            return;
        }

        int indexLevel = ConfigManager.GetIndex(headers, "gift_level");
        int indexPoint = ConfigManager.GetIndex(headers, "total_gift_value");

        // Removes the header entry from the caller's table so only row keys remain for the loop.
        resTable.Remove("headers");

        foreach (var key in resTable.Keys)
        {
            Gift_LevelInfo data = new Gift_LevelInfo();

            if (!long.TryParse(key.ToString(), out data.internalId)) continue; //don't log error here , it will be check if the internalID is 0 before

            ArrayList valueArr = resTable[key] as ArrayList;
            // An entry whose value is not an ArrayList is skipped.
            if (valueArr == null) continue;

            data.Gift_Level = ConfigManager.GetInt(valueArr, indexLevel);
            data.Total_Gift_Value = ConfigManager.GetInt(valueArr, indexPoint);

            PushData(data.internalId, data);
        }
    }

    public Dictionary<long, Gift_LevelInfo>.ValueCollection Values
    {
        get { return datas.Values; }
    }

    private void PushData(long internalId, Gift_LevelInfo data)
    {
        // The first row enumerated for an internal id wins; later duplicates are ignored.
        if (datas.ContainsKey(internalId)) return;

        datas.Add(internalId, data);
        ConfigManager.inst.AddData(internalId, data);
    }

    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
        }
    }

    /// <summary>
    /// The int argument widens to the long key.
    /// </summary>
    public Gift_LevelInfo GetData(int internalId)
    {
        if (datas.ContainsKey(internalId))
            return datas[internalId];
        return null;
    }

    /// <summary>
    /// Does a linear scan and returns the first match in dictionary order, or null when no row has
    /// that level.
    /// </summary>
    public Gift_LevelInfo GetDataByLevel(int level)
    {
        foreach (var item in datas)
        {
            if (item.Value.Gift_Level == level)
            {
                return item.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks levels 1 to Count in order and returns one less than the first level whose threshold
    /// exceeds points, never below 0. A missing level number is skipped. Each step rescans datas,
    /// so the cost grows with the square of the row count. Example with thresholds 0, 100 and 300:
    /// 150 points returns 2, 500 returns 3 (Count), and -5 returns 0.
    /// </summary>
    public int GetLevelByPoints(long points)
    {
        int maxLevel = datas.Count;
        int level = 1;
        for (int i = 0; i < maxLevel; i++)
        {
            var data = GetDataByLevel(level);
            if (data != null)
            {
                if (points < data.Total_Gift_Value)
                {
                    return Math.Max(0, level - 1);
                }
            }

            ++level;
        }

        // Reached only when no threshold exceeded points, so the result is the row count rather
        // than a stored level number.
        return maxLevel;
    }
}
