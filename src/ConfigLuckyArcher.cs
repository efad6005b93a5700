/*
 * Loads lucky archer rows from a Hashtable through ConfigParse into two dictionaries, one keyed by
 * the string id and one by internalId. It also builds a list of every row with a non-empty id,
 * ordered by the long that DatabaseTools.UpdateData produces from each id. BuildDB must run before
 * either Get overload, because both dictionaries stay null until then. Each row reaches its group
 * row through ConfigManager's LuckyArcherGroup table.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DB;

#region Info
public partial class LuckyArcherInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string id;
    [Config(Name = "group_id")]
    public long groupId;
    [Config(Name = "normal_weight")]    
    public int normalWeight;
    [Config(Name = "normal")]  
    public int normal;
    [Config(Name = "big_weight")]    
    public int bigWeight;
    [Config(Name = "big")]      
    public int big;
    /// <summary>
    /// groupId is a long, so this calls the group table's Get(long) overload. That overload matches
    /// the group row's internalId, not its string id. It returns null when no group matches, and it
    /// looks the group up again on every read.
    /// </summary>
    public LuckyArcherGroupInfo groupInfo
    {
        get
        {
            return ConfigManager.inst.DB_LuckyArcherGroup.Get(groupId);
        }
    }
}
#endregion

#region Config
public class ConfigLuckyArcher
{
    Dictionary<string, LuckyArcherInfo> _datas;
    Dictionary<long, LuckyArcherInfo> _dicByUniqueId;
    List<LuckyArcherInfo> _luckyArcherInfoList = new List<LuckyArcherInfo>();

    public void BuildDB(object res)
    {
        ConfigParse parse = new ConfigParse();
        parse.Parse<LuckyArcherInfo, string>(res as Hashtable, "id", out _datas,out _dicByUniqueId);

        foreach (LuckyArcherInfo info in _datas.Values)
        {
            if (info == null)
                continue;
            
            // Rows with a null or empty id stay in both dictionaries but are left out of the
            // ordered list.
            if (string.IsNullOrEmpty(info.id))
                continue;
            
            _luckyArcherInfoList.Add(info);
        }
        
        // The order comes from the long each id converts to, not from string order. Both values
        // start at 0 before UpdateData is called on them.
        _luckyArcherInfoList.Sort((LuckyArcherInfo a, LuckyArcherInfo b) =>
                {
                    long vala = 0;
                    long valb = 0;
                    DatabaseTools.UpdateData(a.id, ref vala);
                    DatabaseTools.UpdateData(b.id, ref valb);
                    return vala.CompareTo(valb);
                });
        
    }

    /// <summary>
    /// Returns the stored list itself, so a caller that reorders or edits it changes what every
    /// later caller sees.
    /// </summary>
    public List<LuckyArcherInfo> GetLuckyArcherInfoList()
    {
        return _luckyArcherInfoList;
    }
        
    public LuckyArcherInfo Get(long interalId)
    {
        if (_dicByUniqueId.ContainsKey(interalId))
            return _dicByUniqueId[interalId];
        
        return null;
    }
        
    public LuckyArcherInfo Get(string id)
    {
        if (_datas.ContainsKey(id))
            return _datas[id];
        
        return null;
    }
        
}
#endregion
