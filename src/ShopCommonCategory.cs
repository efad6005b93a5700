/*
 * Loads shop categories keyed by string id and by internal id and lets callers fetch one category
 * or every category in a group. BuildDB must succeed before Get or GetByGroupID, because both read
 * _dataByID without a null check.
 */
using System.Collections.Generic;
using System.Collections;

public class ShopCommonCategory
{
	public long internalId;
	
	[ConfigAttribute(Name = "id")]
	public string id;

	[ConfigAttribute(Name = "group_id")]
	public long group_id;
	
	[ConfigAttribute(Name = "priority")]
    public int priority;

	[ConfigAttribute(Name = "name")]
	public string name;
	
	/// <summary>
	/// Translated on each read, so it follows the current language.
	/// </summary>
	public string LocName{get{return Utils.XLAT(name);}}
}

public class ConfigShopCommonCategory
{
	private Dictionary<string, ShopCommonCategory> _dataByID;
	private Dictionary<long, ShopCommonCategory> _dataByInternalID;
	private ConfigParse _parse = new ConfigParse();
	
	public ConfigShopCommonCategory()
	{
	}

	public void BuildDB(object res)
	{
		Hashtable dataArray = res as Hashtable;
		if (dataArray == null)	
		{
			D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
			return;
		}
		
		_parse.Parse<ShopCommonCategory, string>(dataArray, "id", out _dataByID, out _dataByInternalID);
	}
	
	public ShopCommonCategory Get(string id)
	{
		ShopCommonCategory sc;
		// TryGetValue leaves sc null when the id is absent, so a missing category returns null.
		_dataByID.TryGetValue(id, out sc);
		return sc;
	}

	public List<ShopCommonCategory> GetByGroupID(long groupId)
	{
		List<ShopCommonCategory> ret = new List<ShopCommonCategory>();
		var iter = _dataByID.GetEnumerator();
		// Matches are returned in dictionary enumeration order. The priority field is not applied,
		// so callers must sort the list themselves if they need it ordered.
		while(iter.MoveNext())
		{
			var item = iter.Current.Value;
			if(item.group_id == groupId)
			{
				ret.Add(item);
			}
		}
		return ret;
	}
}
