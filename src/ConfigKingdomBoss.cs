/*
 * Loads kingdom boss rows into a public dictionary by string id and a private one by internal id.
 * Only GetItem(long) checks for null, so the Contains overloads and GetItem(string) need BuildDB
 * to have run with no Clear after it.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigKingdomBoss
{
	public Dictionary<string, KingdomBossStaticInfo> datas;
	private Dictionary<long, KingdomBossStaticInfo> dicByUniqueId;

	private ConfigParse parse = new ConfigParse();

	public void BuildDB(object res)
	{
		parse.Parse<KingdomBossStaticInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
	}


	public void Clear()
	{
		if (datas != null)
		{
			datas.Clear();
			datas = null;
		}
		if (dicByUniqueId != null)
		{
			dicByUniqueId.Clear();
			dicByUniqueId = null;
		}
	}

	public bool Contains(long internalId)
	{
		return dicByUniqueId.ContainsKey(internalId);
	}

	public bool Contains(string id)
	{
		return datas.ContainsKey(id);
	}

	public KingdomBossStaticInfo GetItem(long internalId)
	{
		if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
		{
			return dicByUniqueId[internalId];
		}
		return null;
	}

	public KingdomBossStaticInfo GetItem(string id)
	{
		if (datas.ContainsKey(id))
		{
			return datas[id];
		}
		return null;
	}
}
