/*
 * Holds suit-enhance config rows and finds, for a level and a bag type, the nearest row at or
 * below that level and the nearest row above it. The bag type picks the type column value:
 * dragon_knight for BagType.DragonKnight and lord for any other type. Both searches scan all rows
 * linearly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConfigEquipmentSuitEnhanceInfo
{
	public long internalId;
	[ConfigAttribute(Name = "id")]
	public string ID;
	[ConfigAttribute(Name = "enhance_level_req")]
	public int enhanceLevelReq;
	[ConfigAttribute(Name = "enhance_value")]
	public float enhanceValue;
	[ConfigAttribute(Name = "type")]
	public string type;
}

public class ConfigEquipmentSuitEnhance
{
	Dictionary<string, ConfigEquipmentSuitEnhanceInfo> datas;
	Dictionary<long, ConfigEquipmentSuitEnhanceInfo> dicByUniqueId;
	
	public ConfigEquipmentSuitEnhance()
	{
	}
	
	int SortByRequireNumber(ConfigEquipmentSuitMainInfo a, ConfigEquipmentSuitMainInfo b)
	{
		return a.numberRequired.CompareTo (b.numberRequired);
	}
	
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse ();
		parse.Parse<ConfigEquipmentSuitEnhanceInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}
	
	public ConfigEquipmentSuitEnhanceInfo GetData(long internalID)
	{
		// The indexer throws KeyNotFoundException for an unknown id instead of returning null.
		return dicByUniqueId[internalID];
	}

	/// <summary>
	/// This keeps the highest enhanceLevelReq that is not above level. For example, rows at 5, 10
	/// and 20 give 10 for level 12, and null for level 3. When requirements are equal, the first
	/// row met is kept.
	/// </summary>
	public ConfigEquipmentSuitEnhanceInfo GetLessEqual(long level, BagType bagType)
	{
		string type = bagType == BagType.DragonKnight ? "dragon_knight" : "lord";
		ConfigEquipmentSuitEnhanceInfo info = null;
		foreach (var e in datas.Values)
		{
			if (e.type == type && e.enhanceLevelReq <= level)
			{
				if (info == null || info.enhanceLevelReq < e.enhanceLevelReq)
				{
					info = e;
				}
			}
		}
		return info;
	}

	/// <summary>
	/// This keeps the lowest enhanceLevelReq strictly above level. With rows at 5, 10 and 20, level
	/// 12 gives 20, level 10 gives 20 and level 20 gives null.
	/// </summary>
	public ConfigEquipmentSuitEnhanceInfo GetGreater(long level, BagType bagType)
	{
		string type = bagType == BagType.DragonKnight ? "dragon_knight" : "lord";
		ConfigEquipmentSuitEnhanceInfo info = null;
		foreach (var e in datas.Values)
		{
			if (e.type == type && e.enhanceLevelReq > level)
			{
				if (info == null || info.enhanceLevelReq > e.enhanceLevelReq)
				{
					info = e;
				}
			}
		}
		return info;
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
