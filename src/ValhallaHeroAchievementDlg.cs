/*
 * Shows the alliance's achievements as a grid of slots copied from a template. OnOpen reads the
 * achievements from the local alliance-achievement store. If the store is empty, it asks the
 * server for alliance detail info and rebuilds the grid when the reply arrives. Every slot it
 * creates is kept in renderList so that OnClose can destroy them.
 */
using UI;
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;
using System.Collections;

public class ValhallaHeroAchievementDlg : Dialog
{
	private const string HERO_ACHIEVEMENT = "alliance_hero_hall_accomplishments_name";

	public UILabel title;
	public UIGrid grid;
	public UIScrollView scrollView;
	public GameObject achievementSlot;

	private List<DB.AllianceAchievementData> achievementDatas;
	private List<HeroAchievementSlotRender> renderList = new List<HeroAchievementSlotRender>();

	public override void OnOpen (UIControler.UIParameter orgParam)
	{
		InitData ();
		UpdateUI ();
	}

	void InitData ()
	{
		achievementDatas = DB.DBManager.inst.DB_AllianceAchievement.GetAchievementDatas ();
		// With an empty store, OnOpen's immediate UpdateUI has nothing to show. The callback
		// re-reads the store whatever ret is and builds the slots then.
		if (achievementDatas.Count == 0) {
			Hashtable postData = new Hashtable ();
			postData ["alliance_id"] = PlayerData.inst.allianceId;
			MessageHub.inst.GetPortByAction ("Alliance:getAllianceDetailInfo").SendRequest (postData, (bool ret, object data) => {
				achievementDatas.Clear ();
				achievementDatas = DB.DBManager.inst.DB_AllianceAchievement.GetAchievementDatas ();
				UpdateUI();
			}, true);
		}
	}

	void UpdateUI ()
	{
		title.text = ScriptLocalization.Get (HERO_ACHIEVEMENT, true);
		UpdateAchievements ();
	}

	private void UpdateAchievements ()
	{
		if (achievementDatas.Count > 0) {
			for (int i = 0; i < achievementDatas.Count; i++) {
				// Setting transform.parent directly keeps the world transform, so local position
				// and scale are reset to give every slot the same starting layout.
				GameObject go = GameObject.Instantiate (achievementSlot);
				go.transform.parent = grid.transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;
				go.SetActive (true);
				HeroAchievementSlotRender render = go.GetComponent<HeroAchievementSlotRender> ();
				render.FeedData (achievementDatas [i]);
				renderList.Add (render);
			}
			// The grid is repositioned once after all slots are added, and the scroll view then
			// goes back to its start.
			grid.repositionNow = true;
			scrollView.ResetPosition ();
		}
	}

	void ClearData ()
	{
		for (int i = 0; i < renderList.Count; i++) {
			// Destroy only takes effect at the end of the frame, so each slot is detached and
			// hidden first to drop it from the grid at once.
			renderList [i].transform.parent = null;
			renderList [i].gameObject.SetActive (false);
			GameObject.Destroy (renderList[i].gameObject);
		}
		renderList.Clear ();
	}

	public override void OnClose (UIControler.UIParameter orgParam)
	{
		ClearData ();
	}
}
