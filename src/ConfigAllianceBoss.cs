/*
 * Loads the alliance boss table, keeps rows with a non-empty id in a list sorted by internalId,
 * and looks bosses up by long key or string id, returning null when absent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceBoss
{
	private Dictionary<string, AllianceBossInfo> datas;
	private Dictionary<long, AllianceBossInfo>dicByUniqueId;
	
	private List<AllianceBossInfo> allianceBossInfoList = new List<AllianceBossInfo>();

	public void BuildDB (object res)
	{
		ConfigParse par = new ConfigParse();
		par.Parse<AllianceBossInfo, string> (res as Hashtable, "id", out datas, out dicByUniqueId);
		
		foreach(var item in datas.Values)
		{
			if(item == null)
				continue;
			
			if(!string.IsNullOrEmpty(item.id))
			{
				allianceBossInfoList.Add(item);
			}
		}
		
		allianceBossInfoList.Sort (SortByID);
	}
	
	public List<AllianceBossInfo> GetAllianceBossInfoList()
	{
		// Returns the stored list, not a copy; BuildDB appends to it, so a second load adds the
		// rows again.
		return this.allianceBossInfoList;
	}

	public AllianceBossInfo Get(long interalId)
	{
		if (dicByUniqueId.ContainsKey (interalId)) {
			return dicByUniqueId[interalId];
		}
		return null;
	}
	
	public AllianceBossInfo Get(string id)
	{
		if (datas.ContainsKey (id)) {
			return datas[id];
		}
		return null;
	}
	
	public int SortByID(AllianceBossInfo a, AllianceBossInfo b)
	{
		return a.internalId.CompareTo(b.internalId);
	}
}
