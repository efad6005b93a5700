/// <summary>
/// Quest reward holding an alliance fund amount fixed at construction. GetValue, activeValue and
/// GetValueText all report that number unchanged, IsTexture is true, the icon is the texture path
/// Texture/Alliance/alliance_fund, and the type name is localized from the key alliance_fund.
/// </summary>
public class AllianceFundReward : QuestReward
{
	public readonly int fund;
	
	public AllianceFundReward (int inExp)
		: base()
	{
		fund = inExp;
	}
	
	public int activeValue{get{return fund;}}

    public override bool IsTexture
    {
        get
        {
            return true;
        }
    }

	public override int GetValue ()
	{
		return fund;
	}
	
	public override void Claim()
	{
		base.Claim();
	}
	
	public override string GetRewardIconName()
	{
		string iconName = string.Format("Texture/Alliance/{0}", "alliance_fund");
		return iconName;
		
	}
	
	public override string GetRewardTypeName()
	{
		return I2.Loc.ScriptLocalization.Get("alliance_fund", true);
	}
	
	public override string GetValueText()
	{
		return this.activeValue.ToString();
	}
}
