/*
 * Parses smelter rows into maps by string id and by internal id, plus a list of the rows with
 * non-empty ids. Lookups by disband item and by category scan that list. Clear empties the
 * collections but keeps them allocated.
 */
using System.Collections;
using System.Collections.Generic;

public class ConfigAllianceHeroHallSmelter
{
	private Dictionary<string, AllianceHeroHallSmelterInfo> _datas;

	private Dictionary<long, AllianceHeroHallSmelterInfo> _dicByUniqueId;

	/// <summary>
	/// BuildDB only appends, so call Clear first when rebuilding or each row appears twice.
	/// </summary>
	private List<AllianceHeroHallSmelterInfo> _allianceHeroHallSmelterInfoList = new List<AllianceHeroHallSmelterInfo>();

	public void BuildDB(object res)
	{
		ConfigParse configParse = new ConfigParse();
		configParse.Parse<AllianceHeroHallSmelterInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
		Dictionary<string, AllianceHeroHallSmelterInfo>.ValueCollection.Enumerator enumerator = _datas.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current == null)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(enumerator.Current.id))
			{
				_allianceHeroHallSmelterInfoList.Add(enumerator.Current);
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
		if (_allianceHeroHallSmelterInfoList != null)
		{
			_allianceHeroHallSmelterInfoList.Clear();
		}
	}

	public List<AllianceHeroHallSmelterInfo> GetInfoList()
	{
		// Returns the live list, so changes made by callers alter it.
		return _allianceHeroHallSmelterInfoList;
	}

	public List<AllianceHeroHallSmelterInfo> GetInfoListByCategoryId(long categoryId)
	{
		// Returns a new filtered list on each call.
		return _allianceHeroHallSmelterInfoList.FindAll((AllianceHeroHallSmelterInfo x) => x.categoryId == categoryId);
	}

	public AllianceHeroHallSmelterInfo Get(long interalId)
	{
		if (_dicByUniqueId.ContainsKey(interalId))
		{
			return _dicByUniqueId[interalId];
		}
		return null;
	}

	public AllianceHeroHallSmelterInfo Get(string id)
	{
		if (_datas.ContainsKey(id))
		{
			return _datas[id];
		}
		return null;
	}

	public AllianceHeroHallSmelterInfo GetByItemId(long itemId)
	{
		// A linear scan that returns the first row whose disbandItemId equals itemId, or null.
		for (int i = 0; i < _allianceHeroHallSmelterInfoList.Count; i++)
		{
			if (_allianceHeroHallSmelterInfoList[i].disbandItemId == itemId)
			{
				return _allianceHeroHallSmelterInfoList[i];
			}
		}
		return null;
	}

	public List<long> GetSmelterCategoryIdList()
	{
		List<long> list = new List<long>();
		// Collects distinct category ids in first-seen order; e.g. rows in categories 5, 5, 2 give
		// [5, 2].
		for (int i = 0; i < _allianceHeroHallSmelterInfoList.Count; i++)
		{
			if (!list.Contains(_allianceHeroHallSmelterInfoList[i].categoryId))
			{
				list.Add(_allianceHeroHallSmelterInfoList[i].categoryId);
			}
		}
		return list;
	}
}
