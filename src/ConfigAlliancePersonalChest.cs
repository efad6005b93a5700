/*
 * Parses personal chest rows into maps by string ID and by internal id. Only the internal-id
 * lookup is exposed, and it returns null for an unknown id. Clear empties both maps without
 * nulling them, so GetData still returns null after Clear.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigAlliancePersonalChest
{
	private Dictionary<string, AlliancePersonalChestInfo> m_DataByUniqueID;

	private Dictionary<long, AlliancePersonalChestInfo> m_DataByInternalID;

	public void BuildDB(object res)
	{
		ConfigParse configParse = new ConfigParse();
		configParse.Parse<AlliancePersonalChestInfo, string>(res as Hashtable, "ID", out m_DataByUniqueID, out m_DataByInternalID);
	}

	public void Clear()
	{
		if (m_DataByUniqueID != null)
		{
			m_DataByUniqueID.Clear();
		}
		if (m_DataByInternalID != null)
		{
			m_DataByInternalID.Clear();
		}
	}

	public AlliancePersonalChestInfo GetData(long internalId)
	{
		if (m_DataByInternalID.ContainsKey(internalId))
		{
			return m_DataByInternalID[internalId];
		}
		return null;
	}
}
