/*
 * Loads the alliance activity rank reward table and answers lookups by key, by activity and rank,
 * and by activity. The list queries scan every row, skip nulls, filter on ActivityMainSubInfo_ID
 * and return a new list sorted by MinRank.
 */
using System;
using System.Collections.Generic;
using System.Collections;
// Config file of allianceActivityRankReward
public class ConfigAllianceActivityRankReward
{
	public Dictionary<string, AllianceActivityRankRewardInfo> datas;
	private Dictionary<long, AllianceActivityRankRewardInfo> dicByUniqueId;

	public ConfigAllianceActivityRankReward()
	{
	}

	public void BuildDB(object res)
	{
		parse.Parse(res as Hashtable, "ID",out datas, out dicByUniqueId);
	}
	
	private ConfigParse parse = new ConfigParse();


	/// <summary>
	/// Returns the first row in dictionary order whose activity matches and whose inclusive band
	/// holds the rank. With bands 1-3 and 4-10, rank 4 gets the second row and rank 11 gets null.
	/// </summary>
	public AllianceActivityRankRewardInfo GetRewardInfo(long activity_id, int rank)
	{
		foreach(AllianceActivityRankRewardInfo info in datas.Values)
		{
			if(null != info)
			{
				if(info.ActivityMainSubInfo_ID == activity_id && rank >= info.MinRank && rank <= info.MaxRank)
				{
					return info;
				}
			}
		}
		return null;
	}

	public List<AllianceActivityRankRewardInfo> GetTotalRewardInfos()
	{
		List<AllianceActivityRankRewardInfo> result = new List<AllianceActivityRankRewardInfo> ();
		foreach(AllianceActivityRankRewardInfo info in datas.Values)
		{
			if(null != info)
			{
				// Rows with activity id 0 form the set returned here, independent of any single
				// activity.
				if(info.ActivityMainSubInfo_ID == 0)
				{
					result.Add (info);
				}
			}
		}
		result.Sort ((AllianceActivityRankRewardInfo x, AllianceActivityRankRewardInfo y) => {
			return x.MinRank.CompareTo(y.MinRank);
		});
		return result;
	}

	public List<AllianceActivityRankRewardInfo> GetRewardInfos(long activity_id)
	{
		List<AllianceActivityRankRewardInfo> result = new List<AllianceActivityRankRewardInfo>();
		foreach(AllianceActivityRankRewardInfo info in datas.Values)
		{
			if(null != info)
			{
				if(info.ActivityMainSubInfo_ID == activity_id)
				{
					result.Add(info);
				}
			}
		}

		// Ordering by MinRank lists bands by ascending start, so 1-3 comes before 4-10.
		result.Sort((AllianceActivityRankRewardInfo x, AllianceActivityRankRewardInfo y) => {
			return x.MinRank.CompareTo(y.MinRank);
		});

		return result;
	}

    public AllianceActivityRankRewardInfo GetData(long id)
    {
        if (dicByUniqueId.ContainsKey(id))
        {
            return dicByUniqueId[id];
        }
        return null;
    }
    public AllianceActivityRankRewardInfo GetData(string id)
    {
        if (datas.ContainsKey(id))
        {
            return datas[id];
        }
        return null;
    }
}
