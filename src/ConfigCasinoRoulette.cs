/*
 * Describes casino roulette rows and loads them into dictionaries keyed by string id and by
 * internal id. It also keeps a list of the rows that have an id, sorted numerically by id. BuildDB
 * sets buildCasinoDataFlag to true once the rows are collected, and nothing here sets it back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class CasinoRouletteInfo
{
    public long internalId;

    [ConfigAttribute(Name = "id")]
    public string id;

    [ConfigAttribute(Name = "lvl_min")]
    public int minLevel;

    [ConfigAttribute(Name = "group_id")]
    public int groupId;

    [ConfigAttribute(Name = "weight")]
    public int weight;

    [ConfigAttribute(Name = "type")]
    public string type;

    [ConfigAttribute(Name = "reward")]
    public string reward;

    [ConfigAttribute(Name = "value")]
    public int value;
}

public class ConfigCasinoRoulette
{
    /// <summary>
    /// Starts false. Only BuildDB changes it, and only to true.
    /// </summary>
    public bool buildCasinoDataFlag = false;

    private Dictionary<string, CasinoRouletteInfo> datas;
    private Dictionary<long, CasinoRouletteInfo> dicByUniqueId;
    private List<CasinoRouletteInfo> rouletteInfoList = new List<CasinoRouletteInfo>();

    public ConfigCasinoRoulette()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<CasinoRouletteInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

        // Null rows and rows with an empty id stay in the dictionaries but are left out of the
        // list.
        foreach (CasinoRouletteInfo item in datas.Values)
        {
            if (item == null)
                continue;

            if (string.IsNullOrEmpty(item.id))
                continue;

            rouletteInfoList.Add(item);
        }
        buildCasinoDataFlag = true;
        rouletteInfoList.Sort(SortByID);
    }

    public List<CasinoRouletteInfo> GetCasinoRouletteInfoList()
    {
        return rouletteInfoList;
    }

    public int SortByID(CasinoRouletteInfo a, CasinoRouletteInfo b)
    {
        // Compares the long values that DB.DatabaseTools.UpdateData derives from each id string,
        // starting from 0, so "9" comes before "10".
        long a_Id = 0, b_Id = 0;
        DB.DatabaseTools.UpdateData(a.id, ref a_Id);
        DB.DatabaseTools.UpdateData(b.id, ref b_Id);

        return a_Id.CompareTo(b_Id);
    }
}
