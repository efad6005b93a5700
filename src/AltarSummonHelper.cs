/*
 * Static lookups for altar summon items: an item's Param1 names its reward group and Param2 holds
 * its slot count. The group's reward pool gives the pool size and, from its first reward, the
 * reward item type. An unknown item yields an empty group id, a required size of zero or Invalid.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public static class AltarSummonHelper
{
	public static int GetRewardPoolSize(int itemId)
	{
		string groupId = GetGroupId(itemId);
		return GetRewardPoolSize(groupId);
	}

	public static int GetRewardPoolSize(string groupId)
	{
		List<ConfigAltarSummonRewardInfo> infos = ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetRewardPoolByGroupId(groupId);
		// A group with no pool counts as zero.
		if (infos == null)
		{
			return 0;
		}
		return infos.Count;
	}

	public static string GetGroupId(long itemId)
	{
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
		if (itemInfo != null)
		{
			return itemInfo.Param1;
		}
		return string.Empty;
	}

	public static int GetRequiredSize(long itemId)
	{
		ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
		int requiredSize = 0;
		if (itemInfo != null)
		{
			// TryParse writes zero on failure, so an empty or non-numeric Param2 gives zero slots.
			int.TryParse(itemInfo.Param2, out requiredSize);
		}
		return requiredSize;
	}

	public static ItemBag.ItemType GetRewardItemType(long itemId)
	{
		string groupId = GetGroupId(itemId);
		if(!string.IsNullOrEmpty(groupId))
		{
			List<ConfigAltarSummonRewardInfo> rewardInfos = ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetRewardPoolByGroupId(groupId);
			if(rewardInfos != null && rewardInfos.Count > 0)
			{
				ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(rewardInfos[0].itemId);
				if(itemInfo != null)
				{
					return itemInfo.Type;
				}
			}
		}		
		return ItemBag.ItemType.Invalid;
	}

	/// <summary>
	/// Returns the first reward in the item's group pool.
	/// </summary>
	public static ConfigAltarSummonRewardInfo GetTestData(int itemId)
	{
		string groupId = GetGroupId(itemId);
		return ConfigManager.inst.DB_ConfigAltarSummonRewardMain.GetRewardPoolByGroupId(groupId) [0];
	}
}
