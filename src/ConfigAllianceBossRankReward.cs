/*
 * Loads the alliance boss rank reward table, keeps rows with a non-empty id in a list ordered by
 * SortByID, and finds rewards by key or by rank.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceBossRankReward
{
	private Dictionary<string, AllianceBossRankRewardInfo> datas;
    private Dictionary<long, AllianceBossRankRewardInfo> dicByUniqueId;
    private List<AllianceBossRankRewardInfo> allianceBossRankRewardInfoList = new List<AllianceBossRankRewardInfo>();

	public void BuildDB (object res)
	{
		ConfigParse par = new ConfigParse();
        par.Parse<AllianceBossRankRewardInfo, string>(res as Hashtable, "id", out datas, out dicByUniqueId);

		foreach(var item in datas.Values)
		{
			if(item == null)
				continue;
			
			if(!string.IsNullOrEmpty(item.id))
			{
                allianceBossRankRewardInfoList.Add(item);
			}
		}
		this.allianceBossRankRewardInfoList.Sort (SortByID);
    }
	
	public List<AllianceBossRankRewardInfo> GetAllianceBossRankRewardInfoList ()
	{
        return this.allianceBossRankRewardInfoList;
	}

	public AllianceBossRankRewardInfo Get(long interalId)
	{
		if (dicByUniqueId.ContainsKey (interalId)) {
			return dicByUniqueId[interalId];
		}
		return null;
	}
	
	public AllianceBossRankRewardInfo Get(string id)
	{
		if (datas.ContainsKey (id)) {
			return datas[id];
		}
		return null;
	}

    public AllianceBossRankRewardInfo GetAllianceBossRewardByRank(int rank)
    {
        // Returns the first row in dictionary order whose rank equals the argument, or null, so
        // duplicate ranks resolve to whichever row is enumerated first.
        foreach(var item in this.datas)
        {
            if (rank == item.Value.rank)
            {
                return item.Value;
            }
        }
        return null;
    }
	
	public int SortByID(AllianceBossRankRewardInfo a, AllianceBossRankRewardInfo b)
	{
        // Both values start at 0 and are passed by ref to UpdateData with each row's id. Rows are
        // then ordered by the resulting ints, and any values left at 0 compare equal.
        int aI = 0;
        int bI = 0;

        DB.DatabaseTools.UpdateData(a.id, ref aI);
        DB.DatabaseTools.UpdateData(b.id, ref bI);

        return aI.CompareTo(bI);
	}
}
