/*
 * Holds magic tower monster rows keyed by ID and by internalId. Model and Icon feed
 * MagicTowerMainInfo's ModelPath and IconPath, which look rows up by internalId. The Units and
 * Benefits columns are flagged for custom parsing into UnitGroup and Benefits objects rather than
 * read as plain values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

#region Info
public class MagicTowerMonsterInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "model")]
    public string Model;
    [Config(Name = "icon")]
    public string Icon;
    [Config(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup Units;
    [Config(Name = "Benefits",CustomParse = true,CustomType = typeof(Benefits))]
    public Benefits Benefits;
}
#endregion

#region Config
public class ConfigMagicTowerMonster
{
    private Dictionary<string, MagicTowerMonsterInfo> datas;
    private Dictionary<long, MagicTowerMonsterInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    private List<int> _costItems;

    public void BuildDB(object res)
    {
        parse.Parse<MagicTowerMonsterInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    private int SortDelegate(ItemStaticInfo a, ItemStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    public MagicTowerMonsterInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    /// <summary>
    /// Used with the long TowerMonsterId, it returns null when no row has that internalId.
    /// </summary>
    public MagicTowerMonsterInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
            return dicByUniqueId[internalId];
        
        return null;
    }

    /// <summary>
    /// Sets both dictionaries to null. Lookups then throw until BuildDB runs again.
    /// </summary>
    public void Clear()
    {
        if (null != datas)
        {
            datas.Clear();
            datas = null;
        }

        if (null != dicByUniqueId)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
#endregion
