/*
 * Loads legend tower tiers, each with a hero power requirement, up to two building requirements
 * and three benefit slots. BuildDB fills lookup tables by string ID and internal ID and starts an
 * empty per-type tier map. GetDataByPowerAndType reads that map and expects each type's list in
 * ascending reqHeroPower order, as CompareTo defines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class LegendTowerInfo : IComparable<LegendTowerInfo>
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string ID;
    [ConfigAttribute(Name = "type")]
    public string type;
    [ConfigAttribute(Name = "level")]
    public int level;
    [ConfigAttribute(Name = "req_hero_power")]
    public int reqHeroPower;
    [ConfigAttribute(Name = "req_id_1")]
    public long reqBuildingId1;
    [ConfigAttribute(Name = "req_value_1")]
    public int reqBuildingLevel1;
    [ConfigAttribute(Name = "req_id_2")]
    public long reqBuildingId2;
    [ConfigAttribute(Name = "req_value_2")]
    public int reqBUidlingLevel2;
    [ConfigAttribute(Name = "benefit_id_1")]
    public long benefitId1;
    [ConfigAttribute(Name = "benefit_value_1")]
    public float benefitValue1;
    [ConfigAttribute(Name = "benefit_id_2")]
    public long benefitId2;
    [ConfigAttribute(Name = "benefit_value_2")]
    public float benefitValue2;
    [ConfigAttribute(Name = "benefit_id_3")]
    public long benefitId3;
    [ConfigAttribute(Name = "benefit_value_3")]
    public float benefitValue3;

    /// <summary>
    /// Orders tiers by required hero power alone, so List.Sort on a type's tiers puts the lowest
    /// requirement first.
    /// </summary>
    public int CompareTo(LegendTowerInfo other)
    {
        return reqHeroPower.CompareTo(other.reqHeroPower);
    }
}

public class ConfigLegendTower
{
    private Dictionary<string, LegendTowerInfo> datas;
    private Dictionary<long, LegendTowerInfo> dicByUniqueId;
    private Dictionary<string, List<LegendTowerInfo>> towerList;

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<LegendTowerInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
        towerList = new Dictionary<string, List<LegendTowerInfo>>();
    }

    /// <summary>
    /// Unlike most lookups here, both GetData overloads throw KeyNotFoundException for an unknown
    /// key instead of returning null.
    /// </summary>
    public LegendTowerInfo GetData(string id)
    {
        return datas[id];
    }

    public LegendTowerInfo GetData(long internalId)
    {
        return dicByUniqueId[internalId];
    }

    /// <summary>
    /// Walks from the end to return the highest tier whose requirement is strictly below power.
    /// With tiers at 0, 500 and 1000, power 600 returns the 500 tier and power 500 returns the 0
    /// tier. An unknown type, or no qualifying tier, gives null.
    /// </summary>
    public LegendTowerInfo GetDataByPowerAndType(string towerType, int power)
    {
        if (towerList.ContainsKey(towerType))
        {
            List<LegendTowerInfo> list = towerList[towerType];
            for (int i = list.Count - 1; i >= 0; --i)
            {
                if (list[i].reqHeroPower < power)
                    return list[i];
            }
        }
        return null;
    }

    public void Clear()
    {
        if (datas != null)
            datas.Clear();
        if (dicByUniqueId != null)
            dicByUniqueId.Clear();
        if (towerList != null)
            towerList.Clear();
    }
}
