/*
 * Shows progress toward a building goal parsed from the formula: a building type, an optional
 * required level, and Count as the number of buildings. Refresh parses the formula, queries
 * CityManager and fills ProgressValue and ProgressContent. It also sets the flags read by
 * NeedDisplayCount and IsUpgarde, so Refresh must run before those are read.
 */
using DB;
using System;
using UnityEngine;

public class QuestBuildPresent : BasePresent
{
	private bool _needUpgrade;

	private bool _needDisplayCount;

	public override bool NeedDisplayCount
	{
		get
		{
			return _needDisplayCount;
		}
	}

	public override int IconType
	{
		get
		{
			// Achievements keep the base icon type, and every other type uses 2.
			if (Data.Type == PresentData.DataType.Achievement)
			{
				return base.IconType;
			}
			return 2;
		}
	}

	public override bool IsUpgarde
	{
		get
		{
			// The upgrade flag applies only to quests.
			if (Data.Type == PresentData.DataType.Quest)
			{
				return _needUpgrade;
			}
			return false;
		}
	}

	public override void Refresh()
	{
		string buildType = string.Empty;
		// The level stays -1 when the formula has no '&' part, which selects the plain
		// building-count mode below.
		int buildLevel = -1;
		string formulaStr = Formula;
		// The type is the text between the first '=' and '&', and the level is the text after the
		// last '='. For example, "b=farm&l=5" gives "farm" and 5. Without '&', the type is
		// everything after the first '='.
		int index = formulaStr.IndexOf('&');
		int start = formulaStr.IndexOf('=');
		int lastStart = formulaStr.LastIndexOf('=');
		long formulaCount = Count;
		_needDisplayCount = false;
		if (index > -1)
		{
			buildType = formulaStr.Substring(start + 1, index - start - 1);
			string formulaLevel = formulaStr.Substring(lastStart + 1);
			DB.DatabaseTools.UpdateData(formulaLevel, ref buildLevel);
		}
		else
		{
			buildType = formulaStr.Substring(start + 1);
		}
		long buildCount = CityManager.inst.GetBuildingCount(buildType, true);
		long totalLevel = CityManager.inst.GetBuildMaxLevel(buildType);
		long levelCount = CityManager.inst.GetBuildingCountOverLevel(buildLevel, buildType);
		_needDisplayCount = (formulaCount > 1);
		// No upgrade is flagged when there is no such building, no level, or a single level-1
		// building is required. Otherwise the flag is set only when one building is required.
		if (buildCount == 0L || buildLevel < 0 || (buildLevel == 1 && formulaCount == 1))
		{
			_needUpgrade = false;
		}
		else
		{
			_needUpgrade = (formulaCount == 1);
		}
		// Without a level, progress counts buildings of the type against Count. For example, 3
		// buildings and Count 2 clamp to "2/2".
		if (buildLevel <= 0)
		{
			if (buildCount > formulaCount)
			{
				buildCount = formulaCount;
			}
			base.ProgressValue = buildCount / (float)formulaCount;
			base.ProgressContent = buildCount + "/" + formulaCount;
		}
		else if (formulaCount > 1)
		{
			// When several buildings are required at a level, progress uses
			// GetBuildingCountOverLevel against Count, clamped.
			if (levelCount > formulaCount)
			{
				levelCount = formulaCount;
			}
			base.ProgressValue = levelCount / (float)formulaCount;
			base.ProgressContent = levelCount + "/" + formulaCount;
		}
		else
		{
			// When a single building is required at a level, the highest level reached is compared
			// with the required level. For example, max 3 and required 5 give 0.6 and "3/5".
			if (totalLevel > buildLevel)
			{
				totalLevel = buildLevel;
			}
			base.ProgressValue = totalLevel / (float)buildLevel;
			base.ProgressContent = totalLevel + "/" + buildLevel;
		}
	}
}
