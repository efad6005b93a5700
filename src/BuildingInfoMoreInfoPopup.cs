/*
 * Shows a popup for one building type: its localized name and description, up to two benefit
 * column headers, and one table row per level giving that level's benefit values, with the row for
 * the given building's level highlighted. OnShow passes the Parameter's info to InitUI, which
 * stores it in buildingInfo and calls showAllBennifitInfo. That method empties the UITable, clones
 * the StatsRow template once per level and then asks the table to lay the rows out again.
 * Watchtower and training buildings get a localized text per level instead of formatted numbers.
 */
using System;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class BuildingInfoMoreInfoPopup : Popup
{
	/// <summary>
	/// Carries the BuildingInfo whose Type picks the rows and whose Building_Lvl picks the
	/// highlighted row.
	/// </summary>
	public class Parameter : PopupParameter
	{
		public BuildingInfo info;
	}

	public UILabel BigTitle;
	public UILabel StatsDescription;
	public UILabel LevelLabel;
	public GameObject mStatsPage;
	/// <summary>
	/// Template row; it is hidden before cloning, and each clone is switched on again.
	/// </summary>
	public GameObject StatsRow;
	/// <summary>
	/// Indices 0 and 1 are always read, so this needs at least two entries.
	/// </summary>
	public GameObject[] BennifitTitles;

	/// <summary>
	/// Set by InitUI, and read later by showAllBennifitInfo and IsTrainingBuilding, so InitUI must
	/// run first.
	/// </summary>
	private BuildingInfo buildingInfo;

	public BuildingInfoMoreInfoPopup()
	{
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		// If orgParam is not a Parameter, parameter is null and parameter.info throws.
		Parameter parameter = orgParam as Parameter;
		base.OnShow(orgParam);
		InitUI(parameter.info);
	}

	private void InitUI(BuildingInfo info)
	{
		this.buildingInfo = info;
		this.BigTitle.text = Utils.XLAT(info.Type + "_name");
		this.showAllBennifitInfo();
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(this.ID, null);
	}

	private void showAllBennifitInfo()
	{
		this.StatsDescription.text = Utils.XLAT(this.buildingInfo.Type + "_description");
		this.LevelLabel.text = Utils.XLAT("walls_info_more_level");
		Transform table = this.mStatsPage.GetComponentInChildren<UITable>().transform;
		// Unity's Destroy only takes effect at the end of the frame, so childCount and GetChild(i)
		// stay valid through this loop.
		for (int i = 0; i < table.childCount; i++)
		{
			UnityEngine.Object.Destroy(table.GetChild(i).gameObject);
		}
		// Empty ids are skipped, so if ID_1 is empty but ID_2 and ID_3 are set, benefitIds becomes
		// [ID_2, ID_3].
		List<string> benefitIds = new List<string>();
		if (this.buildingInfo.Benefit_ID_1.Length > 0)
		{
			benefitIds.Add(this.buildingInfo.Benefit_ID_1);
		}
		if (this.buildingInfo.Benefit_ID_2.Length > 0)
		{
			benefitIds.Add(this.buildingInfo.Benefit_ID_2);
		}
		if (this.buildingInfo.Benefit_ID_3.Length > 0)
		{
			benefitIds.Add(this.buildingInfo.Benefit_ID_3);
		}
		// At most two columns exist, so a third benefit id is never shown.
		for (int j = 0; j < 2; j++)
		{
			if (j < benefitIds.Count)
			{
				long propertyKey = 0L;
				// Parses the id text into the long key used for DB_Properties.
				DatabaseTools.UpdateData(benefitIds[j], ref propertyKey);
				PropertyDefinition propertyDefinition = ConfigManager.inst.DB_Properties[propertyKey];
				this.BennifitTitles[j].SetActive(true);
				this.BennifitTitles[j].GetComponent<UILabel>().text = propertyDefinition.Name;
			}
			else
			{
				this.BennifitTitles[j].SetActive(false);
			}
		}
		this.StatsRow.SetActive(false);
		List<BuildingInfo> levels = new List<BuildingInfo>();
		int maxLevelByType = ConfigManager.inst.DB_Building.GetMaxLevelByType(this.buildingInfo.Type);
		// Levels are looked up by Type + "_" + k for k from 1 to the maximum, and levels with no
		// data are left out.
		for (int k = 1; k <= maxLevelByType; k++)
		{
			string levelKey = this.buildingInfo.Type + "_" + k;
			BuildingInfo levelInfo = ConfigManager.inst.DB_Building.GetData(levelKey);
			if (levelInfo != null)
			{
				levels.Add(levelInfo);
			}
		}
		for (int l = 0; l < levels.Count; l++)
		{
			BuildingInfo levelInfo = levels[l];
			// A clone of the inactive template starts out inactive, hence the SetActive call.
			GameObject row = UnityEngine.Object.Instantiate(this.StatsRow);
			row.SetActive(true);
			row.transform.parent = table;
			// Changing the parent keeps the world transform, so the local scale is reset to one.
			row.transform.localScale = Vector3.one;
			row.transform.Find("Level").GetComponent<UILabel>().text = levelInfo.Building_Lvl.ToString();
			// Values are collected with the same empty-id skipping as the header ids, so values[m]
			// lines up with column m.
			List<double> values = new List<double>();
			if (levelInfo.Benefit_ID_1.Length > 0)
			{
				values.Add(levelInfo.Benefit_Value_1);
			}
			if (levelInfo.Benefit_ID_2.Length > 0)
			{
				values.Add(levelInfo.Benefit_Value_2);
			}
			if (levelInfo.Benefit_ID_3.Length > 0)
			{
				values.Add(levelInfo.Benefit_Value_3);
			}
			for (int m = 0; m < 2; m++)
			{
				if (m < benefitIds.Count)
				{
					long propertyKey = 0L;
					DatabaseTools.UpdateData(benefitIds[m], ref propertyKey);
					PropertyDefinition propertyDefinition = ConfigManager.inst.DB_Properties[propertyKey];
					// Both columns get the same per-level text, aligned left.
					if (this.buildingInfo.Type == "watchtower")
					{
						UILabel label = row.transform.Find("Value_" + m).GetComponent<UILabel>();
						label.text = Utils.XLAT("watchtower_ability_level" + levelInfo.Building_Lvl);
						label.alignment = NGUIText.Alignment.Left;
					}
					else if (this.IsTrainingBuilding())
					{
						UILabel label = row.transform.Find("Value_" + m).GetComponent<UILabel>();
						label.text = Utils.XLAT(this.buildingInfo.Type + "_effect_level" + levelInfo.Building_Lvl);
						label.alignment = NGUIText.Alignment.Left;
					}
					else
					{
						// values[m] is the value for column m only when this level has the same
						// ids set as the displayed type.
						row.transform.Find("Value_" + m).GetComponent<UILabel>().text = propertyDefinition.ConvertToDisplayString(values[m], false, true);
					}
				}
				else
				{
					row.transform.Find("Value_" + m).GetComponent<UILabel>().text = string.Empty;
				}
			}
			// Row l is taken as level l + 1, so a level 3 building lights the third row.
			if (l + 1 == this.buildingInfo.Building_Lvl)
			{
				row.transform.Find("CurrentItemBackGround").GetComponent<UISprite>().enabled = true;
			}
			else
			{
				row.transform.Find("CurrentItemBackGround").GetComponent<UISprite>().enabled = false;
			}
		}
		// Asks the UITable to lay out the new rows.
		table.GetComponent<UITable>().repositionNow = true;
	}

	/// <summary>
	/// True only for these five type strings.
	/// </summary>
	private bool IsTrainingBuilding()
	{
		return this.buildingInfo.Type == "barracks" || this.buildingInfo.Type == "range" || this.buildingInfo.Type == "stables" || this.buildingInfo.Type == "workshop" || this.buildingInfo.Type == "fortress";
	}
}
