/*
 * Loads the trial monster table, where ConfigParse's custom parsing turns each row's Units and
 * Benefits columns into UnitGroup and Benefits objects. BuildDB fills dictionaries by string id
 * and by internalId, plus a list of rows with a non-empty id, and Get looks rows up by either key.
 * BuildDB must run before Get, since both dictionaries are null until then. Clear empties all
 * three collections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerlinTrialsMonsterInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    /// <summary>
    /// CustomParse routes the raw column through the UnitGroup type instead of a plain field
    /// assignment.
    /// </summary>
    [Config(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup units;
    [Config(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
    public Benefits benefits;
}

public class ConfigMerlinTrialsMonster
{

    private Dictionary<string, MerlinTrialsMonsterInfo> _datas;
    private Dictionary<long, MerlinTrialsMonsterInfo> _dicByUniqueId;
    private List<MerlinTrialsMonsterInfo> _merlinTrialsMonsterInfoList = new List<MerlinTrialsMonsterInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<MerlinTrialsMonsterInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        var enumerator = _datas.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            // Rows with null or empty id remain in the dictionaries but are left out of
            // GetInfoList.
            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _merlinTrialsMonsterInfoList.Add(enumerator.Current);
            }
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
        if (_merlinTrialsMonsterInfoList != null)
        {
            _merlinTrialsMonsterInfoList.Clear();
        }
    }

    public List<MerlinTrialsMonsterInfo> GetInfoList()
    {
        return _merlinTrialsMonsterInfoList;
    }

    public MerlinTrialsMonsterInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public MerlinTrialsMonsterInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }
}
