/*
 * Loads package migration reward rows into maps keyed by id string and by internal id, and also
 * into a list of rows that have a non-empty id. Each row's Rewards column is parsed into a Reward
 * object. The Get overloads read the maps, and GetInfoList returns the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PackageMigrateRewardsInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;

    [Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
    public Reward Rewards;
}

public class ConfigPackageMigrateRewards
{
    Dictionary<string, PackageMigrateRewardsInfo> _datas;
    Dictionary<long, PackageMigrateRewardsInfo> _dicByUniqueId;
    List<PackageMigrateRewardsInfo> _rewardList = new List<PackageMigrateRewardsInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<PackageMigrateRewardsInfo, string>(res as Hashtable, CONFIG_NAME.id, out _datas, out _dicByUniqueId);

        // Logs the raw table as JSON after parsing.
        Debug.Log(Utils.Object2Json(res));

        var etor = _datas.Values.GetEnumerator();
        while (etor.MoveNext())
        {
            if (etor.Current == null)
                continue;
            if (string.IsNullOrEmpty(etor.Current.id))
                continue;

            // List order follows the dictionary's enumeration order, not any column.
            _rewardList.Add(etor.Current);
        }
    }

    public void Clear()
    {
        _datas = null;
        _dicByUniqueId = null;
        // The list is emptied in place, so any reference handed out by GetInfoList sees it empty.
        _rewardList.Clear();
    }

    public PackageMigrateRewardsInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
        {
            return _dicByUniqueId[interalId];
        }

        return null;
    }

    public PackageMigrateRewardsInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
        {
            return _datas[id];
        }

        return null;
    }

    public List<PackageMigrateRewardsInfo> GetInfoList()
    {
        return _rewardList;
    }


}
