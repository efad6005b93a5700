/*
 * Loads lucky archer group rows into dictionaries keyed by string id and by internalId. It also
 * keeps a list of the rows with a non-empty id, sorted by internalId. LuckyArcherInfo.groupInfo
 * reaches these rows through Get(long). Names are stored raw and translated through Utils.XLAT
 * each time GroupName is read.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DB;

#region Info
public class LuckyArcherGroupInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "group_weight")]    
    public int groupWeight;
    [Config(Name = "group_name")]    
    public string groupName;
    public string GroupName { get { return Utils.XLAT(groupName); } }
}
#endregion

#region Config
public class ConfigLuckyArcherGroup
{
    Dictionary<string, LuckyArcherGroupInfo> _datas;
    Dictionary<long, LuckyArcherGroupInfo> _dicByUniqueId;
    List<LuckyArcherGroupInfo> _luckyArcherGroupInfoList = new List<LuckyArcherGroupInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<LuckyArcherGroupInfo, string>(res as Hashtable, "id", out _datas,out _dicByUniqueId);

        foreach (LuckyArcherGroupInfo info in _datas.Values)
        {
            if (info == null)
                continue;
            
            // A row with a null or empty id is kept for lookups but is not listed.
            if (string.IsNullOrEmpty(info.id))
                continue;
            
            _luckyArcherGroupInfoList.Add(info);
        }
        
        // Ascending internalId, which is the same key _dicByUniqueId uses, so list order follows
        // the numeric key rather than the string id.
        _luckyArcherGroupInfoList.Sort((LuckyArcherGroupInfo a, LuckyArcherGroupInfo b) =>
                {
                    return a.internalId.CompareTo(b.internalId);
                });
        
    }

    public List<LuckyArcherGroupInfo> GetLuckyArcherGroupInfoList()
    {
        return _luckyArcherGroupInfoList;
    }
        
    /// <summary>
    /// Returns null for an unknown key. It needs BuildDB first, since _dicByUniqueId is only
    /// assigned there.
    /// </summary>
    public LuckyArcherGroupInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        
        return null;
    }
        
    public LuckyArcherGroupInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        
        return null;
    }
        
}
#endregion
