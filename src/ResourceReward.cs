/*
 * Resource reward of a given type and amount. The lookup key is the enum name lowercased, for
 * example WOOD gives "wood", and the matching record supplies the icon and name.
 */
using System;

public class ResourceReward : QuestReward
{
	public readonly CityManager.ResourceTypes type;
	public readonly int value;

	private LookupInfo _resource;
	
	public ResourceReward(CityManager.ResourceTypes type, int value)
	{
		this.type = type;
		this.value = value;

		// If the key is absent, _resource stays null and the icon and name getters throw on use.
		if(ConfigManager.inst.DB_Lookup.Contains(type.ToString().ToLower())){
			_resource = ConfigManager.inst.DB_Lookup[type.ToString().ToLower()];
		}
	}
	
	public override void Claim()
	{
		base.Claim();
	}
	
	public override string GetRewardIconName()
	{
		return _resource.Image;
	}
	
	public override string GetRewardTypeName()
	{
		return _resource.Name;
	}
	
	public override int GetValue()
	{
		return value;
	}
	
	public override string GetValueText()
	{
		// The amount is shown with thousands shortening, while GetValue returns the raw number.
		return Utils.FormatShortThousands(value);
	}
}
