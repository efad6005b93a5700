/*
 * Loads lucky archer step cost rows, each an id and an integer cost, into dictionaries keyed by id
 * and by internalId. It also builds a list of the rows with a non-empty id, ordered by the long
 * that DatabaseTools.UpdateData produces from each id. Lookups need BuildDB to have run first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DB;

#region Info
public class LuckyArcherStepCostInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "cost")]    
    public int cost;
}
#endregion

#region Config
public class ConfigLuckyArcherStepCost
{
    Dictionary<string, LuckyArcherStepCostInfo> _datas;
    Dictionary<long, LuckyArcherStepCostInfo> _dicByUniqueId;
    List<LuckyArcherStepCostInfo> _luckyArcherStepCostInfoList = new List<LuckyArcherStepCostInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<LuckyArcherStepCostInfo, string>(res as Hashtable, "id", out _datas,out _dicByUniqueId);

        foreach (LuckyArcherStepCostInfo info in _datas.Values)
        {
            if (info == null)
                continue;
            
            if (string.IsNullOrEmpty(info.id))
                continue;
            
            _luckyArcherStepCostInfoList.Add(info);
        }
        
        // Both ids are converted again on every comparison rather than once per row, starting from
        // 0 each time.
        _luckyArcherStepCostInfoList.Sort((LuckyArcherStepCostInfo a, LuckyArcherStepCostInfo b) =>
                {
                    long vala = 0;
                    long valb = 0;
                    DatabaseTools.UpdateData(a.id, ref vala);
                    DatabaseTools.UpdateData(b.id, ref valb);
                    return vala.CompareTo(valb);
                });
        
    }

    /// <summary>
    /// The same list object is returned on every call.
    /// </summary>
    public List<LuckyArcherStepCostInfo> GetLuckyArcherStepCostInfoList()
    {
        return _luckyArcherStepCostInfoList;
    }
        
    public LuckyArcherStepCostInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        
        return null;
    }
        
    /// <summary>
    /// Returns null when the id is not in the table.
    /// </summary>
    public LuckyArcherStepCostInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        
        return null;
    }
        
}
#endregion
