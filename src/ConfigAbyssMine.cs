/*
 * Builds the mine config rows from a parsed Hashtable, keyed by the "ID" column, into a
 * string-keyed and a numeric-keyed dictionary. GetData returns null for unknown ids. BuildDB must
 * run first, and after Clear both lookups need a rebuild.
 */
using System.Collections;  
using System.Collections.Generic;  
using System.Security.Cryptography;
 
/// <summary>  
/// 各个模块DB数据对外接口  
/// </summary>  
public class ConfigAbyssMine {
	private  Dictionary<long, AbyssMineInfo> dicByUniqueId; 	public  Dictionary<string, AbyssMineInfo> datas; 
	
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<AbyssMineInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}
	
	public AbyssMineInfo GetData(long id)
	{
		if (dicByUniqueId.ContainsKey(id) == true)
		{
			return dicByUniqueId[id];
		}
		else
			return null;
	}
	
	public AbyssMineInfo GetData(string id)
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
	}
	
}
