/*
 * Parses kingdom settings by hand. The "headers" list gives the column positions, every other key
 * must parse as a long internal id, and each row's id and value columns become a
 * KingdomConfigInfo. That object is stored locally and passed to ConfigManager.inst.AddData. The
 * dictionary is created in the constructor, so GetData works even before BuildDB.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

public class ConfigKingdomConfig
{
    public Dictionary<long, KingdomConfigInfo> datas;

    public string[] languageGroupKeys = new string[] { "kingdom_group_1_name", "kingdom_group_2_name" };

	public ConfigKingdomConfig()
	{
		datas = new Dictionary<long, KingdomConfigInfo>();
	}

	public void BuildDB(object res)
	{
		Hashtable ht = res as Hashtable;
		if (ht == null)
		{
			D.error("The Config({0}) load error ; res is not a hashtable or not exsit", this.GetType());
			return;
		}
		ArrayList headers = ht["headers"] as ArrayList;
		if (headers == null)
		{
			D.error("The Config({0}) load error ; headers is not a hashtable or not exsit", this.GetType());
			return;
		}

		int id_Index = ConfigManager.GetIndex(headers, "id");
        int value_Index = ConfigManager.GetIndex(headers, "value");
		// Removed before the loop so the row loop sees only data rows; this also removes the key
		// from the caller's Hashtable.
		ht.Remove("headers");
		foreach (var key in ht.Keys)
		{
			KingdomConfigInfo data = new KingdomConfigInfo();
			if (!Int64.TryParse(key.ToString(), out data.internalId))
			{
				continue;
			}


			ArrayList attr = ht[key] as ArrayList;
			if (attr == null)
			{
				continue;
			}

            // The id column goes into String and the value column into Value; for example, key "7"
            // with id "march_limit" and value 5 gives internalId 7, String "march_limit" and Value
            // 5.
            data.String = ConfigManager.GetString(attr, id_Index);
            data.Value = ConfigManager.GetInt(attr, value_Index);

			PushData(data.internalId, data);
		}
	}

	public Dictionary<long, KingdomConfigInfo>.ValueCollection Values
	{
		get
		{
			return datas.Values;
		}
	}

	private void PushData(long internalId, KingdomConfigInfo data)
	{
		// The first row wins: a repeated internalId is neither stored again nor sent to AddData.
		if (!datas.ContainsKey(internalId))
		{
			datas.Add(internalId, data);
			ConfigManager.inst.AddData(internalId, data);
		}
	}

	/// <summary>
	/// Empties the dictionary but keeps it, so GetData returns null after Clear instead of failing.
	/// </summary>
	public void Clear()
	{
		if (datas != null)
		{
			datas.Clear();
		}
	}

	public KingdomConfigInfo GetData(long internalId)
	{
		if (datas.ContainsKey(internalId))
		{
			return datas[internalId];
		}
		return null;
	}
}
