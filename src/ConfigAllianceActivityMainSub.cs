/*
 * Loads the alliance activity main-sub table and looks rows up by string ID or by long key,
 * returning null when a key is absent.
 */
using System.Collections;
using System.Collections.Generic;
// Config file of allianceActivityMainSub
public class ConfigAllianceActivityMainSub
{
	private Dictionary<string, AllianceActivitySubInfo> datas;
	private Dictionary<long, AllianceActivitySubInfo> dicByUniqueId;

	public ConfigAllianceActivityMainSub()
	{
	}

	public void BuildDB(object res)
	{
		// BuildDB must run before either GetData, since both dictionaries are assigned only here.
		parse.Parse(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}
	
	private ConfigParse parse = new ConfigParse();

	public AllianceActivitySubInfo GetData(long id)
	{
		if(dicByUniqueId.ContainsKey(id))
		{
			return dicByUniqueId[id];
		}
		return null;
	}
	public AllianceActivitySubInfo GetData(string id)
	{
		if(datas.ContainsKey(id))
		{
			return datas[id];
		}
		return null;
	}
}
