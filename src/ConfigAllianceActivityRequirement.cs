/*
 * Loads the alliance activity requirement table and groups its rows by activity, ordered by
 * Priority. GetCurrentRequirementInfo resolves a main-sub id through ConfigManager first and scans
 * all rows on each call. GetRequireByActivityMainID builds a per-activity cache once from the
 * long-keyed dictionary and reuses it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
// Config file of allianceActivityRequirement
public class ConfigAllianceActivityRequirement
{
	private Dictionary<string, AllianceActivityRequirementInfo> datas;
	private Dictionary<long, AllianceActivityRequirementInfo> dicByUniqueId;
	
	public void BuildDB(object res)
	{
		parse.Parse(res as Hashtable, "ID",out datas, out dicByUniqueId);
	}
	
	private ConfigParse parse = new ConfigParse();

    public AllianceActivityRequirementInfo GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }

    public List<AllianceActivityRequirementInfo> GetCurrentRequirementInfo(long id)
    {
        List<AllianceActivityRequirementInfo> info = new List<AllianceActivityRequirementInfo>();
        // id must resolve in the main-sub table, because activityInfo.internalId is read without a
        // null check; rows are then matched on that internalId.
        AllianceActivitySubInfo activityInfo = ConfigManager.inst.DB_AllianceActivityMainSub.GetData(id);
        foreach (AllianceActivityRequirementInfo req in this.dicByUniqueId.Values)
        {
            if (req.ActivityMainSubInfo_ID == activityInfo.internalId)
            {
                info.Add(req);
            }
        }
        info.Sort(CompareItem);
        return info;
    }

    private int CompareItem(AllianceActivityRequirementInfo a, AllianceActivityRequirementInfo b)
    {
        return a.Priority.CompareTo(b.Priority);
    }

    public AllianceActivityRequirementInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }


	private Dictionary<long, List<AllianceActivityRequirementInfo>> dicByActivityMainID;
	public List<AllianceActivityRequirementInfo> GetRequireByActivityMainID(long internalID)
	{
		// The cache is built on the first call only, so it reflects the data loaded at that time.
		if (dicByActivityMainID == null) {
			dicByActivityMainID = new Dictionary<long, List<AllianceActivityRequirementInfo>> ();
			foreach (KeyValuePair<long, AllianceActivityRequirementInfo> item in dicByUniqueId) {
				long mainID = item.Value.ActivityMainSubInfo_ID;
				if (!dicByActivityMainID.ContainsKey(mainID))
				{
					dicByActivityMainID.Add (mainID, new List<AllianceActivityRequirementInfo> ());
				}
				dicByActivityMainID[mainID].Add(item.Value);
				// Sorting after each add leaves every list in ascending Priority order once the
				// loop ends.
				dicByActivityMainID[mainID].Sort ((AllianceActivityRequirementInfo x, AllianceActivityRequirementInfo y) => {
					return x.Priority.CompareTo(y.Priority);
				});
			}
		}

		// An activity with no rows has no key, so the indexer throws KeyNotFoundException instead
		// of returning an empty list.
		return dicByActivityMainID[internalID];
	}
}
