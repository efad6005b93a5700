/// <summary>
/// Experience reward of a fixed amount; the icon path is the UI text path prefix plus a fixed file
/// name, and the type name is localized.
/// </summary>
public class ExperienceReward : QuestReward
{
	public readonly int exp;

	public ExperienceReward(int inExp)
	{
		exp = inExp;
	}
	
	/// <summary>
	/// Mirrors exp; GetValueText prints it as a plain integer, without the thousands shortening
	/// other rewards use.
	/// </summary>
	public int activeValue
	{
		get
		{
			return exp;
		}
	}
	
	public override bool IsTexture
	{
		get
		{
			return true;
		}
	}
	
	public override int GetValue()
	{
		return exp;
	}
	
	public override void Claim()
	{
		base.Claim();
	}
	
	public override string GetRewardIconName()
	{
		string path = Utils.GetUITextPath() + "player_profile_xp";
		return path;
	}
	
	public override string GetRewardTypeName()
	{
		return I2.Loc.ScriptLocalization.Get("xp_name", true);
	}
	
	public override string GetValueText()
	{
		return activeValue.ToString();
	}
}
