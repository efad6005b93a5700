/*
 * Holds a champion row with units, benefits, a localized name, a level and four reward ids, and a
 * table that parses the rows. GetAllData returns all rows ordered by internalId; GetData looks
 * rows up by id or internal id. Clear empties the dictionaries but keeps them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// <Main>
/// <id>anniversary_champion_1_1</id>
/// <Units>(270201;5;10)</Units>
/// <Benefits key="soldier_attack">0.1,0.2,0.3,0.4,0.5</Benefits>
/// <Benefits key="soldier_health">0.1,0.2,0.3,0.4,0.5</Benefits>
/// <name>monster_name_2711</name>
/// <level>19</level>
/// <champion_reward_id>1</champion_reward_id>
/// <anniversary_worshiped_reward_id>4</anniversary_worshiped_reward_id>
/// <anniversary_worship_reward_id>4</anniversary_worship_reward_id>
/// <worship_reward_id>3</worship_reward_id>
/// </Main>
/// </summary>
public class AnniversaryChampionMainInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup Units;
    [ConfigAttribute(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits Benefit;
    [ConfigAttribute(Name = "name")]
    public string Name;
    [ConfigAttribute(Name = "level")]
    public int Level;
    [ConfigAttribute(Name = "champion_reward_id")]
    public long RewardId;
    [ConfigAttribute(Name = "anniversary_worshiped_reward_id")]
    public long AnnvWorshipedRewardId;
    [ConfigAttribute(Name = "anniversary_worship_reward_id")]
    public long AnnvWorshipRewardId;
    [ConfigAttribute(Name = "worship_reward_id")]
    public long WorshipRewardId;

    /// <summary>
    /// Passes Name to I2 Localization as a term key.
    /// </summary>
    public string LocalName
    { get { return I2.Loc.ScriptLocalization.Get(Name, true); } }
}

public class ConfigAnniversaryChampionMain
{
    private Dictionary<string, AnniversaryChampionMainInfo> datas;
    private Dictionary<long, AnniversaryChampionMainInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<AnniversaryChampionMainInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    /// <summary>
    /// Builds a new list on each call, skipping null values, so sorting it leaves the dictionaries
    /// untouched.
    /// </summary>
    public List<AnniversaryChampionMainInfo> GetAllData()
    {
        List<AnniversaryChampionMainInfo> list = new List<AnniversaryChampionMainInfo>();
        var itr = dicByUniqueId.Values.GetEnumerator();
        while (itr.MoveNext())
        {
            if (itr.Current != null)
            {
               list.Add(itr.Current);
            }
        }

        list.Sort(Compare);

        return list;
    }

    /// <summary>
    /// Ascending by internalId.
    /// </summary>
    private int Compare(AnniversaryChampionMainInfo x, AnniversaryChampionMainInfo y)
    {
        return x.internalId.CompareTo(y.internalId);
    }

    public AnniversaryChampionMainInfo GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }

    public AnniversaryChampionMainInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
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
}
