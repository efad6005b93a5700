/*
 * Holds two configuration tables, one for alliance achievements and one for achievement groups.
 * Each is loaded by BuildDB from a Hashtable through ConfigParse into two dictionaries, one keyed
 * by string id and one by numeric internal id, and is then read back through the Get overloads.
 * Each ConfigAttribute names the table column that fills the field under it.
 */
using System.Collections.Generic;

#region ValhallaAllianceAchievementInfo
public class ValhallaAllianceAchievementInfo
{

    /// <summary>
    /// Carries no ConfigAttribute, unlike the fields below, and is the key type of the second
    /// dictionary that BuildDB fills.
    /// </summary>
    public long internalId;
	[ConfigAttribute(Name = "id")]
	public string id;
	[ConfigAttribute(Name = "group_id")]
	public long groupId;
	[ConfigAttribute(Name = "category")]
	public string category;
	[ConfigAttribute(Name = "formula")]
	public string formula;
	[ConfigAttribute(Name = "value")]
	public long value;
	[ConfigAttribute(Name = "star")]
	public int star;
	[ConfigAttribute(Name = "fund")]
	public int fund;
	[ConfigAttribute(Name = "honor")]
	public int honor;
	[ConfigAttribute(Name = "prestige")]
	public int prestige;
	[ConfigAttribute(Name = "sacrifice_crystal_price")]
	public int sacrifice_crystal_price;
	[ConfigAttribute(Name = "valor_coin_price")]
	public int valor_coin_price;
	/// <summary>
	/// The reward_id_1 and reward_value_1 columns land in itemId and itemCount; only the first
	/// reward column pair is mapped.
	/// </summary>
	[ConfigAttribute(Name = "reward_id_1")]
	public int itemId;
	[ConfigAttribute(Name = "reward_value_1")]
	public int itemCount;
}
#endregion

#region ConfigValhallaAchievement
public class ConfigValhallaAchievement
{
	Dictionary<string, ValhallaAllianceAchievementInfo> m_DataByID;
	Dictionary<long, ValhallaAllianceAchievementInfo> m_DataByInternalID;

	/// <summary>
	/// Both dictionaries are replaced through the out parameters of Parse, so calling this again
	/// rebuilds both lookups from the new table.
	/// </summary>
	public void BuildDB(object result)
	{
		ConfigParse parser = new ConfigParse();
		parser.Parse<ValhallaAllianceAchievementInfo, string>
			(result as System.Collections.Hashtable, "id", out m_DataByID, out m_DataByInternalID);
	}
		
	public ValhallaAllianceAchievementInfo Get(string id)
	{
		ValhallaAllianceAchievementInfo achievement ;
		// TryGetValue leaves achievement as null when the id is absent, so callers get null rather
		// than an exception.
		m_DataByID.TryGetValue (id, out achievement);
		return achievement;
	}
	public ValhallaAllianceAchievementInfo Get(long internalId)
	{
		ValhallaAllianceAchievementInfo achievement ;
		m_DataByInternalID.TryGetValue (internalId, out achievement);
		return achievement;
	}

	/// <summary>
	/// Both dictionaries end as null, so BuildDB must run again before either Get overload is
	/// called.
	/// </summary>
	public void Clear()
	{
		if (m_DataByID != null) {
			m_DataByID.Clear ();
			m_DataByID = null;
		}
		if (m_DataByInternalID != null) {
			m_DataByInternalID.Clear ();
			m_DataByInternalID = null;
		}
	}
}
#endregion

#region AllianceAchievementGroupInfo
public class AllianceAchievementGroupInfo
{

	public long internalId;
	[ConfigAttribute(Name = "id")]
	public string id;
	[ConfigAttribute(Name = "image")]
	public string image;
	[ConfigAttribute(Name = "category")]
	public string category;
	[ConfigAttribute(Name = "loc_name_id")]
	public string locName;
	[ConfigAttribute(Name = "loc_description_id")]
	public string locDescription;
}
#endregion

#region ConfigAllianceAchievementGroup
public class ConfigAllianceAchievementGroup
{
	Dictionary<string, AllianceAchievementGroupInfo> m_DataByID;
	Dictionary<long, AllianceAchievementGroupInfo> m_DataByInternalID;

	public void BuildDB(object result)
	{
		ConfigParse parser = new ConfigParse();
		parser.Parse<AllianceAchievementGroupInfo, string>
		(result as System.Collections.Hashtable, "id", out m_DataByID, out m_DataByInternalID);
	}

	public AllianceAchievementGroupInfo Get(string id)
	{
		AllianceAchievementGroupInfo achievement ;
		m_DataByID.TryGetValue (id, out achievement);
		return achievement;
	}
	public AllianceAchievementGroupInfo Get(long internalId)
	{
		AllianceAchievementGroupInfo achievement ;
		m_DataByInternalID.TryGetValue (internalId, out achievement);
		return achievement;
	}

	public void Clear()
	{
		if (m_DataByID != null) {
			m_DataByID.Clear ();
			m_DataByID = null;
		}
		if (m_DataByInternalID != null) {
			m_DataByInternalID.Clear ();
			m_DataByInternalID = null;
		}
	}
}
#endregion

#region CelebrationDisplayReward
public class CelebrationDisplayReward {
    public long rewardId;
    public int rewardValue;
}
#endregion
