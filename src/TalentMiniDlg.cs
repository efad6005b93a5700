/*
 * Runs a scrolling strip of active talent skill slots. Init clones the template once per
 * configured slot and routes their clicks to the detail dialog. Show fills the slots: skills whose
 * talent is in the current skill group come first, then the rest. Reset binds fields from child
 * paths and resets the template and the detail dialog too.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using DB;

public class TalentMiniDlg : MonoBehaviour
{
	[Serializable]
	protected class Panel
	{
		public UIViewport viewPort;
		public TalentMiniSlot miniSlotOrg;
		public UIWidget slotWidget;
		public UIScrollView scrollView;
		public TalentMiniDetailDlg detailDlg;
		public List<TalentMiniSlot> slots = new List<TalentMiniSlot>();
	}

	[SerializeField]
	private Panel panel;

	public void Init()
	{
		int slotCount = ConfigManager.inst.DB_HeroTalentActive.slotCount;
		panel.slots.Clear();
		for (int i = 0; i < slotCount; ++i)
		{
			GameObject slotObj = NGUITools.AddChild(panel.scrollView.gameObject, panel.miniSlotOrg.gameObject);
			slotObj.name = string.Format("slot_{0}", 100 + i);
			// Slots are spaced by their width plus 10: a width of 100 gives x = 0, 110, 220.
			slotObj.transform.localPosition = new Vector3((panel.slotWidget.width + 10) * i, 0, 0);
			slotObj.SetActive(true);

			TalentMiniSlot slotScript = slotObj.GetComponent<TalentMiniSlot>();
			slotScript.onSkillClick = OnSlotClick;

			panel.slots.Add(slotScript);
		}
		panel.scrollView.ResetPosition();
		// Init leaves the strip hidden until Show is called.
		Hide();
	}
	
	public void Show()
	{
		gameObject.SetActive(true);
		panel.scrollView.ResetPosition();
		// The detail dialog closes each time the strip is shown.
		panel.detailDlg.Close();
		if (panel.viewPort.sourceCamera == null)
		{
			panel.viewPort.sourceCamera = UIManager.inst.ui2DCamera;
		}

		// activeSlot runs on through both loops. Each config index matches exactly one of the two
		// conditions, so together they fill all slotCount slots.
		int activeSlot = 0;
		for (int i = 0; i < ConfigManager.inst.DB_HeroTalentActive.slotCount; ++i)
		{
			// Config slot indices start at 1.
			var skillData = ConfigManager.inst.DB_HeroTalentActive.GetSkillBySlotIndex(i + 1);
			var talentdata=DBManager.inst.DB_Talent.Get(skillData.skillId);
			if(talentdata != null && talentdata.InCurrentGroup(PlayerData.inst.heroData.skillGroupId))
				panel.slots[activeSlot++].Setup(skillData.internalId);
		}
		for (int i = 0; i < ConfigManager.inst.DB_HeroTalentActive.slotCount; ++i)
		{
			var skillData = ConfigManager.inst.DB_HeroTalentActive.GetSkillBySlotIndex(i + 1);
			var talentdata=DBManager.inst.DB_Talent.Get(skillData.skillId);
			// The exact complement of the first loop's test: the talent isn't owned or isn't in
			// the current group.
			if(talentdata == null ||(talentdata != null && !talentdata.InCurrentGroup(PlayerData.inst.heroData.skillGroupId)))
				panel.slots[activeSlot++].Setup(skillData.internalId);
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void OnSlotClick(long skillInternalId)
	{
		panel.detailDlg.Open(skillInternalId);
	}

	public void Reset()
	{
		var go = transform.Find("BottomList/SkillSlotOrg").gameObject;
		panel.miniSlotOrg = go.GetComponent<TalentMiniSlot>();
		panel.slotWidget = go.GetComponent<UIWidget>();
		// The template is reset and hidden, so only the clones made by Init are seen.
		panel.miniSlotOrg.Reset();
		panel.miniSlotOrg.gameObject.SetActive(false);

		go = transform.Find("BottomList/svCamera").gameObject;
		panel.viewPort = go.GetComponent<UIViewport>();
		go = transform.Find("BottomList/Slots").gameObject;
		panel.scrollView = go.GetComponent<UIScrollView>();

		go = transform.Find("SkillDetail").gameObject;
		panel.detailDlg = go.GetComponent<TalentMiniDetailDlg>();
		panel.detailDlg.Reset();
	}
}
