/*
 * Builds rank-reward config rows from a parsed Hashtable into string-keyed and numeric-keyed
 * dictionaries and a list sorted by rankMin. GetData looks rows up by either key and returns null
 * when the key is missing.
 */
using System;  
using System.Collections;  
using System.Collections.Generic;  
using System.Security.Cryptography;
 
/// <summary>  
/// 各个模块DB数据对外接口  
/// </summary>  
public class ConfigAbyssRankReward {
	/// <summary>
	/// The list is created once and refilled from scratch each time BuildDB is called.
	/// </summary>
	private  Dictionary<long, AbyssRankRewardInfo> dicByUniqueId; 	public  Dictionary<string, AbyssRankRewardInfo> datas; 	private List<AbyssRankRewardInfo> _allRankReward = new List<AbyssRankRewardInfo>();
	
	public List<AbyssRankRewardInfo> AllRankReward{
		get{
			return _allRankReward;
		}
	}
	
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<AbyssRankRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
		_allRankReward.Clear();
		
		// The list is filled from the string-keyed table.
		foreach(AbyssRankRewardInfo info in datas.Values)
		{
			_allRankReward.Add(info);
		}
		// Sorted ascending by rankMin, so rows with rankMin 11, 1 and 4 come out as 1, 4 and 11.
		_allRankReward.Sort(delegate(AbyssRankRewardInfo x, AbyssRankRewardInfo y) { return x.rankMin.CompareTo(y.rankMin); });
	}
	
	public AbyssRankRewardInfo GetData(long id)
	{
		if (dicByUniqueId.ContainsKey(id) == true)
		{
			return dicByUniqueId[id];
		}
		else
			return null;
	}
	
	public AbyssRankRewardInfo GetData(string id)
	{
		if (datas.ContainsKey(id) == true)
		{
			return datas[id];
		}
		else
			return null;
	}
	
	/// <summary>
	/// Only the dictionaries are dropped here. AllRankReward keeps its rows until the next BuildDB
	/// clears and refills it.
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
