/*
 * Shows resource progress. Quests either defer to UseStats for "resource_collect" formulas or sum
 * the hourly generation of the matching buildings. Achievements read "resources_collected" for one
 * exact formula and use UseStats otherwise. Alliance achievements read the alliance stat keyed by
 * the formula. GetBuildType maps a resource name to the building type whose output is summed.
 */
using DB;
using System.Collections.Generic;

public class QuestResourcePresent : BasePresent
{
	private static float ONE_HOUR = 3600f;

	private double gen_boost;

	private double generateSpeed;

	private double baseGenSpeed;

	public override int IconType
	{
		get
		{
			// Both achievement kinds keep the base icon type, and quests use 2.
			if (Data.Type == PresentData.DataType.Achievement || Data.Type == PresentData.DataType.AllianceAchievement)
			{
				return base.IconType;
			}
			return 2;
		}
	}

	public override void Refresh()
	{
		if (Data.Type == PresentData.DataType.Quest)
		{
			string formula = Formula;
			int index = formula.IndexOf('@');
			// This check runs before the '@' test, so "resource_collect" formulas never reach the
			// generation sum.
			if (formula.IndexOf("resource_collect") > -1)
			{
				UseStats();
				return;
			}
			string tmp2 = formula;
			// With '@', the resource name is the text after the first '='. For example,
			// "x@type=wood" gives "wood". If there is '@' but no '=', nothing is updated. Without
			// '@', the whole formula is the resource name.
			if (index > -1)
			{
				int temp2 = formula.IndexOf('=');
				if (temp2 > -1)
				{
					tmp2 = formula.Substring(temp2 + 1, formula.Length - temp2 - 1);
					ShowCalcResProgress(tmp2);
				}
				return;
			}
			ShowCalcResProgress(tmp2);
		}
		else if (Data.Type == PresentData.DataType.Achievement)
		{
			// Only this exact string uses the profile counter, and any other achievement formula
			// goes to UseStats.
			if (Formula == "resource_collect@type=all")
			{
				long formulaCount2 = Count;
				long value2 = DB.DBManager.inst.DB_UserProfileDB.Get("resources_collected");
				if (value2 > formulaCount2)
				{
					value2 = formulaCount2;
				}
				base.ProgressValue = value2 / (float)formulaCount2;
				base.ProgressContent = value2 + "/" + formulaCount2;
			}
			else
			{
				UseStats();
			}
		}
		else if (Data.Type == PresentData.DataType.AllianceAchievement)
		{
			long formulaCount3 = Count;
			long value3 = 0L;
			// A missing alliance stat leaves the value at 0.
			AllianceInfoStatsData statsData = DB.DBManager.inst.DB_AllianceStats.Get(PlayerData.inst.allianceId, Formula);
			if (statsData != null)
			{
				value3 = statsData.value;
			}
			if (value3 > formulaCount3)
			{
				value3 = formulaCount3;
			}
			base.ProgressValue = value3 / (float)formulaCount3;
			base.ProgressContent = value3 + "/" + formulaCount3;
		}
	}

	private string GetBuildType(string type)
	{
		string result = string.Empty;
		// Unknown names return an empty string, so the building query gets an empty type.
		switch (type)
		{
		case "food":
			result = "farm";
			break;
		case "wood":
			result = "lumber_mill";
			break;
		case "ore":
			result = "mine";
			break;
		case "silver":
			result = "house";
			break;
		}
		return result;
	}

	private void ShowCalcResProgress(string type)
	{
		long formulaCount = Count;
		int currentLevel = 0;
		List<CityManager.BuildingItem> buildings = CityManager.inst.GetBuildingsByType(GetBuildType(type));
		double sum = 0.0;
		// Adds GenerateSpeedInHour for each building of the type, then clamps the sum to Count.
		// For example, 600 + 900 with Count 1000 shows "1000/1000". The shown number is truncated
		// to an int.
		for (int i = 0; i < buildings.Count; i++)
		{
			CityManager.BuildingItem building = buildings[i];
			ResouceGenSpeedData data = new ResouceGenSpeedData();
			data.SetData(buildings[i]);
			sum += data.GenerateSpeedInHour;
		}
		if (sum > formulaCount)
		{
			sum = formulaCount;
		}
		base.ProgressValue = (float)sum / formulaCount;
		base.ProgressContent = (int)sum + "/" + formulaCount;
	}

	/// <summary>
	/// Maps a resource name to its calc_*_generation key, and gives an empty string for unknown
	/// names.
	/// </summary>
	private string GetKey(string type)
	{
		string result = string.Empty;
		switch (type)
		{
		case "food":
			result = "calc_food_generation";
			break;
		case "wood":
			result = "calc_wood_generation";
			break;
		case "ore":
			result = "calc_ore_generation";
			break;
		case "silver":
			result = "calc_silver_generation";
			break;
		}
		return result;
	}
}
