/*
 * Holds activity requirement rows, each tied to a sub-activity internalId and ranked by Priority,
 * with a description built from two numbered parameters. ConfigActivityRequirement loads the rows
 * through ConfigParse. It lists one sub-activity's requirements in two ways: by resolving the
 * sub-activity through ConfigManager.inst.DB_ActivityMainSub and scanning, or through a group
 * index built on first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ActivityRequirementInfo
{
    public long internalId;

    [Config(Name = "id")]
    public string ID;

    [Config(Name = "activity_id")]
    public long ActivityMainSubInfo_ID;

    [Config(Name = "priority")]
    public int Priority;

    [Config(Name = "requirement")]
    public string Requirement;

    [Config(Name = "req_param_1")]
    public int Unit;

    [Config(Name = "req_value_1")]
    public int ValueOneUnit;

    [Config(Name = "description")]
    public string DescriptionKey;

    /// <summary>
    /// Builds a fresh parameter map on each read: "1" gets Unit and "2" gets ValueOneUnit as text.
    /// Example: Unit 3 and ValueOneUnit 50 give {"1":"3","2":"50"}, which is passed with
    /// DescriptionKey to GetWithPara.
    /// </summary>
    public string Description
    {
        get
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("1", Unit.ToString());
            param.Add("2", ValueOneUnit.ToString());
            return I2.Loc.ScriptLocalization.GetWithPara(DescriptionKey, param, true);
        }
    }
}
public class ConfigActivityRequirement
{
    private Dictionary<string, ActivityRequirementInfo> datas = null;
    private Dictionary<long, ActivityRequirementInfo> dicByUniqueId;
    private Dictionary<long, List<ActivityRequirementInfo>> dicByActivityMainID;
    private ConfigParse parse = new ConfigParse();
    
    public void BuildDB(object res)
    {
        parse.Parse<ActivityRequirementInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
    }

    public ActivityRequirementInfo GetData(int id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }

    /// <summary>
    /// The id must exist in the sub-activity table, because the row found there is used without a
    /// null check. Matching rows are sorted by Priority ascending.
    /// </summary>
    public List<ActivityRequirementInfo> GetCurrentRequirementInfo(long id)
    {
        List<ActivityRequirementInfo> info = new List<ActivityRequirementInfo>();

        ActivityMainSubInfo mainInfo = ConfigManager.inst.DB_ActivityMainSub.GetData(id);
        foreach (ActivityRequirementInfo item in dicByUniqueId.Values)
        {
            if (item.ActivityMainSubInfo_ID == mainInfo.internalId)
            {
                info.Add(item);
            }

        }

        info.Sort(CompareItem);
        return info;
    }

    private int CompareItem(ActivityRequirementInfo a, ActivityRequirementInfo b)
    {

        return a.Priority.CompareTo(b.Priority);
    }

    public ActivityRequirementInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

    /// <summary>
    /// Takes the sub-activity internalId directly. The index is built once and never reset, and an
    /// id with no requirements throws KeyNotFoundException.
    /// </summary>
    public List<ActivityRequirementInfo> GetRequireByActivityMainID(long internalID)
    {

        if (dicByActivityMainID == null)
        {
            dicByActivityMainID = new Dictionary<long, List<ActivityRequirementInfo>>();
            foreach (var item in dicByUniqueId)
            {
                long mainId = item.Value.ActivityMainSubInfo_ID;
                if (!dicByActivityMainID.ContainsKey(mainId))
                {
                    dicByActivityMainID.Add(mainId , new List<ActivityRequirementInfo>());
                }
                dicByActivityMainID[mainId].Add(item.Value);
                // The list is re-sorted after every insert, so each group ends in ascending
                // Priority order.
                dicByActivityMainID[mainId].Sort(delegate(ActivityRequirementInfo x, ActivityRequirementInfo y)
                {
                    return x.Priority.CompareTo(y.Priority);
                });
            }
        }

        return dicByActivityMainID[internalID];
    }
}
