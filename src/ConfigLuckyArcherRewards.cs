/*
 * Loads lucky archer reward rows into dictionaries keyed by id and by internalId. It also builds a
 * list of the rows with a non-empty id, sorted by step. Each row carries a group reference, a
 * reward item with its count, and two float weights, one for refresh and one for shooting. IsRare
 * turns the integer rare flag into a bool.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DB;

#region Info
public class LuckyArcherRewardsInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "group_id")]    
    public long groupId;
    [Config(Name = "step")]    
    public int step;
    [Config(Name = "refresh_weight")]    
    public float refreshWeight;
    [Config(Name = "reward_item")]    
    public long rewardId;
    [Config(Name = "value")]    
    public int rewardCount;
    [Config(Name = "shoot_weight")]    
    public float shootWeight;
    [Config(Name = "is_rare")]    
    public int isRare;
    /// <summary>
    /// Any positive flag counts as rare: 1 or 2 give true, while 0 or -1 give false.
    /// </summary>
    public bool IsRare { get { return isRare > 0; } }
}
#endregion

#region Config
public class ConfigLuckyArcherRewards
{
    Dictionary<string, LuckyArcherRewardsInfo> _datas;
    Dictionary<long, LuckyArcherRewardsInfo> _dicByUniqueId;
    List<LuckyArcherRewardsInfo> _luckyArcherRewardsInfoList = new List<LuckyArcherRewardsInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<LuckyArcherRewardsInfo, string>(res as Hashtable, "id", out _datas,out _dicByUniqueId);

        foreach (LuckyArcherRewardsInfo info in _datas.Values)
        {
            if (info == null)
                continue;
            
            if (string.IsNullOrEmpty(info.id))
                continue;
            
            _luckyArcherRewardsInfoList.Add(info);
        }
        
        // Ascending step. List.Sort is not stable, so rows that share a step can come out in any
        // order relative to one another.
        _luckyArcherRewardsInfoList.Sort((LuckyArcherRewardsInfo a, LuckyArcherRewardsInfo b) =>
                {
                    return a.step.CompareTo(b.step);
                });
        
    }

    /// <summary>
    /// Returns the stored list itself rather than a copy, so any change a caller makes is seen
    /// everywhere.
    /// </summary>
    public List<LuckyArcherRewardsInfo> GetLuckyArcherRewardsInfoList()
    {
        return _luckyArcherRewardsInfoList;
    }
        
    /// <summary>
    /// Returns null when no row has this internalId.
    /// </summary>
    public LuckyArcherRewardsInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        
        return null;
    }
        
    public LuckyArcherRewardsInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        
        return null;
    }
        
}
#endregion
