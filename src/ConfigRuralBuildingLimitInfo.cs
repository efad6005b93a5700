/*
 * Holds one stronghold level's caps for six rural building types and copies them into a
 * string-keyed dictionary so they can be looked up by building type name.
 */
using System.Collections.Generic;

public class ConfigRuralBuildingLimitInfo
{
	[ConfigAttribute(Name = "stronghold_level")]
	public int strongHoldLevel;
	[ConfigAttribute(Name = "farm_num")]
	public int farm_num;
	[ConfigAttribute(Name = "lumber_mill_num")]
	public int lumber_mill_num;
	[ConfigAttribute(Name = "mine_num")]
	public int mine_num;
	[ConfigAttribute(Name = "house_num")]
	public int house_num;
	[ConfigAttribute(Name = "military_tent_num")]
	public int military_tent_num;
	[ConfigAttribute(Name = "hospital_num")]
	public int hospital_num;

	/// <summary>
	/// Stays empty until BuildLimitDic fills it.
	/// </summary>
	public Dictionary<string, int> limitDic = new Dictionary<string, int>(); 
	

	/// <summary>
	/// Calling this twice on the same object throws ArgumentException, because Add rejects keys
	/// that are already present.
	/// </summary>
	public void BuildLimitDic()
	{
		limitDic.Add("farm", farm_num);
		limitDic.Add("lumber_mill", lumber_mill_num);
		limitDic.Add("mine", mine_num);
		limitDic.Add("house", house_num);
		limitDic.Add("military_tent", military_tent_num);
		limitDic.Add("hospital", hospital_num);
	}
}
