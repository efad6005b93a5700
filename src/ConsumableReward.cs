/// <summary>
/// Reward of a stackable item, looked up once by id in the item config when built. The item record
/// supplies the localized name and, through a second lookup, the icon. The count comes from value.
/// Claim has an empty body, so IsCollected stays false after it.
/// </summary>
public class ConsumableReward : QuestReward
{
	public readonly ItemStaticInfo consumableItem;
	public int value;

	public ConsumableReward(long consumablePHPID, int inValue)
	{
		consumableItem = ConfigManager.inst.DB_Items.GetItem(consumablePHPID);
		value = inValue;
	}

	public override bool IsTexture
	{
		get
		{
			return true;
		}
	}

	public override void Claim()
	{
	}

	public override string GetRewardIconName()
	{
		// Reads consumableItem.internalId, so this throws if the item lookup at construction
		// returned null.
		var item = ConfigManager.inst.DB_Items.GetItem(consumableItem.internalId);
		var icon = item.ImagePath;
		return icon;
	}

	public override string GetRewardTypeName()
	{
		return I2.Loc.ScriptLocalization.Get(consumableItem.Loc_Name_Id, true);
	}

	public override int GetValue()
	{
		return value;
	}

	public override string GetValueText()
	{
		return value.ToString();
	}
}
