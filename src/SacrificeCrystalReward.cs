/// <summary>
/// Sacrifice crystal reward stored as a long. It is narrowed to int for both GetValue and the
/// plain-number text, so amounts outside int range do not survive. The icon path comes from the
/// ValhallaPayload singleton and the type name is localized.
/// </summary>
public class SacrificeCrystalReward : QuestReward
{
	public readonly long _value;
	
	public SacrificeCrystalReward(long value)
	{
		_value = value;
	}
	
	public int activeValue
	{
		get
		{
			return (int)_value;
		}
	}
	
	public override int GetValue()
	{
		return (int) _value;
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
		base.Claim();
	}
	
	public override string GetRewardIconName()
	{
		string path = ValhallaPayload.Instance.SacrificeCrystalImagePath;
		return path;
	}
	
	public override string GetRewardTypeName()
	{
		return I2.Loc.ScriptLocalization.Get("alliance_sacrifice_crystal", true);
	}
	
	public override string GetValueText()
	{
		return activeValue.ToString();
	}
}
