/*
 * Loads the verification reward rows, each an id and a parsed Reward, into a public map keyed by
 * string and a private map keyed by internalId. It offers lookups plus two summaries over all
 * rows: item amounts summed per item id, and a sorted list of item ids. BuildDB must run first,
 * and Clear nulls both maps afterwards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VerificationRewardInfo
{
	public long internalId;
	
	[Config(Name = "id")]
	public string ID;
	
	[Config(Name = "Rewards", CustomParse = true, CustomType = typeof(Reward))]
	public Reward Rewards;
}

public class ConfigVerificationReward
{
	public Dictionary<string, VerificationRewardInfo> datas;
	private Dictionary<long, VerificationRewardInfo> dicByUniqueId;
	/// <summary>
	/// A single parser instance is kept and reused by each BuildDB call.
	/// </summary>
	private ConfigParse parse = new ConfigParse();

	public void BuildDB(object res)
	{
		// The key column is passed here as "ID", while the field's Config name is "id".
		parse.Parse<VerificationRewardInfo, string>(res as Hashtable,
			                 "ID", out datas, out dicByUniqueId);
	}
	
	/// <summary>
	/// Merges the rewards of every row by item id; amounts are summed if the same item appears
	/// twice across or within rows.
	/// </summary>
	public Dictionary<long, int> GetTotalRewards()
	{
		Dictionary<long, int> dic = new Dictionary<long, int> ();
		var enumerator = datas.Values.GetEnumerator ();
		while (enumerator.MoveNext ()) 
		{
			// Rows whose Rewards did not parse are skipped rather than counted.
			if(enumerator.Current.Rewards != null)
			{
				var rewards = enumerator.Current.Rewards.GetRewards();
				for(int i = 0; i < rewards.Count; i++)
				{
					// Missing keys start from 0. If item 5 appears with 10 in one row and 5 in
					// another, the result holds 5 mapped to 15.
					dic[rewards[i].internalID] = (dic.ContainsKey(rewards[i].internalID) ? dic[rewards[i].internalID] : 0) + rewards[i].value;
				}
			}
		}
		return dic;
	}
	
	/// <summary>
	/// Adds one entry per reward occurrence, keeping duplicates, then sorts ascending. For example,
	/// rows giving items 7 and 3, and then 3 again, produce [3, 3, 7]. Amounts are ignored.
	/// </summary>
	public List<long> GetTotalItems()
	{
		List<long> dic = new List<long>();
		var enumerator = datas.Values.GetEnumerator ();
		while (enumerator.MoveNext ()) 
		{
			if(enumerator.Current.Rewards != null)
			{
				var rewards = enumerator.Current.Rewards.GetRewards();
				for(int i = 0; i < rewards.Count; i++)
				{
					dic.Add(rewards[i].internalID);
				}
			}
		}
		dic.Sort ();
		return dic;
	}

	/// <summary>
	/// After this call, Contains and GetItem(string) throw until BuildDB runs again. GetItem(long)
	/// checks for null and returns null instead.
	/// </summary>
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

	public VerificationRewardInfo GetItem(long internalId)
	{
		if (dicByUniqueId != null && dicByUniqueId.ContainsKey(internalId))
		{
			return dicByUniqueId[internalId];
		}
		return null;
	}
	
	public VerificationRewardInfo GetItem(string id)
	{
		if (datas.ContainsKey(id))
		{
			return datas[id];
		}
		return null;
	}
}
