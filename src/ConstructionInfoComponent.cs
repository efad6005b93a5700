/*
 * Panel that lists what a building upgrade unlocks, chosen by building type: research for the
 * university, troops for the five troop buildings and traps for the fortress. For any other type
 * the panel is hidden. Each branch fills the grid with icons cloned from a template, shows a
 * scroll hint above two entries, then repositions the grid and resets the scroll view. When
 * nothing unlocks at the current level, the university and troop branches search upward for the
 * first later level that unlocks something and show that level instead. The troop and trap
 * branches hide the reward object when unlocks exist at the current level, and the troop fallback
 * sets it from its search.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConstructionInfoComponent : MonoBehaviour
{
	/// <summary>
	/// The scroll tip appears only above this count: three icons show it, two do not.
	/// </summary>
	private const int SCROLL_TIP_SHOW_COUNT = 2;

	public UILabel status1Label;

	public UIGrid grid;

	public UIScrollView scrollView;

	public GameObject scrollTip;

	public Icon researchTemplate;

	public Icon unitTemplate;

	private BuildingInfo buildingInfo;

	private GameObject rewardObject;

	/// <summary>
	/// In the troop fallback this flag hides the panel and shows the reward object, whatever the
	/// search found.
	/// </summary>
	private bool _isChanged;

	public void FeedContent(BuildingInfo buildingInfo, GameObject rewardObject, bool isChanged = false)
	{
		this.buildingInfo = buildingInfo;
		this.rewardObject = rewardObject;
		_isChanged = isChanged;
		switch (buildingInfo.Type)
		{
		case "university":
			DrawUniversity();
			break;
		case "barracks":
		case "range":
		case "stables":
		case "sanctum":
		case "workshop":
			DrawTroop();
			break;
		case "fortress":
			DrawTrap();
			break;
		default:
			base.gameObject.SetActive(false);
			break;
		}
	}

	private void DrawUniversity()
	{
		base.gameObject.SetActive(true);
		// Research is looked up by the building's own internalId, so it means what this exact
		// level unlocks.
		List<TechLevel> techLevels = ResearchManager.inst.GetUnlockTechLevel(buildingInfo.internalId);
		if (techLevels.Count > 0)
		{
			status1Label.text = Utils.XLAT("upgrade_unlocks_research");
			ClearGrid();
			for (int i = 0; i < techLevels.Count; i++)
			{
				GameObject iconObject = NGUITools.AddChild(grid.gameObject, researchTemplate.gameObject);
				iconObject.SetActive(true);
				Icon icon = iconObject.GetComponent<Icon>();
				icon.FeedData(new IconData(techLevels[i].Tech.IconPath, techLevels[i].Name));
			}
			scrollTip.SetActive(techLevels.Count > SCROLL_TIP_SHOW_COUNT);
		}
		else
		{
			List<TechLevel> laterTechLevels = new List<TechLevel>();
			BuildingInfo laterBuildingInfo = null;
			// The upper bound is a fixed 30, and the search stops at the first level that unlocks
			// something. If no level does, the grid stays empty and the label names the last row
			// read. For example, from level 28 it checks 29 and 30, then shows level 30.
			for (int j = this.buildingInfo.Building_Lvl + 1; j <= 30; j++)
			{
				laterBuildingInfo = ConfigManager.inst.DB_Building.GetData(this.buildingInfo.Type, j);
				laterTechLevels = ResearchManager.inst.GetUnlockTechLevel(laterBuildingInfo.internalId);
				if (laterTechLevels.Count > 0)
				{
					break;
				}
			}
			ClearGrid();
			for (int k = 0; k < laterTechLevels.Count; k++)
			{
				GameObject iconObject = NGUITools.AddChild(grid.gameObject, researchTemplate.gameObject);
				iconObject.SetActive(true);
				Icon icon = iconObject.GetComponent<Icon>();
				icon.FeedData(new IconData(laterTechLevels[k].Tech.IconPath, laterTechLevels[k].Name));
			}
			scrollTip.SetActive(laterTechLevels.Count > SCROLL_TIP_SHOW_COUNT);
			// laterBuildingInfo stays null only when the loop never runs, i.e. the current level is
			// already 30 or more.
			if (laterBuildingInfo != null)
			{
				status1Label.text = string.Format(Utils.XLAT("upgrade_level_unlocks_troops_description"), laterBuildingInfo.Building_Lvl);
			}
			else
			{
				base.gameObject.SetActive(false);
			}
		}
		// Runs in every branch, even after the panel has been hidden.
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void DrawTroop()
	{
		base.gameObject.SetActive(true);
		// Units are matched by building type and the current level.
		List<Unit_StatisticsInfo> unitsUnlockedByBuilding = ConfigManager.inst.DB_Unit_Statistics.GetUnitsUnlockedByBuilding(buildingInfo.Type, buildingInfo.Building_Lvl);
		if (unitsUnlockedByBuilding.Count > 0)
		{
			status1Label.text = Utils.XLAT("upgrade_unlocks_troops");
			// The reward object is hidden whenever unlocks exist at this level.
			rewardObject.SetActive(false);
			ClearGrid();
			for (int i = 0; i < unitsUnlockedByBuilding.Count; i++)
			{
				GameObject iconObject = NGUITools.AddChild(grid.gameObject, unitTemplate.gameObject);
				iconObject.SetActive(true);
				Icon icon = iconObject.GetComponent<Icon>();
				icon.FeedData(new IconData(unitsUnlockedByBuilding[i].Troop_ICON, Utils.XLAT(unitsUnlockedByBuilding[i].Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(unitsUnlockedByBuilding[i].Troop_Tier)));
			}
			scrollTip.SetActive(unitsUnlockedByBuilding.Count > SCROLL_TIP_SHOW_COUNT);
		}
		else
		{
			List<Unit_StatisticsInfo> laterUnits = new List<Unit_StatisticsInfo>();
			BuildingInfo laterBuildingInfo = null;
			// Unlike the university search, this one stops at the type's configured maximum level.
			int maxLevelByType = ConfigManager.inst.DB_Building.GetMaxLevelByType(this.buildingInfo.Type);
			for (int j = this.buildingInfo.Building_Lvl + 1; j <= maxLevelByType; j++)
			{
				laterBuildingInfo = ConfigManager.inst.DB_Building.GetData(this.buildingInfo.Type, j);
				laterUnits = ConfigManager.inst.DB_Unit_Statistics.GetUnitsUnlockedByBuilding(laterBuildingInfo.Type, laterBuildingInfo.Building_Lvl);
				if (laterUnits.Count > 0)
				{
					break;
				}
			}
			ClearGrid();
			for (int k = 0; k < laterUnits.Count; k++)
			{
				GameObject iconObject = NGUITools.AddChild(grid.gameObject, unitTemplate.gameObject);
				iconObject.SetActive(true);
				Icon icon = iconObject.GetComponent<Icon>();
				icon.FeedData(new IconData(laterUnits[k].Troop_ICON, Utils.XLAT(laterUnits[k].Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(laterUnits[k].Troop_Tier)));
			}
			scrollTip.SetActive(laterUnits.Count > SCROLL_TIP_SHOW_COUNT);
			// With _isChanged set, the panel is hidden even when a later level was found.
			if (laterBuildingInfo != null && !_isChanged)
			{
				status1Label.text = string.Format(Utils.XLAT("upgrade_level_unlocks_troops_description"), laterBuildingInfo.Building_Lvl);
			}
			else
			{
				base.gameObject.SetActive(false);
			}
			// The reward object shows when the search found no units or when _isChanged is set.
			// For example, units found at a later level with _isChanged false hide it.
			rewardObject.SetActive(laterUnits.Count <= 0 || _isChanged);
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void DrawTrap()
	{
		base.gameObject.SetActive(true);
		List<Unit_StatisticsInfo> unitsUnlockedByBuilding = ConfigManager.inst.DB_Unit_Statistics.GetUnitsUnlockedByBuilding(buildingInfo.Type, buildingInfo.Building_Lvl);
		if (unitsUnlockedByBuilding.Count > 0)
		{
			rewardObject.SetActive(false);
			status1Label.text = Utils.XLAT("upgrade_unlocks_traps");
			ClearGrid();
			for (int i = 0; i < unitsUnlockedByBuilding.Count; i++)
			{
				GameObject iconObject = NGUITools.AddChild(grid.gameObject, unitTemplate.gameObject);
				iconObject.SetActive(true);
				Icon icon = iconObject.GetComponent<Icon>();
				icon.FeedData(new IconData(unitsUnlockedByBuilding[i].Troop_ICON, Utils.XLAT(unitsUnlockedByBuilding[i].Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(unitsUnlockedByBuilding[i].Troop_Tier)));
			}
			scrollTip.SetActive(unitsUnlockedByBuilding.Count > SCROLL_TIP_SHOW_COUNT);
		}
		else
		{
			// Traps get no later-level search: the panel is simply hidden and the grid is left as
			// it was.
			base.gameObject.SetActive(false);
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void ClearGrid()
	{
		UIUtils.CleanGrid(grid);
	}
}
