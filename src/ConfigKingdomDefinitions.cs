/*
 * Parses kingdom definitions by hand from a Hashtable that carries a "headers" column list, keying
 * each row by its long internal id. Each row becomes a KingdomDefinition whose Name is localized
 * during BuildDB. It is stored in data, mapped from its string ID in dicByUniqueId, and passed to
 * ConfigManager.inst.AddData. The two indexers look up by internal id or by string ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using I2.Loc;
using UnityEngine;

public class ConfigKingdomDefinitions
{
	public Dictionary<long, KingdomDefinition> data;
	private Dictionary<string, long> dicByUniqueId;

	public ConfigKingdomDefinitions()
	{
		data = new Dictionary<long, KingdomDefinition>();
		dicByUniqueId = new Dictionary<string, long>();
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

		// Removed before the loop so only data rows are enumerated; the caller's Hashtable loses
		// this key too.
		ht.Remove("headers");

		int id_Index = ConfigManager.GetIndex(headers, "id");
		int locName_Index = ConfigManager.GetIndex(headers, "loc_name_id");

		foreach (var key in ht.Keys)
		{
			KingdomDefinition data = new KingdomDefinition();
			if (!Int64.TryParse(key.ToString(), out data.internalId))
			{
				continue;
			}

			ArrayList attr = ht[key] as ArrayList;
			if (attr == null)
			{
				continue;
			}

			data.ID = ConfigManager.GetString(attr, id_Index);
			// Localized once here, so Name keeps the language that was active when BuildDB ran.
			data.Name = ScriptLocalization.Get(ConfigManager.GetString(attr, locName_Index), true);

			PushData(data);
		}
	}

	public Dictionary<long, KingdomDefinition>.ValueCollection Values
	{
		get
		{
			return data.Values;
		}
	}

	/// <summary>
	/// A repeated internalId is dropped entirely. A new internalId whose ID is already mapped is
	/// stored in data, but string lookups keep pointing at the first one.
	/// </summary>
	private void PushData(KingdomDefinition kingdom)
	{
		if (!data.ContainsKey(kingdom.internalId))
		{
			data.Add(kingdom.internalId, kingdom);
			if (!dicByUniqueId.ContainsKey(kingdom.ID))
			{
				dicByUniqueId.Add(kingdom.ID, kingdom.internalId);
			}
			ConfigManager.inst.AddData(kingdom.internalId, kingdom);
		}
	}

	/// <summary>
	/// Both dictionaries are kept and only emptied, so after Clear the lookups return null or false
	/// rather than throwing.
	/// </summary>
	public void Clear()
	{
		if (data != null)
		{
			data.Clear();
		}
		if (dicByUniqueId != null)
		{
			dicByUniqueId.Clear();
		}
	}

	public KingdomDefinition GetData(long internalId)
	{
		if (data.ContainsKey(internalId))
		{
			return data[internalId];
		}
		return null;
	}

	public KingdomDefinition this[long internalId] { get { return GetData(internalId); } }

	private KingdomDefinition GetData(string ID)
	{
		if (!dicByUniqueId.ContainsKey(ID))
		{
			return null;
		}
		// Resolves the string ID to an internal id first, then reads data; PushData fills both
		// dictionaries together.
		return data[dicByUniqueId[ID]];
	}

	public KingdomDefinition this[string ID] { get { return GetData(ID); } }

	public bool Contains(string ID)
	{
		return dicByUniqueId.ContainsKey(ID);
	}
}
