/*
 * Loads wonder package rows, each an ordering value, a max count, a Reward, a name and an icon,
 * and indexes them by string id and by internalId. BuildDB also builds a list of the rows with a
 * non-empty id, sorted by ascending sort value, which GetAllWonderPackageInfo returns directly.
 * Clear empties the collections in place.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WonderPackageInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string id;
	
	[Config(Name = "sort")]
	public int sort;
	
	[Config(Name = "max_number")]
	public int maxNumber;
	
	[Config(Name = "Rewards", CustomType = typeof(Reward), CustomParse = true)]
	public Reward reward;

	[Config(Name = "name")]
	public string name;
	
	[Config(Name = "icon")]
	public string icon;
}

public class ConfigWonderPackage
{
	private Dictionary<string, WonderPackageInfo> datas;
	private Dictionary<long, WonderPackageInfo> dicByUniqueId;
	private List<WonderPackageInfo> wonderPackageList = new List<WonderPackageInfo>();

	public void BuildDB (object res)
	{
		ConfigParse parse = new ConfigParse();
		parse.Parse<WonderPackageInfo,string>(res as Hashtable, "id", out datas, out dicByUniqueId);
		var enumerator = datas.Values.GetEnumerator();
		while(enumerator.MoveNext())
		{
			if(enumerator.Current == null)
				continue;
			if(string.IsNullOrEmpty(enumerator.Current.id))
				continue;
			// Appended without emptying the list first, so Clear must run before a rebuild or
			// packages repeat.
			wonderPackageList.Add(enumerator.Current);
		}

		wonderPackageList.Sort(SortBySortOrder);
	}
	public List<WonderPackageInfo> GetAllWonderPackageInfo()
	{
		// The live sorted list is returned, not a copy.
		return wonderPackageList;
	}
	public WonderPackageInfo Get(long interalId)
	{
		if (dicByUniqueId.ContainsKey (interalId)) 
		{
			return dicByUniqueId [interalId];
		}
		return null;
	}
	
	public WonderPackageInfo Get(string id)
	{
		if (datas.ContainsKey(id))
		{
			return datas[id];
		}
		return null;
	}

	public int SortBySortOrder(WonderPackageInfo a , WonderPackageInfo b)
	{
		// Ascending, so a package with sort 1 comes before one with sort 5. List.Sort is not
		// stable, so rows with equal sort values have no fixed order.
		return a.sort.CompareTo(b.sort);
	}

	public void Clear()
	{
		if (datas != null)
		{
			datas.Clear();		
		}
		if (dicByUniqueId != null)
		{
			dicByUniqueId.Clear();		
		}
		if(wonderPackageList != null)
		{
			wonderPackageList.Clear();
		}
	}
}
