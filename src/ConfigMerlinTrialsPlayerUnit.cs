/*
 * Loads the table of player troop sets for trials, with each row's Units column parsed into a
 * UnitGroup. BuildDB fills _dicById and _dicByInternalId through ConfigParse and copies rows with
 * a non-empty id into _dataList, and Get reads either dictionary. TotalUnit sums a row's unit
 * counts once and caches the result. BuildDB must run before Get, and Clear empties all three
 * collections.
 */
using System.Collections;
using System.Collections.Generic;

public class MerlinTrialsPlayerUnitInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "Units", CustomParse = true, CustomType = typeof(UnitGroup))]
    public UnitGroup units;

    /// <summary>
    /// -1 marks the sum as not yet computed; any value of 0 or above is a cached sum.
    /// </summary>
    private int totalUnit = -1;

    public int TotalUnit
    {
        get
        {
            // Cached after the first read, so later changes to units are not reflected.
            if (totalUnit >= 0)
            {
                return totalUnit;
            }

            totalUnit = 0;
            List<UnitGroup.UnitRecord> unitList = units.GetUnitList();
            for (int i = 0, count = unitList.Count; i < count; i++)
            {
                UnitGroup.UnitRecord unitRecord = unitList[i];
                // Adds each record's value; e.g. records of 100 and 250 give 350.
                totalUnit += unitRecord.value;
            }
            return totalUnit;
        }
    }
}

public class ConfigMerlinTrialsPlayerUnit
{
    /// <summary>
    /// This dictionary is keyed by the string "id" column. _dicByInternalId is keyed by
    /// internalId.
    /// </summary>
    private Dictionary<string, MerlinTrialsPlayerUnitInfo> _dicById;
    private Dictionary<long, MerlinTrialsPlayerUnitInfo> _dicByInternalId;
    /// <summary>
    /// The reference is readonly, so Clear empties the list in place.
    /// </summary>
    private readonly List<MerlinTrialsPlayerUnitInfo> _dataList = new List<MerlinTrialsPlayerUnitInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<MerlinTrialsPlayerUnitInfo, string>(res as Hashtable, "id", out _dicById, out _dicByInternalId);
        var enumerator = _dicById.Values.GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _dataList.Add(enumerator.Current);
            }
        }
    }

    public void Clear()
    {
        if (_dicById != null)
        {
            _dicById.Clear();
        }

        if (_dicByInternalId != null)
        {
            _dicByInternalId.Clear();
        }

        if (_dataList != null)
        {
            _dataList.Clear();
        }
    }

    public List<MerlinTrialsPlayerUnitInfo> GetInfoList()
    {
        return _dataList;
    }

    public MerlinTrialsPlayerUnitInfo Get(long interalId)
    {
        if (_dicByInternalId.ContainsKey(interalId))
            return _dicByInternalId[interalId];
        return null;
    }

    public MerlinTrialsPlayerUnitInfo Get(string id)
    {
        if (_dicById.ContainsKey(id))
            return _dicById[id];
        return null;
    }
}
