/*
 * Loads scroll-combine config rows and, from them, maps each scroll chip id to the list of scroll
 * ids it can combine into. BuildDB parses the rows into two dictionaries and then rebuilds the
 * chip map, and GetCombineTarget reads only that map.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DB;

public class ConfigEquipmentScrollCombineInfo
{
	public long internalId;
	[ConfigAttribute(Name = "ID")]
	public string ID;
	[ConfigAttribute(Name = "scroll_id")]
	public long scrollID;
	[ConfigAttribute(Name = "scroll_chip_id")]
	public long scrollChipID;
	[ConfigAttribute(Name = "need_chip_number")]
	public long needNumber;
	[ConfigAttribute(Name = "include")]
	public bool include;
}

public class ConfigEquipmentScrollCombine
{
	Dictionary<string, ConfigEquipmentScrollCombineInfo> datas;
	Dictionary<long, ConfigEquipmentScrollCombineInfo> dicByUniqueId;
	/// <summary>
	/// This maps a chip id to its target scroll ids with one entry per row, so a chip used by
	/// several rows lists several scrolls.
	/// </summary>
	Dictionary<long, List<long>> combineTarget;

	ConfigParse parse = new ConfigParse ();

	public ConfigEquipmentScrollCombine()
	{
	}

	public void BuildDB(object res)
	{
		parse.Parse<ConfigEquipmentScrollCombineInfo, string> (res as Hashtable, "ID", out datas, out dicByUniqueId);
		// BuildDB creates a new map each time, so rows from an earlier load are not kept.
		combineTarget = new Dictionary<long, List<long>> ();
		foreach (var data in dicByUniqueId.Values) {
			if (!combineTarget.ContainsKey (data.scrollChipID)) {
				combineTarget.Add(data.scrollChipID, new List<long>());
			}
			// For example, rows with chip 7 and scroll 100 and with chip 7 and scroll 101 give
			// chip 7 the list 100, 101, in row enumeration order. A repeated pair is added twice.
			combineTarget[data.scrollChipID].Add(data.scrollID);
		}
	}

	public List<long> GetCombineTarget(long scrollChipInternalID)
	{
		List<long> targetScrolls = null;
		// This returns the stored list itself, so a caller's changes show in later calls. An
		// unknown chip gives null.
		combineTarget.TryGetValue (scrollChipInternalID, out targetScrolls);
		return targetScrolls;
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
