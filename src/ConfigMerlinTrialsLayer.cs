/*
 * Loads the trial-layer config table, where each row ties a layer number to a trial group through
 * trial_id. BuildDB fills dictionaries keyed by string id and by internalId, plus a list of rows
 * with a non-empty id. GetMinLevel, GetMaxLevel and GetLayerId scan that list linearly, matching
 * trialId against the given groupId. BuildDB must run before either Get overload, and Clear
 * empties all three collections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerlinTrialsLayerInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "trial_id")]
    public long trialId;
    [Config(Name = "layer")]
    public int level;
    [Config(Name = "background")]
    public string background;

    public string BackgroundPath
    {
        // Background textures live under "Texture/STATIC_TEXTURE/", e.g. "cave" gives
        // "Texture/STATIC_TEXTURE/cave".
        get { return "Texture/STATIC_TEXTURE/" + background; }
    }
}

public class ConfigMerlinTrialsLayer
{

    private Dictionary<string, MerlinTrialsLayerInfo> _datas;
    private Dictionary<long, MerlinTrialsLayerInfo> _dicByUniqueId;
    private List<MerlinTrialsLayerInfo> _merlinTrialsLayerInfoList = new List<MerlinTrialsLayerInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<MerlinTrialsLayerInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        var enumerator = _datas.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            // Rows with null or empty id stay in the dictionaries but are invisible to the level
            // scans below.
            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _merlinTrialsLayerInfoList.Add(enumerator.Current);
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
        if (_merlinTrialsLayerInfoList != null)
        {
            _merlinTrialsLayerInfoList.Clear();
        }
    }

    public List<MerlinTrialsLayerInfo> GetInfoList()
    {
        return _merlinTrialsLayerInfoList;
    }

    public MerlinTrialsLayerInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public MerlinTrialsLayerInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }

    public int GetMinLevel(long groupId)
    {
        // 9999 is returned unchanged when no row matches the group, and levels of 9999 or more are
        // never picked.
        int minLevel = 9999;
        for (int i = 0, count = _merlinTrialsLayerInfoList.Count; i < count; ++i)
        {
            MerlinTrialsLayerInfo info = _merlinTrialsLayerInfoList[i];
            if (info.trialId == groupId && info.level < minLevel)
            {
                minLevel = info.level;
            }
        }
        return minLevel;
    }

    public int GetMaxLevel(long groupId)
    {
        // Starts at 0, so a group with no layers returns 0 and levels of 0 or below are never
        // picked; e.g. levels 1, 3, 2 give 3.
        int maxLevel = 0;
        for (int i = 0, count = _merlinTrialsLayerInfoList.Count; i < count; ++i)
        {
            MerlinTrialsLayerInfo info = _merlinTrialsLayerInfoList[i];
            if (info.trialId == groupId && info.level > maxLevel)
            {
                maxLevel = info.level;
            }
        }
        return maxLevel;
    }

    public long GetLayerId(long groupId, int level)
    {
        for (int i = 0, count = _merlinTrialsLayerInfoList.Count; i < count; ++i)
        {
            MerlinTrialsLayerInfo info = _merlinTrialsLayerInfoList[i];
            // The first row in list order that matches both group and level wins and its
            // internalId is returned; 0 comes back when none matches.
            if (info.trialId == groupId && info.level == level)
            {
                return info.internalId;
            }
        }
        return 0;
    }
}
