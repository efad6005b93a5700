/*
 * Loads the building glory main table into dictionaries keyed by string id and by internal id,
 * plus a list of the rows that have an id. BuildingGloryMainInfo.BuildingGloryMaxLevel scans that
 * list. Its NextBuildingGloryMainInfo calls Get(long) with nextId. Clear empties the collections
 * but keeps the instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConfigBuildingGloryMain
{
    private Dictionary<string, BuildingGloryMainInfo> _datas;
    private Dictionary<long, BuildingGloryMainInfo> _dicByUniqueId;
    private List<BuildingGloryMainInfo> _buildingGloryMainInfoList = new List<BuildingGloryMainInfo>();

    public ConfigBuildingGloryMain()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<BuildingGloryMainInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
        // The list follows the dictionary's enumeration order and leaves out null rows and rows
        // with an empty id.
        foreach (BuildingGloryMainInfo item in _datas.Values)
        {
            if (item == null)
                continue;

            if (string.IsNullOrEmpty(item.id))
                continue;

            _buildingGloryMainInfoList.Add(item);
        }
    }

    public void Clear()
    {
        if (_datas != null)
        {
            _datas.Clear();
        }

        if (_dicByUniqueId != null)
        {
            _dicByUniqueId.Clear();
        }

        if (_buildingGloryMainInfoList != null)
        {
            _buildingGloryMainInfoList.Clear();
        }
    }    

    public List<BuildingGloryMainInfo> GetBuildingGloryMainInfoList()
    {
        // Returns the live list, not a copy.
        return _buildingGloryMainInfoList;
    }

    public BuildingGloryMainInfo Get(long interalId)
    {
        // Not null-checked, so BuildDB must have run first.
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        return null;
    }

    public BuildingGloryMainInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }

    public BuildingGloryMainInfo GetNextBuildingGloryInfo(long internalId)
    {
        // Does two lookups: the row for internalId, then the row whose internal id equals that
        // row's nextId. The result is null when the first row is missing.
        BuildingGloryMainInfo info = Get(internalId);
        if (info != null)
        {
            return Get(info.nextId);
        }

        return null;
    }
}
