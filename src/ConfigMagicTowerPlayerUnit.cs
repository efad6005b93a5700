/*
 * Holds magic tower player unit rows, each an ID plus a UnitGroup flagged for custom parsing. The
 * rows are keyed both by ID and by internalId. Lookups need BuildDB to have run, and they throw
 * after Clear until it runs again.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

#region Info
public class MagicTowerPlayerUnitInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup Units;
}
#endregion

#region Config
public class ConfigMagicTowerPlayerUnit
{
    private Dictionary<string, MagicTowerPlayerUnitInfo> datas;
    private Dictionary<long, MagicTowerPlayerUnitInfo> dicByUniqueId;

    private ConfigParse parse = new ConfigParse();

    private List<int> _costItems;

    public void BuildDB(object res)
    {
        parse.Parse<MagicTowerPlayerUnitInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    private int SortDelegate(ItemStaticInfo a, ItemStaticInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    /// <summary>
    /// Returns null when the ID is not in the table.
    /// </summary>
    public MagicTowerPlayerUnitInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
            return datas[id];
        return null;
    }

    /// <summary>
    /// Matches internalId, the numeric key ConfigParse fills alongside the string key.
    /// </summary>
    public MagicTowerPlayerUnitInfo GetData(long internalId)
    {
        if (dicByUniqueId.ContainsKey(internalId))
            return dicByUniqueId[internalId];
        
        return null;
    }

    /// <summary>
    /// Sets both dictionaries to null rather than leaving them empty.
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
