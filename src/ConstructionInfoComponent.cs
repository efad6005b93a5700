using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows what an upgrade unlocks (research, troops or traps) for the given building level, and
/// hides itself for any other building type.
/// </summary>
public class ConstructionInfoComponent : MonoBehaviour
{
	/// <summary>
	/// The scroll hint appears only when more than this many icons are listed.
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
		// Research unlocked by this exact building level.
		List<TechLevel> list = ResearchManager.inst.GetUnlockTechLevel(buildingInfo.internalId);
		if (list.Count > 0)
		{
			status1Label.text = Utils.XLAT("upgrade_unlocks_research");
			ClearGrid();
			for (int i = 0; i < list.Count; i++)
			{
				GameObject gameObject = NGUITools.AddChild(grid.gameObject, researchTemplate.gameObject);
				gameObject.SetActive(true);
				Icon component = gameObject.GetComponent<Icon>();
				component.FeedData(new IconData(list[i].Tech.IconPath, list[i].Name));
			}
			scrollTip.SetActive(list.Count > 2);
		}
		else
		{
			// Nothing unlocks at this level, so later levels are searched up to a fixed 30 for the
			// first one that unlocks research, and that one is shown instead.
			List<TechLevel> list2 = new List<TechLevel>();
			BuildingInfo buildingInfo = null;
			for (int j = this.buildingInfo.Building_Lvl + 1; j <= 30; j++)
			{
				buildingInfo = ConfigManager.inst.DB_Building.GetData(this.buildingInfo.Type, j);
				list2 = ResearchManager.inst.GetUnlockTechLevel(buildingInfo.internalId);
				if (list2.Count > 0)
				{
					break;
				}
			}
			ClearGrid();
			for (int k = 0; k < list2.Count; k++)
			{
				GameObject gameObject2 = NGUITools.AddChild(grid.gameObject, researchTemplate.gameObject);
				gameObject2.SetActive(true);
				Icon component2 = gameObject2.GetComponent<Icon>();
				component2.FeedData(new IconData(list2[k].Tech.IconPath, list2[k].Name));
			}
			scrollTip.SetActive(list2.Count > 2);
			// buildingInfo stays null only when the loop never runs, i.e. the current level is
			// already 30 or more.
			if (buildingInfo != null)
			{
				status1Label.text = string.Format(Utils.XLAT("upgrade_level_unlocks_troops_description"), buildingInfo.Building_Lvl);
			}
			else
			{
				base.gameObject.SetActive(false);
			}
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void DrawTroop()
	{
		base.gameObject.SetActive(true);
		// Troops unlocked by this exact building level.
		List<Unit_StatisticsInfo> unitsUnlockedByBuilding = ConfigManager.inst.DB_Unit_Statistics.GetUnitsUnlockedByBuilding(buildingInfo.Type, buildingInfo.Building_Lvl);
		if (unitsUnlockedByBuilding.Count > 0)
		{
			status1Label.text = Utils.XLAT("upgrade_unlocks_troops");
			// rewardObject is hidden whenever unlocks are listed, and shown only when nothing is
			// found or when the caller flagged a change.
			rewardObject.SetActive(false);
			ClearGrid();
			for (int i = 0; i < unitsUnlockedByBuilding.Count; i++)
			{
				GameObject gameObject = NGUITools.AddChild(grid.gameObject, unitTemplate.gameObject);
				gameObject.SetActive(true);
				Icon component = gameObject.GetComponent<Icon>();
				component.FeedData(new IconData(unitsUnlockedByBuilding[i].Troop_ICON, Utils.XLAT(unitsUnlockedByBuilding[i].Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(unitsUnlockedByBuilding[i].Troop_Tier)));
			}
			scrollTip.SetActive(unitsUnlockedByBuilding.Count > 2);
		}
		else
		{
			List<Unit_StatisticsInfo> list = new List<Unit_StatisticsInfo>();
			BuildingInfo buildingInfo = null;
			// Unlike the research case, the search limit comes from the configured max level of
			// this type.
			int maxLevelByType = ConfigManager.inst.DB_Building.GetMaxLevelByType(this.buildingInfo.Type);
			for (int j = this.buildingInfo.Building_Lvl + 1; j <= maxLevelByType; j++)
			{
				buildingInfo = ConfigManager.inst.DB_Building.GetData(this.buildingInfo.Type, j);
				list = ConfigManager.inst.DB_Unit_Statistics.GetUnitsUnlockedByBuilding(buildingInfo.Type, buildingInfo.Building_Lvl);
				if (list.Count > 0)
				{
					break;
				}
			}
			ClearGrid();
			for (int k = 0; k < list.Count; k++)
			{
				GameObject gameObject2 = NGUITools.AddChild(grid.gameObject, unitTemplate.gameObject);
				gameObject2.SetActive(true);
				Icon component2 = gameObject2.GetComponent<Icon>();
				component2.FeedData(new IconData(list[k].Troop_ICON, Utils.XLAT(list[k].Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(list[k].Troop_Tier)));
			}
			scrollTip.SetActive(list.Count > 2);
			// With isChanged set, the label and this panel are hidden even when a later unlock was
			// found.
			if (buildingInfo != null && !_isChanged)
			{
				status1Label.text = string.Format(Utils.XLAT("upgrade_level_unlocks_troops_description"), buildingInfo.Building_Lvl);
			}
			else
			{
				base.gameObject.SetActive(false);
			}
			// Example: no later unlock found (count 0) means the reward panel is shown; found and
			// not changed means it is hidden.
			rewardObject.SetActive(list.Count <= 0 || _isChanged);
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
				GameObject gameObject = NGUITools.AddChild(grid.gameObject, unitTemplate.gameObject);
				gameObject.SetActive(true);
				Icon component = gameObject.GetComponent<Icon>();
				component.FeedData(new IconData(unitsUnlockedByBuilding[i].Troop_ICON, Utils.XLAT(unitsUnlockedByBuilding[i].Troop_Name_LOC_ID), Utils.GetRomaNumeralsBelowTen(unitsUnlockedByBuilding[i].Troop_Tier)));
			}
			scrollTip.SetActive(unitsUnlockedByBuilding.Count > 2);
		}
		else
		{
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
