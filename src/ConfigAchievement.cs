/*
 * Two table wrappers load configuration rows through ConfigParse into a table keyed by the ID
 * column and a table keyed by internalId, then answer lookups by either key. The achievement
 * wrapper also groups rows by GroupID from the internalId table. Every lookup expects BuildDB to
 * have run first, because the tables stay null until then. Clear drops the tables, and for
 * achievements also the group index, so a later BuildDB starts fresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class ConfigAchievement
{
    /// <summary>
    /// Public, so callers can read or enumerate the ID-keyed rows directly.
    /// </summary>
    public Dictionary<string, AchievementInfo> datas = null;
    private Dictionary<long, AchievementInfo> dicByUniqueId;
    /// <summary>
    /// Maps each GroupID to its rows; GetAchievementInfos re-sorts the requested list by internalId
    /// on every call.
    /// </summary>
    private Dictionary<long,List<AchievementInfo>> group2Datas = new Dictionary<long, List<AchievementInfo>>();
    private ConfigParse parse = new ConfigParse();
    /// <summary>
    /// Passes the field name "ID" to ConfigParse, which fills both tables; the out arguments
    /// replace any tables held before.
    /// </summary>
    public void BuildDB(object res)
    {
        parse.Parse<AchievementInfo, string>(res as Hashtable, "ID", out datas, out  dicByUniqueId);
    }
    public List<AchievementInfo> GetAchievementInfos(long groupId)
    {
        
        // The group index is built on the first call after construction or Clear, from the internalId
        // table.
        if (group2Datas.Count == 0)
        {
            List<AchievementInfo> tempInfos = new List<AchievementInfo>();
            // Example: rows with GroupID 5, 5 and 7 give index entries 5 with two rows and 7 with
            // one row.
            foreach (AchievementInfo tmp in dicByUniqueId.Values)
            {
                if (group2Datas.ContainsKey(tmp.GroupID))
                {
                    tempInfos = group2Datas[tmp.GroupID];
                }
                else
                {
                    tempInfos = new List<AchievementInfo>();
                    group2Datas.Add(tmp.GroupID,tempInfos);
                }
                tempInfos.Add(tmp);
                
            }
        }
        if (group2Datas.ContainsKey(groupId))
        {
            List<AchievementInfo> temp = group2Datas[groupId];
            // The sort runs in place, so the caller receives the cached list itself in ascending
            // internalId order, and any change to it alters the index.
            temp.Sort(OnCompare);
            return group2Datas[groupId];
        }
        // A group with no rows gives null, so callers must check before use.
        return null;
    }
    private int OnCompare(AchievementInfo a,AchievementInfo b)
    {
        return a.internalId.CompareTo(b.internalId);
    }

    /// <summary>
    /// Scans the achievement's own group in internalId order and returns the first row whose
    /// Lord_Item is above zero, or null if there is none.
    /// </summary>
    public AchievementInfo GetLordItemAchievementInfo(AchievementInfo achie)
    {
        List<AchievementInfo> datas = GetAchievementInfos(achie.GroupID);
        for (int i = 0; i < datas.Count; i++)
        {
            if (datas[i].Lord_Item > 0)
            {    
                return datas[i];
            }
        } 
        return null;
    }

    public AchievementInfo GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }
    public AchievementInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
    /// <summary>
    /// Clears the two lookup tables and the group index, so the index is rebuilt on next use.
    /// </summary>
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
        group2Datas.Clear();
    }
}

/// <summary>
/// LocName and LocDesc hold the loc_name_id and loc_description_id values as read; no translation
/// happens here.
/// </summary>
public class AchievementMainInfo
{
    public long internalId;
    [Config(Name = "id")]
    public string ID;
    [Config(Name = "image")]
    public string Image;
    [Config(Name = "category")]
    public string Category;
    [Config(Name = "loc_name_id")]
    public string LocName;
    [Config(Name = "loc_description_id")]
    public string LocDesc;
}

/// <summary>
/// Uses the same two-table lookup as ConfigAchievement, without a group index; lookups throw before
/// BuildDB because both tables start null.
/// </summary>
public class ConfigAchievementMain
{

    public Dictionary<string, AchievementMainInfo> datas = null;
    private Dictionary<long, AchievementMainInfo> dicByUniqueId;
    private ConfigParse parse = new ConfigParse();

    public void BuildDB(object res)
    {
        parse.Parse<AchievementMainInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId); 
    }
    
    public AchievementMainInfo GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }
    public AchievementMainInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
    /// <summary>
    /// Both tables become null, so BuildDB must run again before any GetData call.
    /// </summary>
    public void Clear()
    {
        if (datas != null)
        {
            datas.Clear();
            datas = null;
        }
        if (dicByUniqueId != null)
        {
            dicByUniqueId.Clear();
            dicByUniqueId = null;
        }
    }
}
