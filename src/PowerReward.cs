/// <summary>
/// Power reward whose Claim publishes the power increase event before marking itself collected; the
/// amount is shown with thousands shortening.
/// </summary>
public class PowerReward : QuestReward
{
	public readonly int power;

	public PowerReward(int inPower)
	{
		power = inPower;
	}

	public override void Claim()
	{
		// Published before base.Claim, so listeners see the event while the reward is still
		// uncollected.
		GameEngine.Instance.events.Publish_onPowerIncreased(power);
		base.Claim();
	}

	public override string GetRewardIconName()
	{
		return "icon_fist";
	}

	public override string GetRewardTypeName()
	{
		return "Power";
	}

	public override int GetValue()
	{
		return power;
	}

	public override string GetValueText()
	{
		return Utils.FormatShortThousands(power);
	}
}
