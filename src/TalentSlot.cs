/*
 * Shows one node of a talent tree: its icon, name, tier numeral and level. Assigning talentTreeId
 * drives all of this. It looks up the max-level and current-level talent rows, reloads the icon
 * only when the id changes, picks frames and labels by the max row's tier, and greys or colours
 * the node by whether its requirements are complete. It then writes the level as "current/max".
 * Clicks report the id through onTalentSlotClick.
 */
using UnityEngine;
using System;

public class TalentSlot : MonoBehaviour
{
	/// <summary>
	/// CL_enable and CL_disable colour the two level labels depending on whether the tree
	/// requirements are complete.
	/// </summary>
	[System.Serializable]
	public class Panel
	{
		public Color CL_enable;
		public Color CL_disable;
		public UITexture icon;
		public UILabel talentName;
		public UILabel talentAdvanceName;
		public Transform talentFrame;
		public Transform talentAdvanceFrame;
		public Transform talentLevelContainer;
		public UILabel talentLevel;
		public Transform talentAdvanceLevelContainer;
		public UILabel telentAdvanceLevel;
		public UIDragScrollView dragScrollView;
	}

	public Action<long> onTalentSlotClick;

	private long _talentTreeId = 0;

	[SerializeField]
	public Panel panel;

	/// <summary>
	/// Write-only toggles; the talentTreeId setter turns the title back on, and the level too unless the tier is -1.
	/// </summary>
	public bool hideTitle
	{
		set
		{
			panel.talentName.gameObject.SetActive(!value);
			panel.talentAdvanceName.gameObject.SetActive(!value);
		}
	}

	public bool hideLevel
	{
		set
		{
			panel.talentLevelContainer.gameObject.SetActive(!value);
		}
	}

	public long talentTreeId
	{
		get
		{
			return _talentTreeId;
		}
		set
		{
			// An id of zero is ignored, leaving the previous id and display unchanged.
			if(value == 0)
				return;

			PlayerTalentInfo maxTalentInfo = ConfigManager.inst.DB_PlayerTalent.GetMaxLevelTalentByTalentTreeId(value);
			PlayerTalentInfo currentTalentInfo = ConfigManager.inst.DB_PlayerTalent.GetCurrentLevelTalentByTalentTreeId(value);
			// The comparison happens before _talentTreeId is overwritten, so reassigning the same
			// id on a refresh skips reloading the texture.
			if(_talentTreeId!=value)
			{
				BuilderFactory.Instance.HandyBuild(panel.icon, maxTalentInfo.imagePath, null, true, false, string.Empty);
			}
			_talentTreeId = value;
			switch(maxTalentInfo.tier)
			{
			case -1:
				panel.talentAdvanceLevelContainer.gameObject.SetActive(false);
				panel.talentLevelContainer.gameObject.SetActive(false);
				panel.talentFrame.gameObject.SetActive(false);
				panel.talentAdvanceFrame.gameObject.SetActive(true);
				panel.talentAdvanceName.text = maxTalentInfo.Loc_name;
				break;
			case 0:
				panel.talentAdvanceLevelContainer.gameObject.SetActive(false);
				panel.talentLevelContainer.gameObject.SetActive(true);
				panel.talentFrame.gameObject.SetActive(true);
				panel.talentAdvanceFrame.gameObject.SetActive(false);
				panel.talentName.text = maxTalentInfo.Loc_name;
				break;
			case 1:
				panel.talentAdvanceLevelContainer.gameObject.SetActive(true);
				panel.talentLevelContainer.gameObject.SetActive(true);
				panel.telentAdvanceLevel.text = "I";
				panel.talentFrame.gameObject.SetActive(true);
				panel.talentAdvanceFrame.gameObject.SetActive(false);
				panel.talentName.text = maxTalentInfo.Loc_name;
				break;
			case 2:
				panel.talentAdvanceLevelContainer.gameObject.SetActive(true);
				panel.talentLevelContainer.gameObject.SetActive(true);
				panel.telentAdvanceLevel.text = "II";
				panel.talentFrame.gameObject.SetActive(true);
				panel.talentAdvanceFrame.gameObject.SetActive(false);
				panel.talentName.text = maxTalentInfo.Loc_name;
				break;
			case 3:
				panel.talentAdvanceLevelContainer.gameObject.SetActive(true);
				panel.talentLevelContainer.gameObject.SetActive(true);
				panel.telentAdvanceLevel.text = "III";
				panel.talentFrame.gameObject.SetActive(true);
				panel.talentAdvanceFrame.gameObject.SetActive(false);
				panel.talentName.text = maxTalentInfo.Loc_name;
				break;
			
			}

			// Checked after _talentTreeId is updated, so it tests the new id.
			if(ConfigManager.inst.DB_PlayerTalent.IsTalentTreeRequirementsComplete(_talentTreeId))
			{
				GreyUtility.Normal(panel.icon.gameObject);
				panel.talentLevel.color = panel.CL_enable;
				panel.telentAdvanceLevel.color = panel.CL_enable;
			}
			else
			{
				GreyUtility.Grey(panel.icon.gameObject);
				panel.talentLevel.color = panel.CL_disable;
				panel.telentAdvanceLevel.color = panel.CL_disable;
			}

			// A null current row means the talent is not yet learned. For example, a max level of
			// 5 shows "0/5", and a learned level 3 shows "3/5".
			if(currentTalentInfo == null)
			{
				panel.talentLevel.text = string.Format("{0}/{1}",0,maxTalentInfo.maxLevel);
			}
			else
			{
				panel.talentLevel.text =string.Format("{0}/{1}",currentTalentInfo.level,maxTalentInfo.maxLevel);
			}
			hideTitle = false;
			// For tier -1 this repeats the hide done in the switch. For any other tier it turns
			// the level container back on.
			hideLevel = maxTalentInfo.tier == -1;
		}
	}

	public void OnSlotClick()
	{
		if(onTalentSlotClick!=null)
			onTalentSlotClick(_talentTreeId);
	}

	 /// <summary>
	 /// Expects a BoxCollider on the icon's object; GetComponent returns null otherwise, and the
	 /// access then throws.
	 /// </summary>
	 public void ToggleBoxcollider(bool enable)
    {
		panel.icon.GetComponent<BoxCollider> ().enabled = enable;
    }
}
