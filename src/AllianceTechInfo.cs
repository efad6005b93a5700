/*
 * Holds one alliance research row: tier and position, localization keys, an icon, per-level
 * experience columns, a duration, requirement and benefit maps, and resource change chances.
 * GetExp reads experience by index from exps and returns TotalExp past maxExpIndex. The path
 * getter builds an icon path under Texture/ResearchIcons, and the text getters translate the
 * stored keys.
 */
using System;
using System.Collections.Generic;

public class AllianceTechInfo
{
	public long internalId;

	[Config(Name = "id")]
	public string ID;

	[Config(Name = "research_type")]
	public string ResearchType;

	[Config(Name = "tier")]
	public int TierId;

	[Config(Name = "tier_index")]
	public int TierIndex;

	[Config(Name = "row")]
	public int Index;

	[Config(Name = "loc_research_name_id")]
	public string LocNameId;

	[Config(Name = "loc_research_description_id")]
	public string LocDescriptionId;

	[Config(Name = "image")]
	public string Image;

	[Config(Name = "level")]
	public int Level;

	[Config(Name = "exp1")]
	public int Exp1;

	[Config(Name = "exp2")]
	public int Exp2;

	[Config(Name = "exp3")]
	public int Exp3;

	[Config(Name = "exp4")]
	public int Exp4;

	[Config(Name = "exp5")]
	public int Exp5;

	/// <summary>
	/// Has six slots, indices 0 to 5. GetExp indexes it directly, so a negative index throws.
	/// </summary>
	public int[] exps = new int[6];

	public int maxExpIndex;

	public int TotalExp;

	[Config(Name = "duration")]
	public float Duration;

	/// <summary>
	/// Requirements and Benefits name the same custom parse key, so both are filled into
	/// int-to-float maps by the same parser.
	/// </summary>
	[Config(Name = "Requirements", CustomParse = true, ParseFuncKey = "ParseBenfits")]
	public Dictionary<int, float> Requirements;

	[Config(Name = "Benefits", CustomParse = true, ParseFuncKey = "ParseBenfits")]
	public Dictionary<int, float> Benefits;

	[Config(Name = "init_resource")]
	public string InitResources;

	[Config(Name = "change_chance")]
	public float ChangeChance;

	[Config(Name = "change_silver_chance")]
	public float ChangeSilverChance;

	[Config(Name = "change_wood_chance")]
	public float ChangeWoodChance;

	[Config(Name = "change_food_chance")]
	public float ChangeFoodChance;

	[Config(Name = "change_ore_chance")]
	public float ChangeOreChance;

	/// <summary>
	/// An index above maxExpIndex returns TotalExp. Any other index returns exps[index].
	/// </summary>
	public int GetExp(int index)
	{
		if (index > maxExpIndex)
		{
			return TotalExp;
		}
		return exps[index];
	}

	public string ImagePath
	{
		get
		{
			return string.Format("Texture/ResearchIcons/{0}", Image);
		}
	}

	public string LocName
	{
		get
		{
			return I2.Loc.ScriptLocalization.Get(LocNameId);
		}
	}

	public string LocDescription
	{
		get
		{
			return I2.Loc.ScriptLocalization.Get(LocDescriptionId);
		}
	}
}
