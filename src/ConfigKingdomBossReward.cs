/*
 * Loads kingdom boss rank rewards into dictionaries by string id and by internal id, and into
 * AllRankReward, a list ordered by rankMin. Clear nulls the dictionaries but keeps the list
 * object, only emptying it.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigKingdomBossReward
{

	public Dictionary<string, KingdomBossRewardInfo> datas;

	private Dictionary<long, KingdomBossRewardInfo> dicByUniqueId;

	/// <summary>
	/// Calling BuildDB twice without Clear appends every row again; Clear empties this list.
	/// </summary>
	private List<KingdomBossRewardInfo> _allRankReward = new List<KingdomBossRewardInfo>();
	public List<KingdomBossRewardInfo> AllRankReward
	{
		get { return _allRankReward; }
	}

	public void BuildDB(object res)
	{
		// A fresh ConfigParse is created on each call, so no parser state carries over between
		// builds.
		ConfigParse parse = new ConfigParse();
		parse.Parse<KingdomBossRewardInfo, string>(res as Hashtable, "ID", out datas, out dicByUniqueId);
		foreach (var data in datas.Values)
		{
			_allRankReward.Add(data);
		}
		// Sorts by ascending rankMin; for example, rows with rankMin 11, 1 and 4 end up ordered 1,
		// 4, 11.
		_allRankReward.Sort((KingdomBossRewardInfo x, KingdomBossRewardInfo y) => { return x.rankMin.CompareTo(y.rankMin); });
	}

	public KingdomBossRewardInfo GetData(long id)
	{
		if (dicByUniqueId.ContainsKey(id))
		{
			return dicByUniqueId[id];
		}

		return null;
	}

	public KingdomBossRewardInfo GetData(string id)
	{
		if (datas.ContainsKey(id))
		{
			return datas[id];
		}

		return null;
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
		_allRankReward.Clear();
	}
}
