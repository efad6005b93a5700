/*
 * Loads the rural block table from a Hashtable into two lookups, one by string ID and one by
 * internal id. It then turns each row's comma-separated bSlot text into its slots list and builds
 * a third index keyed by reqLevel. BuildDB must run before any lookup, because the dictionaries
 * stay null until it does.
 */
using System;
using System.Collections.Generic;
using System.Collections;

//郊区地块
public class ConfigRuralBlock
{
	private Dictionary<string, RuralBlockInfo> datas;
	private Dictionary<long, RuralBlockInfo> dicByUniqueId;
	private Dictionary<long, RuralBlockInfo> lev2Data;
	private ConfigParse parse = new ConfigParse();
	
	public ConfigRuralBlock(){}
	
	public void BuildDB(object res)
	{
		parse.Parse<RuralBlockInfo,string>(res as Hashtable,"ID",out datas,out dicByUniqueId);
		ParseSlots();

		lev2Data = new Dictionary<long, RuralBlockInfo>();
		// When several rows share a reqLevel, the first one met while enumerating dicByUniqueId
		// keeps that level and the rest are skipped.
		foreach(long key in dicByUniqueId.Keys)
		{
			RuralBlockInfo info = dicByUniqueId[key];
			if(!lev2Data.ContainsKey(info.reqLevel))
			{
				lev2Data.Add(info.reqLevel, info);
			}
		}
	}

	//大本等级归属
    public RuralBlockInfo GetDataByStrongholdLev(int level)
    {
		if(lev2Data.ContainsKey(level))
		{
			return lev2Data[level];
		}
		return null;
    }

	//通过内部ID
    public RuralBlockInfo GetData(long internalId)
    {
		if(dicByUniqueId.ContainsKey(internalId))
		{
			return dicByUniqueId[internalId];
		}
		return null;
    }

	//通过ID
    public RuralBlockInfo GetData(string ID)
    {
        if(datas.ContainsKey(ID))
        {
            return datas[ID];
        }
        return null;
    }

	//清除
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

	private void ParseSlots()
	{
		var iter = datas.GetEnumerator();
		while(iter.MoveNext())
		{
			var slots = iter.Current.Value.slots;
			// Emptying slots first means a second BuildDB does not append onto the values from an
			// earlier one.
			slots.Clear();

			var strs = iter.Current.Value.bSlot;
			var targets = strs.Split(',');
			// Each piece goes through UpdateData with n starting at 0, and n is appended
			// afterwards, so an empty bSlot still adds one entry because Split returns a single
			// empty string.
			foreach(var s in targets)
			{
				int n = 0;
				DB.DatabaseTools.UpdateData(s, ref n);
				slots.Add(n);
			}
		}
	}
}
