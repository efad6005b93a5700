/*
 * A popup that lists the dragon tendency skills and shows the details of the one selected. OnOpen
 * hides the template objects, subscribes to dragon data changes and calls UpdateUI, which builds
 * one toggle item per entry in DragonUtils.DRAGON_TENDENCY_SKILL_IDS and switches on the starting
 * one. Toggle changes and changes to the player's dragon go through UpdateCurrentSelect into
 * UpdateDetail. UpdateDetail fills the labels and rebuilds the per-level rows from config. OnClose
 * destroys the created objects and removes the data subscription, so each OnOpen must be matched
 * by an OnClose. The activate button sends the selected tendency to the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using System.Collections;
using DB;
using I2.Loc;

public class DragonTendencySkillsPopup : Popup
{	
	public class Parameter : Popup.PopupParameter
	{
		public DB.DragonData dragonData;
		/// <summary>
		/// A value of -1 selects the dragon's current tendency. Any other value is used directly as
		/// an index into m_ItemList, so it must lie within 0..4.
		/// </summary>
		public int startIndex = -1;
	}

	private Parameter m_Parameter;
	private List<DragonTendencySkillItemRenderer> m_ItemList = new List<DragonTendencySkillItemRenderer>();
	/// <summary>
	/// Stays -1 until UpdateCurrentSelect records a selection, and OnButtonActiveClicked does
	/// nothing while it is -1.
	/// </summary>
	private int m_SelectedIndex;

	public GameObject m_ItemPrefab;
	public UIGrid m_Grid;
	
	public UILabel m_SkillName1;
	public UILabel m_SkillName2;
	public UILabel m_SkillLevel;
	public UILabel m_SkillBonus;
	public UILabel m_SkillDescription;
	public UILabel m_RequirementType;
	public UILabel m_RequirementTypeTitle;
	public UILabel m_SkillRequirement;

	public GameObject m_ActivePanel;
	public GameObject m_NotActivePanel;

	public UIScrollView m_LevelScrollView;
	public UIGrid m_LevelGrid;

	/// <summary>
	/// These are row templates: OnOpen hides them and UpdateDetail clones one per skill level,
	/// picking odd, even or current and the variant with or without a requirement.
	/// </summary>
	public GameObject m_OddPrefab;
	public GameObject m_EvenPrefab;
	public GameObject m_CurrentPrefab;
	public GameObject m_OddWithoutRequirementPrefab;
	public GameObject m_EvenWithoutRequirementPrefab;
	public GameObject m_CurrentWithoutRequirementPrefab;
	private List<DragonTendencySkillLevelRenderer> m_LevelList = new List<DragonTendencySkillLevelRenderer>();
	
	public GameObject m_rootCanActive;
	public GameObject m_rootCannotActive;
	
	public GameObject m_rootRequirement;

	public GameObject _rootTitleWithRequirement;
	public GameObject _rootTitleWithoutRequirement;
	//-------------------------------------------------------------------------------

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);
		m_Parameter = orgParam as Parameter;

		m_SelectedIndex = -1;
		
		// The templates are hidden so that only the instantiated clones appear in the grids.
		m_OddPrefab.SetActive (false);
		m_EvenPrefab.SetActive (false);
		m_CurrentPrefab.SetActive (false);
		m_OddWithoutRequirementPrefab.SetActive (false);
		m_EvenWithoutRequirementPrefab.SetActive (false);
		m_CurrentWithoutRequirementPrefab.SetActive (false);

		m_ItemPrefab.SetActive (false);

		// OnClose removes this handler, so the popup stops reacting once it is closed.
		DBManager.inst.DB_Dragon.onDataChanged += OnDragonDataChanged;

		UpdateUI ();
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);

		ClearData ();
		ClearLevelList ();
		DBManager.inst.DB_Dragon.onDataChanged -= OnDragonDataChanged;
	}

	private void OnDragonDataChanged(long dragonId)
	{
		// Only a change to the record keyed by the player's own uid refreshes the detail panel.
		if(dragonId == PlayerData.inst.uid)
		{
			UpdateCurrentSelect();
		}
	}
	
	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(ID, null);
	}
		
	private void ClearData()
	{
		for (int i = 0; i < m_ItemList.Count; i++) {
			DragonTendencySkillItemRenderer item = m_ItemList [i];

			item.gameObject.SetActive (false);		
			// Destroy takes effect at the end of the frame, so the object is deactivated first to
			// hide it at once.
			UnityEngine.Object.Destroy(item.gameObject);
		}
		m_ItemList.Clear ();
	}

	private void UpdateUI()
	{
		ClearData ();
		
		// Items are created in the order of DRAGON_TENDENCY_SKILL_IDS, so an item's index matches
		// its id's position in that array.
		int count = DragonUtils.GetDragonTendencySkillCount ();
		for (int i = 0; i < count; ++i)
		{
			string skillId = DragonUtils.DRAGON_TENDENCY_SKILL_IDS[i];
			ConfigDragonTendencyBoostInfo boostConfig = ConfigManager.inst.DB_ConfigDragonTendencyBoost.Get(skillId);
			GameObject obj = UnityEngine.Object.Instantiate (m_ItemPrefab);

			obj.transform.parent = m_Grid.transform;
			obj.transform.localScale = Vector3.one;
			obj.SetActive (true);
			
			DragonTendencySkillItemRenderer renderer = obj.GetComponent<DragonTendencySkillItemRenderer> ();
			renderer.SetData(boostConfig, m_Parameter.dragonData);
			m_ItemList.Add (renderer);
		}
		
		m_Grid.Reposition();

		// For example, if the dragon's tendency maps to "light_1" the index is 3, unless
		// startIndex overrides it.
		int index = DragonUtils.GetDragonTendencySkillIDIndex(m_Parameter.dragonData);
		if(m_Parameter.startIndex != -1)
		{
			index = m_Parameter.startIndex;
		}
		// Switching on the first UIToggle of that item marks it as selected, and GetSelectedIndex
		// later finds it by scanning for the toggle that is on.
		UIToggle[] toggle = m_ItemList[index].GetComponentsInChildren<UIToggle>(true);
		if (toggle.Length > 0) {
			toggle [0].Set (true);
		}
	}
	
	private void UpdateDetail(ConfigDragonTendencyBoostInfo boostInfo)
	{
		// Every item is redrawn so that the list reflects the current selection and dragon state.
		foreach(DragonTendencySkillItemRenderer item in m_ItemList)
		{
			item.UpdateUI();
		}
		
		m_SkillName1.text = Utils.XLAT(boostInfo.localization);
		m_SkillName2.text = Utils.XLAT(boostInfo.localization);
		m_SkillDescription.text = Utils.XLAT(boostInfo.skill_description);
		DragonInfo dragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonInfoByLevel(m_Parameter.dragonData.Level);
		m_SkillLevel.text = string.Format("Lv.{0}", m_Parameter.dragonData.Level);
		float rate = boostInfo.display_value;
		// The bonus is shown as a percentage: for example, a tendency_skill_rate of 0.5 and a
		// display_value of 0.2 give 0.5 * 0.2 * 100 = 10, shown as "10%".
		m_SkillBonus.text = dragonInfo.tendency_skill_rate * rate * 100 + "%";

		string selectedTendencySkillID = DragonUtils.GetDragonTendencySkillID(m_Parameter.dragonData);
		// The active panel shows only when the selected item is the dragon's current tendency
		// skill.
		bool isActiveSkill = selectedTendencySkillID == boostInfo.ID;
		m_ActivePanel.SetActive(isActiveSkill);
		m_NotActivePanel.SetActive(!isActiveSkill);
		
		// IsFormationEnabled and GetFormationRequirement read PlayerData.inst.dragonData and not
		// m_Parameter.dragonData.
		bool showActiveBTN = DragonUtils.IsFormationEnabled(boostInfo.ID);
		m_rootCanActive.SetActive(showActiveBTN);
		m_rootCannotActive.SetActive(!showActiveBTN);
		
		int dark, light;
		DragonUtils.GetFormationRequirement(boostInfo.ID, out dark, out light);
		// At most one of dark and light is non-zero, so this picks whichever side applies. For
		// "dark_1" it is the dark minimum, compared against totalDarkPoint.
		int requirement = dark > 0 ? dark : light;
		long cost = dark > 0 ? m_Parameter.dragonData.Skill_cost.totalDarkPoint : m_Parameter.dragonData.Skill_cost.totalLightPoint;

		bool darkType = false;
		bool showRequirement = true;
		// Only the four dark and light ids show the requirement block. "normal" and any other id
		// hide it.
		if (boostInfo.ID == "dark_2" || boostInfo.ID == "dark_1")
		{
			darkType = true;
		} 
		else if (boostInfo.ID == "light_2" || boostInfo.ID == "light_1")
		{
			darkType = false;
		} 
		else 
		{
			showRequirement = false;
		}
		if(showRequirement)
		{
			m_RequirementType.text = darkType 
				? ScriptLocalization.Get("dragon_skill_assault_points_needed", true)
				: ScriptLocalization.Get("dragon_skill_guardian_points_needed", true);
			m_RequirementTypeTitle.text = darkType 
				? ScriptLocalization.Get("dragon_skill_required_assault_name", true)
				: ScriptLocalization.Get("dragon_skill_required_guardian_name", true);			
		}
		m_rootRequirement.SetActive(showRequirement);
		
		// The text reads as cost/requirement, for example 120/100. When the formation is not
		// enabled, the cost gets its own color tag.
		if(showActiveBTN)
		{
			m_SkillRequirement.text = string.Format("[B3B3B3FF]{0}/{1}[-]", cost, requirement);
		} 
		else 
		{
			m_SkillRequirement.text = string.Format("[FF0000FF]{0}[-][B3B3B3FF]/{1}[-]", cost, requirement);
		}
		
		//create level list
		ClearLevelList();

		//normal
		_rootTitleWithoutRequirement.SetActive(boostInfo.ID == "normal");
		// "normal" uses the title and row prefabs without a requirement column.
		_rootTitleWithRequirement.SetActive(boostInfo.ID != "normal");

		// This is the dragon's current tendency skill level, and its row uses the "current"
		// prefab.
		int nLevel = dragonInfo.tendency_skill_level;

		for (int indLevel = 0, indLevelCount = ConfigManager.inst.DB_ConfigDragon.GetDragonTendencySkillLevelCount(); indLevel < indLevelCount; indLevel++)
		{
			int curCheckTendencySkillLevel = indLevel + 1;
			GameObject go = null;
			// Row choice, traced for nLevel 3 with five levels: indexes 0 and 4 are even, 1 and 3
			// are odd, and index 2 (level 3) is current.
			if (nLevel == curCheckTendencySkillLevel)
			{
				go = UnityEngine.Object.Instantiate(boostInfo.ID == "normal" ? m_CurrentWithoutRequirementPrefab : m_CurrentPrefab);
			}
			else if ((indLevel & 1) == 0)
			{
				go = UnityEngine.Object.Instantiate(boostInfo.ID == "normal" ? m_EvenWithoutRequirementPrefab : m_EvenPrefab);
			}
			else
			{
				go = UnityEngine.Object.Instantiate(boostInfo.ID == "normal" ? m_OddWithoutRequirementPrefab : m_OddPrefab);
			}
			if(go == null)
			{
				continue;
			}

			go.transform.parent = m_LevelGrid.transform;
			go.transform.localScale = Vector3.one;
			go.SetActive (true);

			// Each row takes the dragon level that unlocks this skill level, then computes that
			// level's requirement and rate.
			DragonInfo curCheckDragonInfo = ConfigManager.inst.DB_ConfigDragon.GetDragonTendencySkillUnlockLevel(curCheckTendencySkillLevel);
			DragonTendencySkillLevelRenderer renderer = go.GetComponent<DragonTendencySkillLevelRenderer> ();
			DragonUtils.GetFormationRequirement(boostInfo.ID, curCheckDragonInfo.level, out dark, out light);
			// Unlike m_SkillBonus, the rate here is passed as a fraction, not multiplied by 100.
			renderer.SetData(curCheckDragonInfo.level, dark > 0 ? dark : light, curCheckDragonInfo.tendency_skill_rate * rate);
			m_LevelList.Add (renderer);
		}
		
		// The grid is repositioned once, after every row is added, and then the scroll view is
		// moved back to its start.
		m_LevelGrid.Reposition();
		m_LevelScrollView.ResetPosition();
	}
	
	private void ClearLevelList()
	{
		for (int i = 0; i < m_LevelList.Count; i++) {
			DragonTendencySkillLevelRenderer level = m_LevelList [i];
			
			level.gameObject.SetActive (false);
			// The row is detached from the grid before its deferred Destroy, so the next
			// Reposition no longer counts it as a child.
			level.transform.parent = null;

			UnityEngine.Object.Destroy(level.gameObject);
		}
		m_LevelList.Clear ();
	}

	public void OnToggleChanged()
	{
		UpdateCurrentSelect ();
	}
	
	protected void UpdateCurrentSelect ()
	{
		int index = GetSelectedIndex ();
		if (index != -1) {
			m_SelectedIndex = index;
			UpdateDetail (m_ItemList[m_SelectedIndex].tendencyBoost);
		}
	}
	
	private int GetSelectedIndex ()
	{
		for (int i = 0; i < m_ItemList.Count; i++) {
			UIToggle[] toggle = m_ItemList[i].GetComponentsInChildren<UIToggle>(true);
			if (toggle.Length > 0 && toggle [0].value) {
				return i;
			}
		}
		// When no toggle is on, this falls back to index 2, the "normal" entry.
		return 2;//normal
	}
	
	public void OnButtonActiveClicked()
	{
		// This guards against a click arriving before a selection exists, or after the item list
		// is cleared.
		if (m_SelectedIndex != -1 && m_SelectedIndex < m_ItemList.Count) {
			
			ConfigDragonTendencyBoostInfo info = m_ItemList[m_SelectedIndex].tendencyBoost;
			if (info != null) {
				Hashtable postData = new Hashtable ();
				// The server receives the Tendency enum's integer value. For example, "dark_1"
				// maps to swift.
				postData["tendency"]=((int)DragonUtils.GetTendency(info.ID));
				RequestManager.inst.SendRequest ("Dragon:changeTendency", postData, null, true);
			}
		}
	}
}
