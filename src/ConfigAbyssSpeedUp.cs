/*
 * Loads speed-up cost rows from a parsed Hashtable into string-keyed and numeric-keyed
 * dictionaries. GetCost maps a use count to a gold price through the rows' inclusive times ranges.
 * BuildDB must run before any lookup.
 */
using System.Collections;  
using System.Collections.Generic;  
using System.Security.Cryptography;
 
/// <summary>  
/// 各个模块DB数据对外接口  
/// </summary>  
public class ConfigAbyssSpeedUp {
	private  Dictionary<long, AbyssSpeedUpInfo> dicByUniqueId; 	public  Dictionary<string, AbyssSpeedUpInfo> datas; 
	
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<AbyssSpeedUpInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}
	
	public AbyssSpeedUpInfo GetData(long id)
	{
		if (dicByUniqueId.ContainsKey(id) == true)
		{
			return dicByUniqueId[id];
		}
		else
			return null;
	}
	
	public AbyssSpeedUpInfo GetData(string id)
	{
		if (datas.ContainsKey(id) == true)
		{
			return datas[id];
		}
		else
			return null;
	}
	
	/// <summary>
	/// Returns the goldCost of the first row whose inclusive range [timesMin, timesMax] contains
	/// times. For example, times 3 matches a row covering 1 to 5. It returns 0 when no row matches,
	/// and with overlapping ranges the dictionary's enumeration order decides.
	/// </summary>
	public int GetCost(long times)
	{
		foreach(var item in datas)
		{
			AbyssSpeedUpInfo info = item.Value;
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
