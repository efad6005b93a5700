/*
 * Loads alliance sacrifice config rows from a parsed Hashtable and indexes them two ways, by the
 * string "id" column and by internalId. BuildDB must run before any lookup, because both
 * dictionaries stay null until it fills them. Clear sets them back to null, so calling Get or
 * GetAll after Clear throws until BuildDB runs again.
 */
using System.Collections.Generic;
using System.Collections;

public class ValhallaAllianceSacrificeInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string id;

	[Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
	public Reward rewards;

	[Config(Name = "prestige")]
	public long prestige;
	[Config(Name = "sacrifice_crystal_price")]
	public int sacrifice_crystal_price;
	[Config(Name = "valor_coin_price_sponsor_cost_value")]
	public int sponsor_cost_value;
	[Config(Name = "sacrifice_item_id")]
	public long sacrifice_item_id;
	[Config(Name = "sacrifice_item_value")]
	public int sacrifice_item_value;
	[Config(Name = "sacrifice_times_max")]
	public int max_time;
	[Config(Name = "duration")]
	public int duration;
	[Config(Name = "cd_time")]
	public int cd_time;
	[Config(Name = "individual_sacrifice_times_max")]
	public int individual_max_time;
}

public class ConfigAllianceSacrifice
{
	private Dictionary<string, ValhallaAllianceSacrificeInfo> m_DataByID;

	private Dictionary<long, ValhallaAllianceSacrificeInfo> m_DataByInternalID;

	public void BuildDB(object result)
	{
		ConfigParse configParse = new ConfigParse();
		// A result that is not a Hashtable reaches Parse as null through the "as" cast. Both maps
		// come back through out parameters, which replaces whatever they held before.
		configParse.Parse(result as Hashtable, "id", out m_DataByID, out m_DataByInternalID);
	}

	public ValhallaAllianceSacrificeInfo Get(string id)
	{
		ValhallaAllianceSacrificeInfo value = null;
		// TryGetValue leaves value null on a miss, so an unknown id returns null instead of
		// throwing.
		m_DataByID.TryGetValue(id, out value);
		return value;
	}

	public ValhallaAllianceSacrificeInfo Get(long internalId)
	{
		ValhallaAllianceSacrificeInfo value = null;
		m_DataByInternalID.TryGetValue(internalId, out value);
		return value;
	}

	/// <summary>
	/// Builds a new list on each call, so callers may change it freely. Its order follows
	/// dictionary enumeration, which is unspecified.
	/// </summary>
	public List<ValhallaAllianceSacrificeInfo> GetAll()
	{
		List<ValhallaAllianceSacrificeInfo> list = new List<ValhallaAllianceSacrificeInfo>();
		var enumerator = m_DataByID.GetEnumerator();
		while (enumerator.MoveNext())
		{
			list.Add(enumerator.Current.Value);
		}
		return list;
	}

	public void Clear()
	{
		if (m_DataByID != null)
		{
			m_DataByID.Clear();
			m_DataByID = null;
		}
		if (m_DataByInternalID != null)
		{
			m_DataByInternalID.Clear();
			m_DataByInternalID = null;
		}
	}
}
