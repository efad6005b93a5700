/// <summary>
/// Gold reward stored as a long but narrowed to int for both value and text, so counts outside int
/// range do not survive the cast; it reuses the premium-currency icon key.
/// </summary>
public class GoldReward : QuestReward
{
	public readonly long value;
	
	public GoldReward(long goldCount)
	{
		value = goldCount;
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
		return "Gold";
	}
	
	public override string GetValueText()
	{
		return Utils.FormatShortThousands((int)value);
	}

	public override int GetValue()
	{
		return (int)value;
	}
}
