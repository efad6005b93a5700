/*
 * Loads teleport cost rows from a parsed Hashtable into string-keyed and numeric-keyed
 * dictionaries. GetCost turns a use count into a gold price through each row's inclusive times
 * range. BuildDB must run before any lookup.
 */
using System.Collections;  
using System.Collections.Generic;  
using System.Security.Cryptography;
 
/// <summary>  
/// 各个模块DB数据对外接口  
/// </summary>  
public class ConfigAbyssTeleport {
	private  Dictionary<long, AbyssTeleportInfo> dicByUniqueId; 	public  Dictionary<string, AbyssTeleportInfo> datas; 
	
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<AbyssTeleportInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}
	
	public AbyssTeleportInfo GetData(long id)
	{
		if (dicByUniqueId.ContainsKey(id) == true)
		{
			return dicByUniqueId[id];
		}
		else
			return null;
	}
	
	public AbyssTeleportInfo GetData(string id)
	{
		if (datas.ContainsKey(id) == true)
		{
			return datas[id];
		}
		else
			return null;
	}
	
	/// <summary>
	/// Scans the rows and returns the goldCost of the first one whose timesMin to timesMax range,
	/// both ends included, holds times. For example, times 5 matches a row of 5 to 9. It returns 0
	/// if none match; where ranges overlap, enumeration order picks the row.
	/// </summary>
	public int GetCost(long times)
	{
		foreach(var item in datas)
		{
			AbyssTeleportInfo info = item.Value;
			if (times >= info.timesMin && times <= info.timesMax)
				return info.goldCost;
		}
		return 0;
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
	}
	
}
