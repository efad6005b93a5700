/*
 * Loads wish well rows, one per level, giving resource amounts and critical values. BuildDB sorts
 * them by Level, so each lookup indexes the list by level position.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class WishWellData
{
	public long internalId;
	
	[Config(Name = "id")]
	public string ID;
	
	[Config(Name = "level")]
	public int Level;
	
	[Config(Name = "wood")]
	public int Wood;
	
	[Config(Name = "food")]
	public int Food;
	
	[Config(Name = "ore")]
	public int Ore;
	
	[Config(Name = "silver")]
	public int Silver;
	
	[Config(Name = "steel")]
	public int Steel;
	
	[Config(Name = "free_gem")]
	public int FreeGem;

	[Config(Name = "critical_2")]
	public double Critical2;

	[Config(Name = "critical_5")]
	public double Critical5;

	[Config(Name = "critical_10")]
	public double Critical10;	
}

public class ConfigWishWell 
{
	private List<WishWellData> m_WishWellDataList;

	public void BuildDB(object result)
	{
		ConfigParse configParse = new ConfigParse ();
		configParse.Parse (result as Hashtable, out m_WishWellDataList);
		// The sort makes list position stand for level, so GetWishWellDataByLevel relies on levels
		// running 1, 2, 3 without gaps.
		m_WishWellDataList.Sort (Compare);
	}

	private static int Compare(WishWellData x, WishWellData y)
	{
		return x.Level - y.Level;
	}

	public WishWellData GetWishWellDataByLevel(long level)
	{
		// Level is clamped to the range 1 to Count. With 10 rows, level 0 returns the first row
		// and level 99 returns the tenth. An empty list clamps to 0, so index -1 throws.
		level = System.Math.Min (System.Math.Max(1L, level), m_WishWellDataList.Count);
		return m_WishWellDataList [(int)level - 1];
	}

	public int GetLevelCount()
	{
		return m_WishWellDataList.Count;
	}
}
