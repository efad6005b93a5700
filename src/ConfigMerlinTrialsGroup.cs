/*
 * Loads the trial-group config table and answers which group is open on a given day. BuildDB
 * passes the raw Hashtable to ConfigParse, which fills one dictionary keyed by the string id
 * column and one keyed by internalId. Rows with a non-empty id are then copied into a list, and
 * the day lookups scan that list in order. Each row's comma-separated open_day text is parsed into
 * integers on first use and cached. BuildDB must run before Get or Group2Day, because both
 * dictionaries stay null until then. Clear empties all three collections so a later BuildDB starts
 * fresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerlinTrialsGroupInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "open_day")]
    public string openDay;
    [Config(Name = "name")]
    public string name;
    [Config(Name = "image")]
    public string image;
    [Config(Name = "is_with_dragon")]
    public int useDragon;
    [Config(Name = "effect")]
    public string effectPath;
    [Config(Name = "background_color")]
    public string backgroundColor;

    /// <summary>
    /// Cache for OpenDays; it stays null until the property is first read, and later edits to
    /// openDay are not picked up.
    /// </summary>
    private List<int> openDays;

    public List<int> OpenDays
    {
        get
        {
            if (openDays == null)
            {
                openDays = new List<int>();
                // Split on commas; pieces that int.TryParse rejects are dropped, so "1,3,x,5"
                // yields [1, 3, 5], with order and duplicates kept as written.
                string[] days = openDay.Split(',');
                for (int i = 0; i < days.Length; i++)
                {
                    int day;
                    if (int.TryParse(days[i], out day))
                    {
                        openDays.Add(day);
                    }
                }
            }
            return openDays;
        }
    }

    public string LocName
    {
        get { return Utils.XLAT(name); }
    }

    public string ImagePath
    {
        get
        {
            return "Texture/IAP/" + image;
        }
    }

    public string EffectPath
    {
        get { return "Prefab/VFX/MerlinTrials/" + effectPath; }
    }

    public string DetailEffectPath
    {
        // Same folder as EffectPath with "_detail" appended, e.g. effect "fire" gives
        // "Prefab/VFX/MerlinTrials/fire_detail".
        get { return string.Format("Prefab/VFX/MerlinTrials/{0}_detail", effectPath); }
    }

    /// <summary>
    /// Unlike ImagePath this adds no folder prefix, e.g. image "gift" gives "gift_small".
    /// </summary>
    public string TypeIconPath
    {
        get { return image + "_small"; }
    }
}

public class ConfigMerlinTrialsGroup
{

    /// <summary>
    /// Rows keyed by the string id column, filled by ConfigParse in BuildDB.
    /// </summary>
    private Dictionary<string, MerlinTrialsGroupInfo> _datas;
    /// <summary>
    /// The same rows keyed by internalId; read by Get(long) and therefore by Group2Day.
    /// </summary>
    private Dictionary<long, MerlinTrialsGroupInfo> _dicByUniqueId;
    /// <summary>
    /// Rows with a non-empty id, in the dictionary's enumeration order; this order decides which
    /// group wins when several share a day.
    /// </summary>
    private List<MerlinTrialsGroupInfo> _merlinTrialsGroupInfoList = new List<MerlinTrialsGroupInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        // Uses "id" as the key column; both out dictionaries are replaced by this call.
        parse.Parse<MerlinTrialsGroupInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        var enumerator = _datas.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            // Rows whose id is null or empty stay reachable through the dictionaries but are left
            // out of the list, so day lookups never return them.
            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _merlinTrialsGroupInfoList.Add(enumerator.Current);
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
        if (_merlinTrialsGroupInfoList != null)
        {
            _merlinTrialsGroupInfoList.Clear();
        }
    }

    public List<MerlinTrialsGroupInfo> GetInfoList()
    {
        return _merlinTrialsGroupInfoList;
    }

    public MerlinTrialsGroupInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public MerlinTrialsGroupInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }

    public MerlinTrialsGroupInfo GetByDay(int day)
    {
        // Linear scan of every group and every open day; the first group in list order whose days
        // contain the value wins, and null means no group opens that day.
        for (int i = 0, count = _merlinTrialsGroupInfoList.Count; i < count; i++)
        {
            MerlinTrialsGroupInfo info = _merlinTrialsGroupInfoList[i];
            List<int> days = info.OpenDays;
            for (int k = 0, count_k = days.Count; k < count_k; k++)
            {
                if (day == days[k])
                {
                    return info;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Mirrors GetByDay but returns the group's internalId; e.g. if the group with internalId 7
    /// lists "2,4", Day2Group(4) returns 7.
    /// </summary>
    public long Day2Group(long day)
    {
        for (int i = 0, count = _merlinTrialsGroupInfoList.Count; i < count; i++)
        {
            MerlinTrialsGroupInfo info = _merlinTrialsGroupInfoList[i];
            List<int> days = info.OpenDays;
            for (int k = 0; k < days.Count; ++k)
            {
                if (day == days[k])
                {
                    return info.internalId;
                }
            }
        }
        // Logs and returns 0 when no group lists the day, so callers get 0 rather than an
        // exception.
        D.error("MerlinTrials, day {0} cannot convert to group id", day);
        return 0;
    }

    /// <summary>
    /// get first open day of the specific group
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns>day or -1</returns>
    public int Group2Day(long groupId)
    {
        // Resolves through _dicByUniqueId, the same internalId that Day2Group returns.
        MerlinTrialsGroupInfo groupInfo = Get(groupId);
        if(groupInfo == null)
        {
            D.error("MerlinTrials, groupId {0} cannot convert to day", groupId);
            return -1;
        }
        List<int> days = groupInfo.OpenDays;
        if(days == null || days.Count == 0)
        {
            D.error("MerlinTrials, groupId {0} has no days info", groupId);
            return -1;
        }
        // Returns the first day as written in open_day, not the smallest: "5,2" gives 5.
        return days[0];
    }
}
