/*
 * Shows the preparation phase after grouping, with a countdown to FightStartTime and one read-only
 * row for each group in allianceWarData.GroupDataList. The layout matches the fighting state, but
 * rows get no handlers and ore changes are not followed, so rows show the group data as it was
 * when Show ran. Show builds the rows and Hide destroys them. The two buttons open the ore
 * distribution and reward distribution popups.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using I2.Loc;

public class AllianceWarPrepareState : AllianceWarBaseState
{
	const string GROUP_RESULT = "alliance_warfare_grouping_results_name";
	const string ASSIGNED_DESCRIPTION = "alliance_warfare_opponents_assigned_description";
	const string VIEW_SCORE = "alliance_warfare_member_score_button";
	const string VIEW_MINE = "alliance_warfare_ore_distribution_button";

	public GameObject itemPrefab;
	public UITable table;
	public UILabel groupingResult;
	public UILabel tipsStart;
	public UILabel viewScoreBtn;
	public UILabel viewMineBtn;
	public UIViewport viewport;

	List<GroupItemRender> dataList = new List<GroupItemRender>();

	public void Start()
	{
		viewport.sourceCamera = UIManager.inst.ui2DCamera;
	}

	public override void Show(bool requestData)
	{
		base.Show(false);
		// Rows are added on each call and removed only by Hide.
		RefreshGroupingDatas();

		viewMineBtn.text = Utils.XLAT(VIEW_MINE);
		viewScoreBtn.text = Utils.XLAT(VIEW_SCORE);
	}

	public override void UpdateUI()
	{
		instruction.text = Utils.XLAT(INSTRUCTION);
		// Counts down to the fight start; for example, a start of 8000 and a current time of 7000
		// give 1000.
		long countDown = allianceWarData.FightStartTime - NetServerTime.inst.ServerTimestamp;
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", Utils.FormatTime(countDown, true, true, true));
		state.text = ScriptLocalization.GetWithPara("alliance_warfare_preparing_status", para, true);
		groupingResult.text = Utils.XLAT(GROUP_RESULT);
		tipsStart.text = Utils.XLAT(ASSIGNED_DESCRIPTION);
	}

	void RefreshGroupingDatas()
	{
		if (allianceWarData.GroupDataList != null)
		{
			for (int i = 0; i < allianceWarData.GroupDataList.Count; i++)
			{
				GameObject go = Object.Instantiate(itemPrefab);
				go.SetActive(true);
				go.transform.parent = table.transform;
				// Rows are drawn at 90% size in x and y.
				go.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
				go.transform.localPosition = Vector3.zero;

				GroupItemRender render = go.GetComponent<GroupItemRender>();
				render.FeedData(allianceWarData.GroupDataList[i]);
				dataList.Add(render);
			}
		}
	}

	void ClearData()
	{
		for (int i = 0; i < dataList.Count; i++)
		{
			// Detached and hidden first, because Object.Destroy only takes effect at the end of
			// the frame.
			dataList[i].gameObject.transform.parent = null;
			dataList[i].gameObject.SetActive(false);
			Object.Destroy(dataList[i].gameObject);
		}
		dataList.Clear();
	}

	public void OnViewMineBtnClicked()
	{
		UIManager.inst.OpenPopup("AllianceWar/AllianceWarOreDistributionPopup", null);
	}

	public void OnViewScoreBtnClicked()
	{
		var parameter = new AllianceRewardDistributionPopup.Parameter();
		// The popup is given the current round of the PeakednessBattle activity and is told the
		// war is running.
		parameter.roundData = ActivityManager.Intance.PeakednessBattle.CurrentRoundData;
		parameter.isWarRuning = true;
		UIManager.inst.OpenPopup("AllianceWar/AllianceRewardDistributionPopup", parameter);
	}

	public override void Hide()
	{
		base.Hide();
		ClearData();
	}
}
