/*
 * Loads the alliance activity reward table and offers lookups by key, by activity, by activity and
 * alliance level, and by string ID through lazily built caches. Both caches are filled once from
 * the long-keyed dictionary, so BuildDB must run first, and the caches are not refreshed
 * afterwards.
 */
using System.Collections.Generic;
using System.Collections;
// Config file of allianceActivityReward
public class ConfigAllianceActivityReward
{
	private Dictionary<string, AllianceActivityReward> datas;
	private Dictionary<long, AllianceActivityReward> dicByUniqueId;
	private Dictionary<long, AllianceActivityReward> dicByMainInternalID;
	private Dictionary<string, AllianceActivityReward> rewardInfoMap;
	
	public void BuildDB(object res)
	{
		parse.Parse(res as Hashtable, "ID",out datas, out dicByUniqueId);
	}

	private ConfigParse parse = new ConfigParse();
    
    public AllianceActivityReward GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }
    public AllianceActivityReward GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }

	/// <summary>
	/// The cache keeps one reward per activity. When two rows share an activity id, for example rows
	/// for different alliance levels, the last one read is kept.
	/// </summary>
	public AllianceActivityReward GetDataByMainInternalID(long internalID)
	{
		if (dicByMainInternalID == null) {
			dicByMainInternalID = new Dictionary<long, AllianceActivityReward>();
			foreach (KeyValuePair<long, AllianceActivityReward> item in dicByUniqueId) {
				dicByMainInternalID[item.Value.ActivityMainSubInfo_ID] = item.Value;
			}
		}

		// An activity with no row throws KeyNotFoundException here rather than returning null.
		return dicByMainInternalID [internalID];
	}

    public AllianceActivityReward GetCurrentStepReward(long id, long lev)
    {
        // id must resolve in the main-sub table, since its internalId is read unchecked. The first
        // row in dictionary order matching that activity and alliance level is returned, or null
        // if none matches.
        AllianceActivitySubInfo activityInfo = ConfigManager.inst.DB_AllianceActivityMainSub.GetData(id);
        foreach(AllianceActivityReward reward in dicByUniqueId.Values)
        {
            if (null != reward)
            {
                if (reward.ActivityMainSubInfo_ID == activityInfo.internalId
                && reward.AllianceLev == lev)
                {
                    return reward;
                }
            }
        }

        return null;
    }

	public AllianceActivityReward GetDataByID(string id)
	{
		if (rewardInfoMap == null) {
			rewardInfoMap = new Dictionary<string, AllianceActivityReward>();
			foreach(KeyValuePair<long, AllianceActivityReward> item in dicByUniqueId) {
				// Add throws ArgumentException if two rows share an ID, and the lookup below
				// throws KeyNotFoundException for an unknown id, unlike GetData(string).
				rewardInfoMap.Add(item.Value.ID, item.Value);
			}
		}

		return rewardInfoMap [id];
	}
}
