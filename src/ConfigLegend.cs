/*
 * Holds legend hero definitions parsed from config and exposes them by string ID, by internal ID,
 * and as an ordered list. BuildDB fills the two tables and copies every legend into a list. The
 * Legends getter sorts that list lazily on first read, ordering by required building value and
 * then by priority. LegendInfo derives localization keys and texture paths from its ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class LegendInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "priority")]
    public int priority;
    [ConfigAttribute(Name = "power")]
    public int power;
    [ConfigAttribute(Name = "Requirements", CustomParse = true, CustomType = typeof(Requirements))]
    public Requirements require;
    [ConfigAttribute(Name = "Costs", CustomParse = true, CustomType = typeof(Costs))]
    public Costs cost;
    [ConfigAttribute(Name = "gold")]
    public int gold;
    [ConfigAttribute(Name = "Skills", IsArrayList = true, NeedValueSort = true)]
    public ArrayList Skills;

    [ConfigAttribute(Name = "benefits_infantry")]
    public int Infantry;
    [ConfigAttribute(Name = "benefits_ranged")]
    public int Ranged;
    [ConfigAttribute(Name = "benefits_cavalry")]
    public int Cavalry;
    [ConfigAttribute(Name = "benefits_siege")]
    public int Siege;

    private const string IMAGE_FOLDER_PATH = "Texture/Legend/Image";
    private const string ICON_FOLDER_PATH = "Texture/Legend/Icon";

    public string Loc_Name
    {
        get
        {
            // For ID "hero_a" the key is "hero_a_name"; Loc_Desc builds "hero_a_description" the
            // same way.
            string key = string.Format("{0}_{1}", ID, "name");
            return I2.Loc.ScriptLocalization.Get(key);
        }
    }

    public string Loc_Desc
    {
        get
        {
            string key = string.Format("{0}_{1}", ID, "description");
            return I2.Loc.ScriptLocalization.Get(key);
        }
    }

    public string Image
    {
        get
        {
            // For ID "hero_a" this yields "Texture/Legend/Image/card_hero_a", and Icon gives
            // "Texture/Legend/Icon/portrait_hero_a".
            return string.Format("{0}/{1}{2}", IMAGE_FOLDER_PATH, "card_", ID);
        }
    }

    public string Icon
    {
        get
        {
            return string.Format("{0}/{1}{2}", ICON_FOLDER_PATH, "portrait_", ID);
        }
    }
}

public class ConfigLegend
{
    private Dictionary<string, LegendInfo> datas;
    private Dictionary<long, LegendInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    /// <summary>
    /// Filled by BuildDB in dictionary enumeration order, and put in sorted order only by Init
    /// through the Legends getter.
    /// </summary>
    private List<LegendInfo> legends = new List<LegendInfo>();
    private bool isinited = false;
    /// <summary>
    /// The sort runs once, on the first read after each BuildDB.
    /// </summary>
    public List<LegendInfo> Legends
    {
        get
        {
            if (!this.isinited)
            {
                this.isinited = true;
                this.Init();
            }
            return this.legends;
        }
    }
    private void Init()
    {
        // Orders by the value of the first required building, then by priority, both ascending.
        // For example, two legends with building value 5 and priorities 2 and 1 put the priority 1
        // legend first. Every legend's require must yield at least one building entry, or indexing
        // [0] fails.
        this.legends.Sort((l1, l2) =>
        {
            int v1 = l1.require.RequireBuildings()[0].value;
            int v2 = l2.require.RequireBuildings()[0].value;
            if (v1 == v2)
            {
                if (l1.priority > l2.priority)
                {
                    return 1;
                }
                else if (l1.priority < l2.priority)
                {
                    return -1;
                }
                return 0;
            }
            else if (v1 > v2)
            {
                return 1;
            }
            return -1;
        });
    }

    /// <summary>
    /// Empties the list first, so calling this again does not duplicate any legend.
    /// </summary>
    public void BuildDB(object res)
    {
        this.parse.Parse<LegendInfo, string>(res as Hashtable, "ID", out this.datas, out this.dicByUniqueId);
        this.legends.Clear();
        this.isinited = false;
        foreach (KeyValuePair<string, LegendInfo> kvp in datas)
        {
            this.legends.Add(kvp.Value);
        }
    }

    /// <summary>
    /// Leaves legends untouched, so Legends keeps returning the last built list until the next
    /// BuildDB. The string lookup needs BuildDB again because datas becomes null, while the
    /// internal-ID lookup checks for null and returns null.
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
    }
    public LegendInfo GetLegendInfo(long internalId)
    {
        if (this.dicByUniqueId != null && this.dicByUniqueId.ContainsKey(internalId))
        {
            return this.dicByUniqueId[internalId];
        }
        return null;
    }

    public LegendInfo GetLegendInfo(string id)
    {
        if (this.datas.ContainsKey(id))
            return this.datas[id];
        return null;
    }
}
