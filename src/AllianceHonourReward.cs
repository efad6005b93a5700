/// <summary>
/// Quest reward holding an alliance honour amount fixed at construction. GetValue, activeValue and
/// GetValueText all report that number, IsTexture is true, and both the icon path under
/// Texture/Alliance/ and the localized type name use the key alliance_honor.
/// </summary>
public class AllianceHonourReward : QuestReward
{
	public readonly int honour;
	
	public AllianceHonourReward (int inExp)
		: base()
	{
		honour = inExp;

	}
	
	public int activeValue{get{return honour;}}

	public override int GetValue ()
	{
		return honour;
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
		string iconName = string.Format("Texture/Alliance/{0}", "alliance_honor");
		return iconName;
		
	}
	
	public override string GetRewardTypeName()
	{
		return I2.Loc.ScriptLocalization.Get("alliance_honor", true);
	}
	
	public override string GetValueText()
	{
		return this.activeValue.ToString();
	}
}
