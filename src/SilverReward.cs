/// <summary>
/// Silver reward. The text uses the long-aware thousands shortening on the full value, while
/// GetValue narrows it to int, so only the text stays correct beyond int range.
/// </summary>
public class SilverReward : QuestReward
{
	public readonly long value;
	
	public SilverReward(long siliverCount)
	{
		value = siliverCount;
	}
	
	public override void Claim()
	{
		base.Claim();
	}
	
	public override string GetRewardIconName()
	{
		return "silver_icon";
	}
	
	public override string GetRewardTypeName()
	{
		return I2.Loc.ScriptLocalization.Get("id_silver", true);
	}
	
	public override string GetValueText()
	{
		return Utils.FormatShortThousandsLong(value);
	}

	public override int GetValue()
	{
		return (int)value;
	}
}
