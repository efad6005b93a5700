/*
 * Parses alliance shop rows into maps by internal id and by string ID, then copies the internal-id
 * map's values into a list for access by index. Each BuildDB rebuilds that list from scratch.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceShop
{
	private Dictionary<long, AllianceShopInfo> m_AllianceShopInfoDictByInternalId;

	private Dictionary<string, AllianceShopInfo> m_AllianceShopInfoDictByUniqueId;

	private List<AllianceShopInfo> m_AllianceShopInfoList;

	private ConfigParse m_Parser = new ConfigParse();

	public void BuildDB(object result)
	{
		m_Parser.Parse<AllianceShopInfo, string>(result as Hashtable, "ID", out m_AllianceShopInfoDictByUniqueId, out m_AllianceShopInfoDictByInternalId);
		m_AllianceShopInfoList = new List<AllianceShopInfo>();
		Dictionary<long, AllianceShopInfo>.Enumerator enumerator = m_AllianceShopInfoDictByInternalId.GetEnumerator();
		while (enumerator.MoveNext())
		{
			m_AllianceShopInfoList.Add(enumerator.Current.Value);
		}
	}

	public AllianceShopInfo GetByInternalId(long internalId)
	{
		AllianceShopInfo value;
		// TryGetValue leaves value null when the id is absent, so an unknown id returns null.
		m_AllianceShopInfoDictByInternalId.TryGetValue(internalId, out value);
		return value;
	}

	public AllianceShopInfo GetByUniqueId(string uniqueId)
	{
		AllianceShopInfo value;
		m_AllianceShopInfoDictByUniqueId.TryGetValue(uniqueId, out value);
		return value;
	}

	public int GetAllianceShopInfoCount()
	{
		return m_AllianceShopInfoList.Count;
	}

	public AllianceShopInfo GetAllianceShopInfoByIndex(int index)
	{
		// index must be from 0 to GetAllianceShopInfoCount() minus one; the order is that of the
		// dictionary enumeration at build time.
		return m_AllianceShopInfoList[index];
	}
}
