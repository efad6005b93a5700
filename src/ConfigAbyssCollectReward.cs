/*
 * Turns a parsed config Hashtable into collect-reward lookups, with rows keyed by their "ID"
 * column. It builds one dictionary by string id and one by numeric unique id, plus a list of all
 * rows sorted by NumReq. BuildDB must run before any GetData call or property read. Clear drops
 * all three collections, so lookups need a new BuildDB.
 */
using System;  
using System.Collections;  
using System.Collections.Generic;  
using System.Security.Cryptography;
 
/// <summary>  
/// 各个模块DB数据对外接口  
/// </summary>  
public class ConfigAbyssCollectReward {
	private  Dictionary<long, AbyssCollectRewardInfo> dicByUniqueId; 	public  Dictionary<string, AbyssCollectRewardInfo> datas; 	private List<AbyssCollectRewardInfo> allCollectRewardInfo;
	
	public List<AbyssCollectRewardInfo> AllCollectRewardInfo{
		get{
			return allCollectRewardInfo;
		}
	}
	
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<AbyssCollectRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
		// A new list is made on every build, so a list handed out earlier keeps the old rows.
		allCollectRewardInfo = new List<AbyssCollectRewardInfo>();
		foreach(var item in dicByUniqueId)
		{
			allCollectRewardInfo.Add(item.Value);
		}
		// Sorted ascending by NumReq, so rows with 10, 5 and 20 come out as 5, 10 and 20.
		// List.Sort is unstable, so rows with equal NumReq may be in any order.
		allCollectRewardInfo.Sort(delegate(AbyssCollectRewardInfo x, AbyssCollectRewardInfo y) { return x.NumReq.CompareTo(y.NumReq); });
	}
	
	/// <summary>
	/// Returns null for an unknown id rather than throwing.
	/// </summary>
	public AbyssCollectRewardInfo GetData(long id)
	{
		if (dicByUniqueId.ContainsKey(id) == true)
		{
			return dicByUniqueId[id];
		}
		else
			return null;
	}
	
	public AbyssCollectRewardInfo GetData(string id)
	{
		if (datas.ContainsKey(id) == true)
		{
			return datas[id];
		}
		else
			return null;
	}
	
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
		if (allCollectRewardInfo != null)
		{
			allCollectRewardInfo.Clear();
			allCollectRewardInfo = null;
		}
	}
	
}
