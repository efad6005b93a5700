/*
 * Parses hero hall category rows into maps by string id and by internal id. It then copies each
 * non-null row with a non-empty id into the list that GetInfoList returns. Clear empties all three
 * collections but keeps them allocated, so lookups afterward return null.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceHeroHallCategory
{
	private Dictionary<string, AllianceHeroHallCategoryInfo> _datas;

	private Dictionary<long, AllianceHeroHallCategoryInfo> _dicByUniqueId;

	/// <summary>
	/// BuildDB appends to this list without resetting it, so call Clear before building again or
	/// rows repeat.
	/// </summary>
	private List<AllianceHeroHallCategoryInfo> _allianceHeroHallCategoryInfoList = new List<AllianceHeroHallCategoryInfo>();

	public void BuildDB(object res)
	{
		ConfigParse configParse = new ConfigParse();
		configParse.Parse<AllianceHeroHallCategoryInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
		Dictionary<string, AllianceHeroHallCategoryInfo>.ValueCollection.Enumerator enumerator = _datas.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current == null)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(enumerator.Current.id))
			{
				_allianceHeroHallCategoryInfoList.Add(enumerator.Current);
			}
		}
	}

	public void Clear()
	{
		if (_datas != null)
		{
			_datas.Clear();
		}
		if (_dicByUniqueId != null)
		{
			_dicByUniqueId.Clear();
		}
		if (_allianceHeroHallCategoryInfoList != null)
		{
			_allianceHeroHallCategoryInfoList.Clear();
		}
	}

	public List<AllianceHeroHallCategoryInfo> GetInfoList()
	{
		// Returns the live list, not a copy.
		return _allianceHeroHallCategoryInfoList;
	}

	public AllianceHeroHallCategoryInfo Get(long interalId)
	{
		if (_dicByUniqueId.ContainsKey(interalId))
		{
			return _dicByUniqueId[interalId];
		}
		return null;
	}

	public AllianceHeroHallCategoryInfo Get(string id)
	{
		if (_datas.ContainsKey(id))
		{
			return _datas[id];
		}
		return null;
	}
}
