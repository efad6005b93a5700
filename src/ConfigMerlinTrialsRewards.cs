/*
 * Loads the trial reward table, where each row pairs a score with a Reward that ConfigParse builds
 * from its Rewards column. BuildDB fills dictionaries by string id and by internalId, plus a list
 * of rows with a non-empty id, and Get looks rows up by either key. BuildDB must run first, and
 * Clear empties all three collections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerlinTrialsRewardsInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string id;
    [Config(Name = "score")]
    public int score;
    /// <summary>
    /// CustomParse hands the Rewards column to the Reward type rather than assigning it directly.
    /// </summary>
    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward rewards;
}

public class ConfigMerlinTrialsRewards
{

    private Dictionary<string, MerlinTrialsRewardsInfo> _datas;
    private Dictionary<long, MerlinTrialsRewardsInfo> _dicByUniqueId;
    private List<MerlinTrialsRewardsInfo> _merlinTrialsRewardsInfoList = new List<MerlinTrialsRewardsInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<MerlinTrialsRewardsInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);

        var enumerator = _datas.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            if (enumerator.Current == null)
                continue;

            // Only rows with a non-empty id reach GetInfoList; the rest stay reachable through
            // Get.
            if (!string.IsNullOrEmpty(enumerator.Current.id))
            {
                _merlinTrialsRewardsInfoList.Add(enumerator.Current);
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
        if (_merlinTrialsRewardsInfoList != null)
        {
            _merlinTrialsRewardsInfoList.Clear();
        }
    }

    public List<MerlinTrialsRewardsInfo> GetInfoList()
    {
        return _merlinTrialsRewardsInfoList;
    }

    public MerlinTrialsRewardsInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];

        return null;
    }

    public MerlinTrialsRewardsInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        return null;
    }
}
