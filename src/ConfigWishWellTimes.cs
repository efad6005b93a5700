/*
 * Loads wish-count rows, each a price and a boost, and sorts them by ascending price, so position
 * n - 1 describes wish number n. Both public lookups clamp to the table's range.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WishWellTimesData
{
	public long internalId;
	
	[Config(Name = "id")]
	public string ID;
	
	[Config(Name = "price")]
	public int Price;
	
	[Config(Name = "boost")]
	public double Boost;
}

public class ConfigWishWellTimes
{
	private List<WishWellTimesData> m_WishWellTimesDataList;

	public void BuildDB(object result)
	{
		ConfigParse configParse = new ConfigParse ();
		configParse.Parse (result as Hashtable, out m_WishWellTimesDataList);
		m_WishWellTimesDataList.Sort (Compare);
	}
	
	private static int Compare(WishWellTimesData x, WishWellTimesData y)
	{
		return x.Price - y.Price;
	}

	private WishWellTimesData GetWishWellTimesDataByTimes(int times)
	{
		// Clamps to the range 1 to Count, so counts past the table's end reuse the last, most
		// expensive row.
		times = Mathf.Min (Mathf.Max(1, times), m_WishWellTimesDataList.Count);
		return m_WishWellTimesDataList [times - 1];
	}

	public double GetBoostValue(int times)
	{
		// A count of 0 means no boost, and no table lookup is made.
		if (times == 0) 
		{
			return 0;
		}
		return GetWishWellTimesDataByTimes (times).Boost;
	}

	public int GetPriceValue(int times)
	{
		// Looks up row times + 1, the cost of the next wish. After 0 wishes this is the first and
		// cheapest row's price.
		return GetWishWellTimesDataByTimes (times + 1).Price;
	}
}
