/*
 * Holds equipment suit group rows, each a string id and a name key, and looks them up by long
 * internal id after BuildDB.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class ConfigEquipmentSuitGroupInfo
{
	public long internalId;
	[ConfigAttribute(Name = "id")]
	public string ID;
	[ConfigAttribute(Name = "name")]
	public string name;

	/// <summary>
	/// The name is localized through ScriptLocalization on every read, and nothing is cached.
	/// </summary>
	public string LocalName {get{return ScriptLocalization.Get(name, true);}}
}

public class ConfigEquipmentSuitGroup
{
	Dictionary<string, ConfigEquipmentSuitGroupInfo> datas;
	Dictionary<long, ConfigEquipmentSuitGroupInfo> dicByUniqueId;
	
	public ConfigEquipmentSuitGroup()
	{
	}

	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse ();
		parse.Parse<ConfigEquipmentSuitGroupInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}
	
	public ConfigEquipmentSuitGroupInfo GetData(long internalID)
	{
		// This throws KeyNotFoundException for an unknown id.
		return dicByUniqueId[internalID];
	}
	
	public void Clear()
	{
		if (datas != null) 
		{
			datas.Clear();
			datas = null;
		}
		
		if(dicByUniqueId != null)
		{
			dicByUniqueId.Clear();
			dicByUniqueId = null;
		}
	}
}
