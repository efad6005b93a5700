/*
 * Stores battle-wounded config rows that ConfigParse reads from a Hashtable, keyed both by the id
 * column and by a long internal id. BuildDB must run before either GetData, which returns null for
 * an unknown key. Clear empties and nulls both maps, so lookups need another BuildDB after it.
 */
using System.Collections;
using System.Collections.Generic;
using DB;

public class ConfigBattleWoundedData 
{
	public long internalId;
	[Config(Name = "id")]public string id;
	[Config(Name = "loss_rate")]public float loss_rate;
	[Config(Name = "wound_rate")]public int wound_rate;
}

public class ConfigBattleWounded
{
	private Dictionary<string, ConfigBattleWoundedData> m_BattleWoundedByUniqueId; 
	private Dictionary<long, ConfigBattleWoundedData> m_BattleWoundedByInternalId;  

	public ConfigBattleWounded()
	{
	}
	
	/// <summary>
	/// If res is not a Hashtable, the as-cast passes null to Parse.
	/// </summary>
	public void BuildDB(object res)
	{
		ConfigParse parse = new ConfigParse ();
		parse.Parse<ConfigBattleWoundedData, string>(res as Hashtable, "id", out m_BattleWoundedByUniqueId, out m_BattleWoundedByInternalId);
	}

	public ConfigBattleWoundedData GetData(long internalId)
	{
		ConfigBattleWoundedData data = null;
		m_BattleWoundedByInternalId.TryGetValue (internalId, out data);
		return data;
	}

	public ConfigBattleWoundedData GetData(string id)
	{
		ConfigBattleWoundedData data = null;
		m_BattleWoundedByUniqueId.TryGetValue (id, out data);
		return data;
	}
	
	public void Clear()
	{
		if (m_BattleWoundedByUniqueId != null) 
		{
			m_BattleWoundedByUniqueId.Clear();
			m_BattleWoundedByUniqueId = null;
		}

		if (m_BattleWoundedByInternalId != null) 
		{
			m_BattleWoundedByInternalId.Clear();
			m_BattleWoundedByInternalId = null;
		}
	}
}
