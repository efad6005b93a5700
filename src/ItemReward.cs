/*
 * Equipment reward looked up by id in the hero equipment config. The icon is the record's asset
 * filename, falling back to "Weapon" when that is null or empty. No value text is shown.
 */
using UnityEngine;

public class ItemReward : QuestReward
{
	public readonly Hero_EquipmentData item;
	
	public ItemReward(int itemPHPID)
	{
		item = ConfigManager.inst.DB_Hero_Equipment.GetData(itemPHPID);
	}
	
	public override void Claim()
	{
		base.Claim();
	}
	
	public override string GetRewardIconName()
	{
		if( !string.IsNullOrEmpty( item.Asset_Filename ) )
		{
			return item.Asset_Filename;
		}
		return "Weapon";
	}
	
	public override string GetRewardTypeName()
	{
		return item.Name;
	}
	
	public override string GetValueText()
	{
		return string.Empty;
	}
}
