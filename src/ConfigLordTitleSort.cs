/*
 * Loads lord title sort categories and serves them by id, by internal id, or as a list ordered by
 * priority. BuildDB appends each row with a non-empty id to a shared list without emptying it
 * first, so Clear must run between builds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CsvParser;
using Object = UnityEngine.Object;

public class LordTitleSortInfo
{
    public long internalId;
    [ConfigAttribute(Name = "id")]
    public string id;
    [ConfigAttribute(Name = "priority")]
    public int sortPriority;
    [ConfigAttribute(Name = "type")]
    public string sortType;
    [ConfigAttribute(Name = "name")]
    public string name;

    public string LocName
    {
        get
        {
            return Utils.XLAT(name);
        }
    }
}

public class ConfigLordTitleSort
{
    private Dictionary<string, LordTitleSortInfo> _datas;
    private Dictionary<long, LordTitleSortInfo> _dicByUniqueId;

    private List<LordTitleSortInfo> _lordTitleSortInfoList = new List<LordTitleSortInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<LordTitleSortInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        foreach (LordTitleSortInfo item in _datas.Values)
        {
            if (null == item || string.IsNullOrEmpty(item.id))
                continue;

            _lordTitleSortInfoList.Add(item);
        }
    }

    /// <summary>
    /// The tables are emptied but kept, so Get returns null rather than throwing until the next
    /// BuildDB.
    /// </summary>
    public void Clear()
    {
        if (null != _datas)
        {
            _datas.Clear();
        }

        if (null != _dicByUniqueId)
        {
            _dicByUniqueId.Clear();
        }

        if (_lordTitleSortInfoList != null)
        {
            _lordTitleSortInfoList.Clear();
        }
    }

    public List<LordTitleSortInfo> GetInfoList()
    {
        // Sorts the stored list in place on every call, ascending by sortPriority, and returns
        // that same list, so all callers share one instance. Rows with equal priority may come
        // back in any order, since List.Sort is not stable.
        _lordTitleSortInfoList.Sort((LordTitleSortInfo a, LordTitleSortInfo b) => {
            return a.sortPriority.CompareTo(b.sortPriority);
        });

        return _lordTitleSortInfoList;
    }

    public LordTitleSortInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public LordTitleSortInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];

        return null;
    }
}
