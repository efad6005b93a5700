/// <summary>
/// Premium-currency reward with a fixed icon key and an unlocalized type name; GetValue is not
/// overridden, so it returns 0 even though the text shows the amount.
/// </summary>
public class CurrecyReward : QuestReward
{
	private readonly int value;

	public CurrecyReward(int inValue)
	{
		value = inValue;
	}

	public override void Claim()
	{
		base.Claim();
	}

	public override string GetRewardIconName()
	{
		return "icon_currency_premium";
	}

	public override string GetRewardTypeName()
	{
		return "Premium Currency";
	}

	public override string GetValueText()
	{
		return value.ToString();
	}
}
