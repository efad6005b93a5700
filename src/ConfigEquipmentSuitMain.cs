/*
 * Holds equipment suit bonus rows and groups them by suit group id, with each group sorted by how
 * many pieces it requires. BuildDB parses the rows and then regroups them, and
 * GetEquipmentSuitEffectMap hands out one group's list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ConfigEquipmentSuitMainInfo
{
	public long internalId;
	[ConfigAttribute(Name = "id")]
	public string ID;
	[ConfigAttribute(Name = "suit_group_id")]
	public long suitGroupId;
	[ConfigAttribute(Name = "number_req")]
	public int numberRequired;
	/// <summary>
	/// Benefits is filled by its own parser rather than by a plain column conversion.
	/// </summary>
	[ConfigAttribute(Name = "Benefits", CustomParse = true, CustomType = typeof(Benefits))]
	public Benefits benefits;
}

public class ConfigEquipmentSuitMain
{
	Dictionary<string, ConfigEquipmentSuitMainInfo> datas;
	Dictionary<long, ConfigEquipmentSuitMainInfo> dicByUniqueId;

	/// <summary>
	/// This maps a suit group id to its rows in ascending numberRequired order, and the list
	/// objects are handed out as they are.
	/// </summary>
	Dictionary<long, List<ConfigEquipmentSuitMainInfo>> equipmentSuitEffectMap = new Dictionary<long, List<ConfigEquipmentSuitMainInfo>>();

	public ConfigEquipmentSuitMain()
	{
	}
	
	int SortByRequireNumber(ConfigEquipmentSuitMainInfo a, ConfigEquipmentSuitMainInfo b)
	{
		return a.numberRequired.CompareTo (b.numberRequired);
	}
	
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse ();
		parse.Parse<ConfigEquipmentSuitMainInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
		// The map is created once at field init and is cleared here, so a second
		// BuildDB groups every row afresh.
		equipmentSuitEffectMap.Clear();
		foreach (var kvp in dicByUniqueId) 
		{
			if(!equipmentSuitEffectMap.ContainsKey(kvp.Value.suitGroupId))
			{
				equipmentSuitEffectMap.Add (kvp.Value.suitGroupId, new List<ConfigEquipmentSuitMainInfo>());
			}
			equipmentSuitEffectMap[kvp.Value.suitGroupId].Add(kvp.Value);
		}
		foreach (var data in equipmentSuitEffectMap.Values) 
		{
			// For example, a group with rows needing 4, 2 and 6 pieces ends up ordered 2, 4, 6.
			// List.Sort is unstable, so rows with equal counts may come in any order.
			data.Sort(SortByRequireNumber);
		}
	}
	
	public ConfigEquipmentSuitMainInfo GetData(long internalID)
	{
		// This throws KeyNotFoundException for an unknown id.
		return dicByUniqueId[internalID];
	}

	public List<ConfigEquipmentSuitMainInfo> GetEquipmentSuitEffectMap(long equipmentSuitGroupId)
	{
		// This returns null for a group with no rows.
		if (equipmentSuitEffectMap.ContainsKey(equipmentSuitGroupId))
		{
			return equipmentSuitEffectMap[equipmentSuitGroupId];
		}
		else
		{
			return null;
		}
	}
	
	public void Clear()
	{
		if(datas != null)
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
