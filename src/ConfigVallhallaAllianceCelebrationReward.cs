/*
 * Loads celebration reward rows, each an alliance prestige and sacrifice crystal figure paired
 * with a parsed Reward, and indexes them by string id and by internalId. BuildDB also copies every
 * non-null row with a non-empty id into a list, unsorted, which GetInfoList hands out directly.
 * Clear empties all three collections but keeps them, so lookups afterwards return null instead of
 * throwing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ValhallaAllianceCelebrationRewardInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "alliance_prestige")]
	public long alliancePrestige;

	[Config(Name = "alliance_sacrifice_crystal")]
	public long allianceSacrificeCrystal;

	[Config(Name = "Rewards", CustomType = typeof(Reward), CustomParse = true)]
	public Reward rewards;
}

public class ConfigValhallaAllianceCelebrationReward
{
	private List<ValhallaAllianceCelebrationRewardInfo> _allianceCelebrationRewardInfoList = new List<ValhallaAllianceCelebrationRewardInfo>();
	
	private Dictionary<string, ValhallaAllianceCelebrationRewardInfo> _datas;
	
	private Dictionary<long, ValhallaAllianceCelebrationRewardInfo> _dicByUniqueId;

	public void BuildDB(object res)
	{		
		ConfigParse configParse = new ConfigParse();		
		configParse.Parse(res as Hashtable, "id", out _datas, out _dicByUniqueId);
		
		// BuildDB appends without emptying the list first, so Clear must run before a rebuild or
		// rows appear twice.
		var enumerator = _datas.Values.GetEnumerator();
		while(enumerator.MoveNext())
		{
			if(enumerator.Current == null)
				continue;
			if(string.IsNullOrEmpty(enumerator.Current.id))
				continue;
			_allianceCelebrationRewardInfoList.Add(enumerator.Current);
		}
	}

	public void Clear()
	{
		if (_datas != null)
		{
			_datas.Clear();		
		}
		if (_dicByUniqueId != null)
		{
			_dicByUniqueId.Clear();		
		}
		if(_allianceCelebrationRewardInfoList != null)
		{
			_allianceCelebrationRewardInfoList.Clear();
		}
	}

	public List<ValhallaAllianceCelebrationRewardInfo> GetInfoList()
	{
		// Returns the live list, not a copy. Changes made by a caller affect every later reader.
		return _allianceCelebrationRewardInfoList;
	}
	public ValhallaAllianceCelebrationRewardInfo Get(long interalId)
	{
		if (_dicByUniqueId.ContainsKey (interalId)) 
		{
			return _dicByUniqueId [interalId];
		}
		return null;
	}
	
	public ValhallaAllianceCelebrationRewardInfo Get(string id)
	{
		if (_datas.ContainsKey(id))
		{
			return _datas[id];
		}
		return null;
	}
}
