/*
 * Quest reward holding an alliance experience amount fixed at construction, reported unchanged by
 * GetValue, activeValue and GetValueText, with its type name localized from xp_name.
 */
using UnityEngine;

public class AllianceXPReward : QuestReward
{
	public readonly int exp;

	public AllianceXPReward (int inExp)
		: base()
	{
		exp = inExp;

	}

	public int activeValue{get{return exp;}}

    public override bool IsTexture
    {
        get
        {
            return true;
        }
    }

	public override int GetValue ()
	{
		return exp;
	}
	
	public override void Claim()
	{
		base.Claim();
	}
	
	public override string GetRewardIconName()
	{
        // Unlike the fund and honour rewards, this icon path is built from the prefix
        // Utils.GetUITextPath returns, though IsTexture is true here as well.
        string iconName = Utils.GetUITextPath() + "alliancequest_reward_exp";
		return iconName;
		
	}
	
	public override string GetRewardTypeName()
	{
		return I2.Loc.ScriptLocalization.Get("xp_name", true);
	}
	
	public override string GetValueText()
	{
		return this.activeValue.ToString();
	}
}
