/*
 * Static helpers that map the five tendency skill ids to Tendency values, config requirements and
 * UI positions. The requirement checks read the dragon config for a given level, and the overloads
 * without a level use the player's own dragon. The helpers also build asset paths for dragon
 * models and icons, which GetDragonViewData combines into view data. They also collect the skill
 * icon data for one skill bar of a dragon.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

public static class DragonUtils
{
	/// <summary>
	/// The order is relied on: the popup indexes items by position in this array, and index 2
	/// ("normal") is the fallback.
	/// </summary>
	public static readonly string[] DRAGON_TENDENCY_SKILL_IDS = {
		"dark_2",
		"dark_1",
		"normal",
		"light_1",
		"light_2",
	};

	public const string TENDENCY_DARK2 = "dark_2";
	public const string TENDENCY_DARK1 = "dark_1";
	public const string TENDENCY_NORMAL = "normal";
	public const string TENDENCY_LIGHT1 = "light_1";
	public const string TENDENCY_LIGHT2 = "light_2";

	/// <summary>
	/// 龙性格加成技能
	/// </summary>
	public static DragonData.Tendency GetTendency(string formationId) {

		// Any id outside the five known ones yields normal.
		switch (formationId) {
		case TENDENCY_DARK2:
			return DragonData.Tendency.ferocious;
		case TENDENCY_DARK1:
			return DragonData.Tendency.swift;
		case TENDENCY_NORMAL:
			return DragonData.Tendency.normal;
		case TENDENCY_LIGHT1:
			return DragonData.Tendency.pure;
		case TENDENCY_LIGHT2:
			return DragonData.Tendency.shine;
		}

		return DragonData.Tendency.normal;
	}

	/// <summary>
	/// At most one output becomes non-zero: dark for the dark ids and light for the light ids.
	/// "normal", unknown ids and a level with no config info leave both at 0.
	/// </summary>
	public static void GetFormationRequirement(string formationId, long dragonLevel, out int dark, out int light)
	{
		dark = light = 0;
		DragonInfo info = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(dragonLevel);
		if (info != null)
		{
			if (formationId == TENDENCY_DARK2)
			{
				dark = info.tendency_dark_2_min;
			}
			else if (formationId == TENDENCY_DARK1)
			{
				dark = info.tendency_dark_1_min;
			}
			else if (formationId == TENDENCY_NORMAL)
			{
			}
			else if (formationId == TENDENCY_LIGHT1)
			{
				light = info.tendency_light_1_min;
			}
			else if (formationId == TENDENCY_LIGHT2)
			{
				light = info.tendency_light_2_min;
			}
		}

	}

	public static void GetFormationRequirement(string formationId, out int dark, out int light)
	{
		dark = light = 0;
		DragonData data = PlayerData.inst.dragonData;
		if (data != null)
		{
			// This uses the player's dragon level, and with no player dragon both outputs stay 0.
			GetFormationRequirement(formationId, data.Level, out dark, out light);
		}
	}

	public static bool IsFormationEnabled(string formationId)
	{
		DragonData data = PlayerData.inst.dragonData;
		if (data != null)
		{
			int dark, light;
			GetFormationRequirement(formationId, out dark, out light);
			// For example, if "dark_1" needs 30 dark points and the dragon has 40, the result is
			// true. "normal" requires 0 of each.
			return data.Skill_cost.totalDarkPoint >= dark && data.Skill_cost.totalLightPoint >= light;
		}
		return false;
	}

	public static string GetDragonTendencySkillID(DragonData dragonData) {
		int index = GetDragonTendencySkillIDIndex(dragonData);

		// The index is always within range, because the index lookup falls back to 2.
		return DRAGON_TENDENCY_SKILL_IDS [index];
	}

	public static int GetDragonTendencySkillCount() {
		return DRAGON_TENDENCY_SKILL_IDS.Length;
	}

	public static int GetDragonTendencySkillIDIndex(DragonData dragonData)
	{
		// The config maps the dragon's Tendency to a skill id, and that id's position in the array
		// is the result.
		string skillID = ConfigManager.inst.DB_ConfigDragonTendencyBoost.GetTendencySkillID (dragonData.tendency);

		for (int i = 0; i < DRAGON_TENDENCY_SKILL_IDS.Length; ++i) {
			if(skillID == DRAGON_TENDENCY_SKILL_IDS[i]) {
				return i;
			}
		}
		return 2; // normal
	}
	
	#region 由Tendency获取显示状态
	/// <summary>
	/// 获得模型路径名
	/// </summary>
	public static string GetDragonModelPath(int character, long level, int lodLevel = 0)
	{
		string postfix = null;
		DragonInfo info = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(level);
		if (info != null)
		{
			int dragonAge = info.age;
			if (DragonConstants.DragonPostfixDict.TryGetValue(character, out postfix))
			{
				// For example, age 2 gives "Prefab/Dragon/dragon/lv2/dragon_lv2_" followed by the
				// postfix, with "_high" appended when lodLevel is above 0.
				string modelPath = string.Format("Prefab/Dragon/dragon/lv{0}/dragon_lv{0}_{1}", dragonAge, postfix);
				if(lodLevel > 0)
				{
					modelPath += "_high";
				}
				return modelPath;
			}
		}
		
		// This fixed path is returned when the level has no config info or the character has no
		// postfix entry.
		return "Prefab/Dragon/dragon/dragon_lv3_green";
	}
	
	public static Color GetDragonColor(int character, long level)
	{
		return Color.black;
	}
	
	public static string GetDragonImagePath(int character, int level)
	{
		//missing image
		return "missing";
	}
	
	//kingdom dragon icon
	public static string GetDragonIconPath(int character, long level, bool isPhantom = false)
	{
		DragonInfo info = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(level);
		
		if(!isPhantom)
		{
			// The portrait is chosen by the dragon's age from the level config, for example
			// "..._portrait_3" for age 3. Phantoms use a separate name prefix.
			return "Texture/Dragon/icon_dragon_portrait_" + info.age;
		}
		else
		{
			return "Texture/Dragon/icon_dragon_portrait_phantom_" + info.age;
		}
	}
	
	//Dragon Buff Phantom Time Icon
	public static string GetDragonPhantomBuffIconPath()
	{
		return "Texture/KingdomBuffIcons/kingdom_buff_dragon_phantom_time_percent";
	}
	#endregion

	#region DragonView
	public static DragonViewData GetDragonViewData(int character, long level, int lodLevel = 0, bool isSoul = false)
	{
		DragonViewData data = new DragonViewData();
		data.mainAsset = GetDragonModelPath(character, level, lodLevel);
		data.color = GetDragonColor(character, level);
		if(isSoul)
		{
			// "_soul" is appended after any "_high", so a high-detail soul path ends in
			// "_high_soul".
			data.mainAsset += "_soul";
		}
		return data;
	}
	
	public static DragonViewData GetDragonViewData(DragonData data, int lodLevel = 0, bool isSoul = false)
	{
		if(data == null)
		{
			return null;
		}
		// The Tendency value is cast to int and used as the character key into DragonPostfixDict.
		return GetDragonViewData((int)data.tendency, data.Level, lodLevel, isSoul);
	}
	#endregion

	#region 特权技能龙技能
	public static List<IconData> GetSkillIconData(string skillType, long dragonId, bool useArtifact = true)
	{
		List<IconData> icons = new List<IconData>();
		DragonData dragonData = DBManager.inst.DB_Dragon.Get(dragonId);
		if (dragonData == null)
		{
			return icons;
		}
		List<long> skillList = dragonData.Skills.GetSkillBar(skillType);
		if (skillList == null)
		{
			return icons;
		}
		for (int i = 0; i < skillList.Count; i++)
		{
			// A zero id is an empty slot on the skill bar and produces no icon.
			if (skillList[i] == 0)
				continue;

			ConfigDragonSkillMainInfo skillMainInfo = ConfigManager.inst.DB_ConfigDragonSkillMain.GetSkillMainInfo(skillList[i]);

			ConfigDragonSkillGroupInfo groupInfo = ConfigManager.inst.DB_ConfigDragonSkillGroup.GetDragonSkillGroupBySkillId(skillList[i]);

			string extendstring = string.Empty;
			if (useArtifact)
			{
				// The artifact extra level is shown as "+N", or as an empty string when it is 0 or
				// useArtifact is false.
				int exLevel = DBManager.inst.DB_Artifact.GetExtarLevel(dragonData.Uid, groupInfo.internalId);
				extendstring = (exLevel > 0) ? "+" + exLevel : string.Empty;
			}
			
			int gem_star_level = dragonData.GetSkillGroupStarLevel(groupInfo.internalId);
			
			bool[] address = new bool[] { gem_star_level > 0 };
			// The single flag records whether the star level is above 0. The labels are, in order,
			// skill level, artifact extra and star level.
			IconData icon = new IconData(groupInfo.IconPath, address, new string[] { skillMainInfo.level.ToString(), extendstring, gem_star_level.ToString() });
			
			icons.Add(icon);
		}
		return icons;
	}
	#endregion
}
