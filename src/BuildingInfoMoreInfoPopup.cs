using System;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// Popup listing every level of one building type. Each row shows up to two benefit columns, and
/// the row for the building's current level is highlighted.
/// </summary>
public class BuildingInfoMoreInfoPopup : Popup
{
	/// <summary>
	/// Carries the building whose Type picks the rows and whose Building_Lvl picks the highlighted
	/// row.
	/// </summary>
	public class Parameter : PopupParameter
	{
		public BuildingInfo info;
	}

	public UILabel BigTitle;
	public UILabel StatsDescription;
	public UILabel LevelLabel;
	public GameObject mStatsPage;
	public GameObject StatsRow;
	public GameObject[] BennifitTitles;

	private BuildingInfo buildingInfo;

	public BuildingInfoMoreInfoPopup()
	{
	}

	public override void OnShow(UIControler.UIParameter orgParam)
	{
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
		// Rows from an earlier show are removed here. Destroy is deferred to the end of the frame,
		// so childCount does not shrink while this loop indexes by i.
		Transform transform = this.mStatsPage.GetComponentInChildren<UITable>().transform;
		for (int i = 0; i < transform.childCount; i++)
		{
			UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
		}
		// Benefit ids are collected in slot order and empty ones are skipped. If Benefit_ID_1 is
		// empty, Benefit_ID_2 fills column 0. Only the first two entries ever get a column.
		List<string> list = new List<string>();
		if (this.buildingInfo.Benefit_ID_1.Length > 0)
		{
			list.Add(this.buildingInfo.Benefit_ID_1);
		}
		if (this.buildingInfo.Benefit_ID_2.Length > 0)
		{
			list.Add(this.buildingInfo.Benefit_ID_2);
		}
		if (this.buildingInfo.Benefit_ID_3.Length > 0)
		{
			list.Add(this.buildingInfo.Benefit_ID_3);
		}
		for (int j = 0; j < 2; j++)
		{
			if (j < list.Count)
			{
				long key = 0L;
				// Parses the benefit id string into the numeric key that DB_Properties is indexed
				// by.
				DatabaseTools.UpdateData(list[j], ref key);
				PropertyDefinition propertyDefinition = ConfigManager.inst.DB_Properties[key];
				this.BennifitTitles[j].SetActive(true);
				this.BennifitTitles[j].GetComponent<UILabel>().text = propertyDefinition.Name;
			}
			else
			{
				this.BennifitTitles[j].SetActive(false);
			}
		}
		// The template row stays hidden. Only its clones are shown, and each clone is activated
		// below.
		this.StatsRow.SetActive(false);
		List<BuildingInfo> list2 = new List<BuildingInfo>();
		// Levels run from 1 to the max level, and any level with no config entry is skipped. If a
		// level is skipped, later rows move up one position.
		int maxLevelByType = ConfigManager.inst.DB_Building.GetMaxLevelByType(this.buildingInfo.Type);
		for (int k = 1; k <= maxLevelByType; k++)
		{
			string key2 = this.buildingInfo.Type + "_" + k;
			BuildingInfo data = ConfigManager.inst.DB_Building.GetData(key2);
			if (data != null)
			{
				list2.Add(data);
			}
		}
		for (int l = 0; l < list2.Count; l++)
		{
			BuildingInfo buildingInfo = list2[l];
			GameObject gameObject = UnityEngine.Object.Instantiate(this.StatsRow);
			gameObject.SetActive(true);
			gameObject.transform.parent = transform;
			gameObject.transform.localScale = Vector3.one;
			gameObject.transform.Find("Level").GetComponent<UILabel>().text = buildingInfo.Building_Lvl.ToString();
			// Values are collected with the same empty-id skipping as the header ids, so list3[m]
			// lines up with column m.
			List<double> list3 = new List<double>();
			if (buildingInfo.Benefit_ID_1.Length > 0)
			{
				list3.Add(buildingInfo.Benefit_Value_1);
			}
			if (buildingInfo.Benefit_ID_2.Length > 0)
			{
				list3.Add(buildingInfo.Benefit_Value_2);
			}
			if (buildingInfo.Benefit_ID_3.Length > 0)
			{
				list3.Add(buildingInfo.Benefit_Value_3);
			}
			for (int m = 0; m < 2; m++)
			{
				if (m < list.Count)
				{
					long key3 = 0L;
					DatabaseTools.UpdateData(list[m], ref key3);
					PropertyDefinition propertyDefinition2 = ConfigManager.inst.DB_Properties[key3];
					// The watchtower and the training buildings show a per-level localized text
					// instead of the numeric value. That text is left-aligned.
					if (this.buildingInfo.Type == "watchtower")
					{
						UILabel component = gameObject.transform.Find("Value_" + m).GetComponent<UILabel>();
						component.text = Utils.XLAT("watchtower_ability_level" + buildingInfo.Building_Lvl);
						component.alignment = NGUIText.Alignment.Left;
					}
					else if (this.IsTrainingBuilding())
					{
						UILabel component2 = gameObject.transform.Find("Value_" + m).GetComponent<UILabel>();
						component2.text = Utils.XLAT(this.buildingInfo.Type + "_effect_level" + buildingInfo.Building_Lvl);
						component2.alignment = NGUIText.Alignment.Left;
					}
					else
					{
						gameObject.transform.Find("Value_" + m).GetComponent<UILabel>().text = propertyDefinition2.ConvertToDisplayString(list3[m], false, true);
					}
				}
				else
				{
					gameObject.transform.Find("Value_" + m).GetComponent<UILabel>().text = string.Empty;
				}
			}
			// The highlight goes by row position, so row index 2 is lit when the current level is
			// 3.
			if (l + 1 == this.buildingInfo.Building_Lvl)
			{
				gameObject.transform.Find("CurrentItemBackGround").GetComponent<UISprite>().enabled = true;
			}
			else
			{
				gameObject.transform.Find("CurrentItemBackGround").GetComponent<UISprite>().enabled = false;
			}
		}
		// Rows were added after the table last laid out, so the table must reposition them.
		transform.GetComponent<UITable>().repositionNow = true;
	}

	/// <summary>
	/// These five types count as training buildings. Any other type falls to the numeric display
	/// unless it is the watchtower.
	/// </summary>
	private bool IsTrainingBuilding()
	{
		return this.buildingInfo.Type == "barracks" || this.buildingInfo.Type == "range" || this.buildingInfo.Type == "stables" || this.buildingInfo.Type == "workshop" || this.buildingInfo.Type == "fortress";
	}
}
