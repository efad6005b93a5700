/*
 * Builds a tooltip that lists what a chest or altar-summon item can yield. SetData runs Init,
 * which refills `_subItems` with keys and fills the min, max and chance dictionaries from drop
 * groups (chest) or a reward pool (altar). CreateItems then clones one icon per key, and each
 * icon's text comes from GetItemDesc(itemId, key) reading those dictionaries. Icons spill from
 * `table` into `table1` and then `table2` by running count, and the two overflow tables are hidden
 * after filling. Dispose must run before reuse so old icons are released, since `_totals` also
 * drives container choice.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ProductData;

public class ItemTipDropItemInfo : ItemTipBaseInfo
{
	/// <summary>
	/// Chance levels 1 to 6 as stored in drop data; GetDropChanceDesc maps each to a localized
	/// label and SortItem orders chest keys ascending by this value.
	/// </summary>
	private const int LOW_CHANCE = 1;
	private const int LOWER_CHANCE = 2;
	private const int MEDIUM_CHANCE = 3;
	private const int HIGHER_CHANCE = 4;
	private const int HIGH_CHANCE = 5;
	private const int DEFINITE_CHANCE = 6;

	public UITable table;
	public Icon itemTemplate;
	public UITable table1;
	public UITable table2;
	/// <summary>
	/// Every icon created so far; its count picks the next container and Dispose empties it.
	/// </summary>
	List<Icon> _totals = new List<Icon>();
	/// <summary>
	/// Keys are "itemId|dropMainInternalId" for chests (see GetKey) and plain "itemId" for altar
	/// items, and GetIconData splits on '|' to recover the id.
	/// </summary>
	private List<string> _subItems = new List<string>();
	Dictionary<string, long> _minCounts = new Dictionary<string, long>();
	Dictionary<string, long> _maxCounts = new Dictionary<string, long>();
	Dictionary<string, int> _chanceDict = new Dictionary<string, int>();
	/// <summary>
	/// Thresholds compared against `_totals.Count` before each add: counts 0 to 6 go to `table`, 7
	/// to 16 to `table1`, 17 and up to `table2`, so the first table holds 7 icons and the second
	/// 10.
	/// </summary>
	int _maxcount1 = 6;
	int _maxcount2 = 16;

	/// <summary>
	/// Returns only the overflow tables that received at least one icon, in `table1` then `table2`
	/// order.
	/// </summary>
	public List<GameObject> GetSubContents()
	{
		List<GameObject> result = new List<GameObject>();
		if (table1.transform.childCount > 0)
		{
			result.Add(table1.gameObject);
		}
		
		if(table2.transform.childCount > 0)
		{
			result.Add(table2.gameObject);
		}
		return result;
	}

	public override void SetData(long itemId)
	{
		base.SetData(itemId);
		Init();

		// With nothing to list, only the item's configured description is shown and no icons are
		// built.
		if (_subItems == null || _subItems.Count == 0)
		{
			var item = ConfigManager.inst.DB_Items.GetItem(_itemId);
			itemDesc.text = item.LocDescription;
			return;
		}

		// Item Desc
		string desc = GetItemDesc();
		// An empty summary leaves `itemDesc` text unchanged.
		if (!string.IsNullOrEmpty(desc))
		{
			// item desc
			itemDesc.text = desc;
		}
		

		// create items
		CreateItems();
		// Overflow tables are filled but left inactive; GetSubContents exposes them.
		table1.gameObject.SetActive(false);
		table2.gameObject.SetActive(false);
	}

	public override void Dispose()
	{
		base.Dispose();
		// Disposing and clearing resets the count GetContainer relies on, so the next SetData
		// starts filling `table` again.
		for(int i = 0; i < _totals.Count; ++i)
		{
			_totals[i].Dispose();
		}

		_totals.Clear();
	}

	void CreateItems()
	{
		for (int i = 0; i < _subItems.Count; ++i)
		{
			var iconData = GetIconData(_subItems[i]);
			// Keys whose first segment does not parse to a positive id get no icon.
			if (iconData != null)
			{
				Icon item = GetItem();
				item.FeedData(iconData);
			}
		}
		table.Reposition();
		table1.Reposition();
		table2.Reposition();
	}

	/// <summary>
	/// Example: with 7 icons already made, 7 &gt; 16 is false and 7 &gt; 6 is true, so the eighth
	/// icon goes to `table1`.
	/// </summary>
	GameObject GetContainer()
	{
		if(_totals.Count > _maxcount2)
		{
			return table2.gameObject;
		}
		else if(_totals.Count > _maxcount1)
		{
			return table1.gameObject;
		}

		return table.gameObject;
	}

	Icon GetItem()
	{
		var container = GetContainer();
		// The clone is activated and has auto name filling stopped because its label gets the drop
		// description instead.
		var go = Utils.DuplicateGOB(itemTemplate.gameObject, container.transform);
		go.SetActive(true);
		Icon icon = go.GetComponent<Icon>();
        icon.StopAutoFillName();
		_totals.Add(icon);
		return icon;
	}
	
	/// <summary>
	/// Gets the icon data.
	/// </summary>
	/// <returns>The icon data.</returns>
	/// <param name="key">Item key.</param>
	IconData GetIconData(string key)
	{
		string[] array = key.Split('|');
		long itemId = 0;
		if(array.Length > 0)
		{
			Int64.TryParse(array[0], out itemId);
		}

		// Zero means the parse failed or the segment was non-positive.
		if (itemId > 0L)
        {
            ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
			return new IconData (item.ImagePath, new string[]{GetItemDesc(itemId, key)}){ Data = itemId};
		}

		return null;
	}

	string GetDropChanceDesc(int type)
	{
		string desc = string.Empty;

		switch(type)
		{
		case LOW_CHANCE:
			desc = Utils.XLAT("item_chest_low_chance_name");
			break;
		case LOWER_CHANCE:
			desc = Utils.XLAT("item_chest_lower_chance_name");
			break;
		case MEDIUM_CHANCE:
			desc = Utils.XLAT("item_chest_medium_chance_name");
			break;
		case HIGHER_CHANCE:
			desc = Utils.XLAT("item_chest_higher_chance_name");
			break;
		case HIGH_CHANCE:
			desc = Utils.XLAT("item_chest_high_chance_name");
			break;
		case DEFINITE_CHANCE:
			desc = Utils.XLAT("item_chest_definite_chance_name");
			break;
		}

		return desc;
	}

	string GetItemDesc(long itemId, string key)
	{
		ItemStaticInfo parent = ConfigManager.inst.DB_Items.GetItem(_itemId);
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(itemId);
		string hexColor = EquipmentConst.QULITY_HEX_COLOR_MAP[item.Quality];

        // Keys not produced by Init yield an empty label.
        if (!_subItems.Contains(key))
			return string.Empty;

		string itemDesc = string.Empty;
		string itemName = "[" + hexColor + "]" + item.LocName + "[-]";

		switch(parent.Type)
		{
		case ItemBag.ItemType.chest:
			long min = _minCounts[key];
			long max = _maxCounts[key];
			string chanceDesc = GetDropChanceDesc(_chanceDict[key]);
			// A range such as 2 to 5 uses the min-max text, while equal bounds such as 3 and 3 use
			// the single-count text.
			if(min != max)
			{
				itemDesc = Utils.XLAT("item_chest_results_description", new object[]{0, chanceDesc, 1, min, 2, max, 3, itemName});
			}
			else
			{
				itemDesc = Utils.XLAT("item_chest_results_2_description", new object[]{0, chanceDesc, 1, min, 2, itemName});
			}

			break;
		case ItemBag.ItemType.altar_summon:
			// Altar entries store the same count as min and max, so only the min is shown.
			itemDesc = Utils.XLAT("item_chest_contents_number_status", new object[]{0, itemName, 1, _minCounts[key]});

			break;
		}

		return itemDesc;
	}

	/// <summary>
	/// Chest keys carry the drop row id so the same item from different drop rows stays separate;
	/// other item types key by id alone.
	/// </summary>
	string GetKey(long itemId, string extra = "")
	{
        ItemStaticInfo parent = ConfigManager.inst.DB_Items.GetItem(_itemId);
        ItemBag.ItemType type = parent.Type;
		switch(type)
		{
		case ItemBag.ItemType.chest:
			return itemId + "|" + extra;
		}

		return itemId + string.Empty;
	}

	List<string> FindDrop(string id)
	{
		// An unknown group id yields an empty list rather than null.
		List<string> results = new List<string>();

		DropGroupData dropGroupData = ConfigManager.inst.DB_DropGroup.GetByUniqueId (id);
		if (dropGroupData != null) 
		{
			List<DropMainData> allData = ConfigManager.inst.DB_DropMain.GetDropMainDataListByDropGroupId (dropGroupData.internalId);
			if (allData != null) 
			{
				for (int i = 0; i < allData.Count; i++) 
				{
					// Rows with no positive chance are left off the tooltip.
					if (allData[i].ChanceMagnitude <= 0)
					{
						continue;
					}
					long itemId = allData[i].ItemId;
					string key = GetKey(itemId, allData[i].internalId.ToString());
					// The contains check keeps each key once per group; the dictionaries are set by
					// index because another group of the same chest may already hold the key.
					if(!results.Contains(key))
					{
						results.Add(key);
						_minCounts[key] = allData[i].MinValue;
						_maxCounts[key] = allData[i].MaxValue;
						_chanceDict[key] = allData[i].ChanceMagnitude;
					}
				}
			}
		}
		// Each group is sorted on its own, so the combined chest list is ordered within Param1,
		// Param2 and Param3 blocks but not across them.
		results.Sort(SortItem);
		return results;
	}

	void Init()
	{
        var args = ConfigManager.inst.DB_Items.GetItem(_itemId);

		string custormStr = string.Empty;
		// Clearing here keeps repeated SetData calls from stacking entries from earlier items.
		_subItems.Clear();
		_minCounts.Clear();
		_maxCounts.Clear();
		_chanceDict.Clear();

		switch(args.Type)
		{
		case ItemBag.ItemType.chest:
			List<string> temp = FindDrop(args.Param1);
			for(int i = 0; i < temp.Count; ++i)
			{
				_subItems.Add(temp[i]);
			}

			temp = FindDrop(args.Param2);
			for(int i = 0; i < temp.Count; ++i)
			{
				_subItems.Add(temp[i]);
			}

			temp = FindDrop(args.Param3);
			for(int i = 0; i < temp.Count; ++i)
			{
				_subItems.Add(temp[i]);
			}

			break;
		case ItemBag.ItemType.altar_summon:
            List<ConfigAltarSummonRewardInfo> infoList = ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetRewardPoolByGroupId(args.Param1);
            if (infoList != null)
            {
                for (int i = 0; i < infoList.Count; ++i)
                {
                    long itemId = infoList[i].itemId;
                    string key = GetKey(itemId);
                    if (!_subItems.Contains(key))
                    {
                        _subItems.Add(key);
                        // Add would throw on a repeated key, which the Contains check above
                        // prevents.
                        _minCounts.Add(key, infoList[i].itemCount);
                        _maxCounts.Add(key, infoList[i].itemCount);
                    }
                }
            }

			// SortItem2 orders by ascending quality, so reversing puts the highest quality first.
			_subItems.Sort(SortItem2);
			_subItems.Reverse();

			break;
		}
	}

	/// <summary>
	/// Parses whole keys as ids, which works for altar keys because they have no '|' part;
	/// otherwise falls back to plain string comparison.
	/// </summary>
	int SortItem2(string a, string b)
	{
		long u1 = 0, u2 = 0;

		Int64.TryParse(a, out u1);
		Int64.TryParse(b, out u2);

		if (u1 > 0L && u2 > 0L)
		{
	        ItemStaticInfo info1 = ConfigManager.inst.DB_Items.GetItem(u1);
	        ItemStaticInfo info2 = ConfigManager.inst.DB_Items.GetItem(u2);

			if (info1 != null && info2 != null) 
			{
				return info1.Quality.CompareTo(info2.Quality);
			}
		}

		return a.CompareTo(b);
	}

	int SortItem(string a, string b)
	{

		if(_chanceDict.ContainsKey(a) && _chanceDict.ContainsKey(b))
		{
			return _chanceDict[a].CompareTo(_chanceDict[b]);
		}

		return a.CompareTo(b);
	}
	
	string GetItemDesc()
	{
        ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(_itemId);
		string desc = string.Empty;

		switch(item.Type)
		{
		case ItemBag.ItemType.chest:
			desc = Utils.XLAT("item_chest_contents_description");
			break;
		case ItemBag.ItemType.altar_summon:
			List<ConfigAltarSummonRewardInfo> infoList = ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetRewardPoolByGroupId(item.Param1);
			if(infoList != null)
			{
				// The configured Param2 value fills placeholder 0 of the summary text.
				desc = Utils.XLAT("item_chest_random_results_description", new object[2]{0, item.Param2});
			}
			break;
		}

		return desc;
	}
}
