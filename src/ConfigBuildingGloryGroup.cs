/*
 * Loads the building glory group table into dictionaries keyed by string id and by internal id. It
 * also builds a list of the rows that have an id, for callers that iterate. BuildDB fills all
 * three collections and the Get overloads read the dictionaries. Clear empties all three but keeps
 * the same instances instead of setting them to null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConfigBuildingGloryGroup
{
    private Dictionary<string, BuildingGloryGroupInfo> _datas;
    private Dictionary<long, BuildingGloryGroupInfo> _dicByUniqueId;
    private List<BuildingGloryGroupInfo> _buildingGloryGroupInfoList = new List<BuildingGloryGroupInfo>();

    public ConfigBuildingGloryGroup()
    {
    }

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<BuildingGloryGroupInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
        // The list follows the dictionary's enumeration order and leaves out null rows and rows
        // with an empty id.
        foreach (BuildingGloryGroupInfo item in _datas.Values)
        {
            if (item == null)
                continue;

            if (string.IsNullOrEmpty(item.id))
                continue;

            _buildingGloryGroupInfoList.Add(item);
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

        if (_buildingGloryGroupInfoList != null)
        {
            _buildingGloryGroupInfoList.Clear();
        }
    }

    public List<BuildingGloryGroupInfo> GetBuildingGloryGroupInfoList()
    {
        // Returns the live list, so callers see any later Clear or BuildDB change.
        return _buildingGloryGroupInfoList;
    }

    public BuildingGloryGroupInfo Get(long interalId)
    {
        // There is no null check here, so BuildDB must run before either Get overload is used.
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        return null;
    }

    public BuildingGloryGroupInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }
}
