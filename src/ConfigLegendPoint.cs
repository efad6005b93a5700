/*
 * Maps accumulated legend XP to a legend level using a table of level thresholds. BuildDB parses
 * the rows, then copies them into a list sorted by totalXP ascending. GetLegendLevelByXP scans
 * that list, and the max-level helpers read its last entry. BuildDB must run first, and the
 * threshold table must be non-empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class LegendPointInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "legend_level")]
    public int legendLevel;
    [ConfigAttribute(Name = "total_xp")]
    public int totalXP;
    [ConfigAttribute(Name = "power")]
    public int power;
    [ConfigAttribute(Name = "skill_points")]
    public int skillPoints;
}

public class ConfigLegendPoint
{
    private Dictionary<string, LegendPointInfo> datas;
    private Dictionary<long, LegendPointInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();
    /// <summary>
    /// Not reset by Clear, so level queries keep working on the last built data.
    /// </summary>
    private List<LegendPointInfo> pointList;

    public void BuildDB(object res)
    {
        parse.Parse<LegendPointInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
        pointList = new List<LegendPointInfo>();
        var enumer = dicByUniqueId.GetEnumerator();
        while(enumer.MoveNext())
        {
            pointList.Add(enumer.Current.Value);
        }
        pointList.Sort(Compare);
    }

    private static int Compare(LegendPointInfo a, LegendPointInfo b)
    {
        return a.totalXP - b.totalXP;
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
    }

    /// <summary>
    /// Returns the level below the first threshold above xp, and that threshold as nextXp. With
    /// level 1 at 0, level 2 at 100 and level 3 at 250, xp 120 gives level 2 and nextXp 250. Xp 300
    /// passes every threshold and falls back to level 3 with nextXp 250. The result only matches
    /// the table if legendLevel rises with totalXP.
    /// </summary>
    public int GetLegendLevelByXP(long xp, out long nextXp)
    {
        int level = GetLegendMaxLevel();
        nextXp = GetLegenMaxPoint();
        int count = pointList.Count;
        for(int i=0; i<count; i++)
        {
            var p = pointList[i];
            if(xp < p.totalXP)
            {
                level = p.legendLevel - 1;
                nextXp = p.totalXP;
                break;
            }
        }
        return level;
    }

    public int GetLegendMaxLevel()
    {
        return this.pointList[this.pointList.Count - 1].legendLevel;
    }

    public int GetLegenMaxPoint()
    {
        return this.pointList[this.pointList.Count - 1].totalXP;
    }

    public LegendPointInfo GetLegendPointInfo(long internalId)
    {
        if (this.dicByUniqueId != null && this.dicByUniqueId.ContainsKey(internalId))
        {
            return this.dicByUniqueId[internalId];
        }
        return null;
    }

    public LegendPointInfo GetLegendPointInfo(string id)
    {
        if (this.datas.ContainsKey(id))
            return this.datas[id];
        return null;
    }
}
