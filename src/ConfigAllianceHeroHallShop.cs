/*
 * Parses hero hall shop rows into maps by string id and by internal id, plus a list of the rows
 * with non-empty ids. The list is what category filtering, store lookups and category listing
 * scan, and its order follows the string map's value enumeration. Clear empties all three
 * collections without releasing them.
 */
using System.Collections;
using System.Collections.Generic;
using DB;

public class ConfigAllianceHeroHallShop
{
	private Dictionary<string, AllianceHeroHallShopInfo> _datas;

	private Dictionary<long, AllianceHeroHallShopInfo> _dicByUniqueId;

	/// <summary>
	/// BuildDB appends to this list without resetting it, so Clear must run before a second build
	/// or rows repeat.
	/// </summary>
	private List<AllianceHeroHallShopInfo> _allianceHeroHallShopInfoList = new List<AllianceHeroHallShopInfo>();

	public void BuildDB(object res)
	{
		ConfigParse configParse = new ConfigParse();
		configParse.Parse<AllianceHeroHallShopInfo, string>(res as Hashtable, "id", out _datas, out _dicByUniqueId);
		Dictionary<string, AllianceHeroHallShopInfo>.ValueCollection.Enumerator enumerator = _datas.Values.GetEnumerator();
		while (enumerator.MoveNext())
		{
			if (enumerator.Current == null)
			{
				continue;
			}
			if (!string.IsNullOrEmpty(enumerator.Current.id))
			{
				_allianceHeroHallShopInfoList.Add(enumerator.Current);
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
		if (_allianceHeroHallShopInfoList != null)
		{
			_allianceHeroHallShopInfoList.Clear();
		}
	}

	public List<AllianceHeroHallShopInfo> GetInfoList()
	{
		return _allianceHeroHallShopInfoList;
	}

	public List<AllianceHeroHallShopInfo> GetInfoListByCategoryId(long categoryId)
	{
		// Returns a new list on each call; it is empty when no row has the category.
		return _allianceHeroHallShopInfoList.FindAll((AllianceHeroHallShopInfo x) => x.categoryId == categoryId);
	}

	public AllianceHeroHallShopInfo Get(long interalId)
	{
		if (_dicByUniqueId.ContainsKey(interalId))
		{
			return _dicByUniqueId[interalId];
		}
		return null;
	}

	public AllianceHeroHallShopInfo Get(string id)
	{
		if (_datas.ContainsKey(id))
		{
			return _datas[id];
		}
		return null;
	}

	public AllianceHeroHallShopInfo Get(AllianceStoreData allianceStoreData)
	{
		// Only store entries of type "hallvalor" map to this table; any other type returns null at
		// once.
		if (allianceStoreData.dataKey.type != "hallvalor")
		{
			return null;
		}
		for (int i = 0; i < _allianceHeroHallShopInfoList.Count; i++)
		{
			// The store key's itemId is matched against the row's internalId, not against the
			// row's itemId field.
			if (_allianceHeroHallShopInfoList[i].internalId == allianceStoreData.dataKey.itemId)
			{
				return _allianceHeroHallShopInfoList[i];
			}
		}
		return null;
	}

	public List<long> GetShopCategoryIdList()
	{
		List<long> list = new List<long>();
		for (int i = 0; i < _allianceHeroHallShopInfoList.Count; i++)
		{
			// Keeps the first-seen order of distinct categories; e.g. categories 3, 1, 3, 2 give
			// [3, 1, 2].
			if (!list.Contains(_allianceHeroHallShopInfoList[i].categoryId))
			{
				list.Add(_allianceHeroHallShopInfoList[i].categoryId);
			}
		}
		return list;
	}

	public long GetShopCurrencyItemId()
	{
		// Reads only the first row's itemId, and returns 0 when the list is empty.
		if (_allianceHeroHallShopInfoList.Count > 0)
		{
			return _allianceHeroHallShopInfoList[0].itemId;
		}
		return 0L;
	}
}
