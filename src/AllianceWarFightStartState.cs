/*
 * Shows the fighting phase of the alliance war, with a countdown to its end and one row for each
 * matched group in allianceWarData.GroupDataList. Show subscribes to fortress and temple data
 * changes and builds the rows, and each row is wired to the selection, enter and back handlers.
 * Hide destroys the rows and removes both subscriptions. When a listed alliance's fortress or
 * temple data changes, its remaining ore is recomputed, stored back into the group data and pushed
 * to that alliance's row.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;
using I2.Loc;

public class AllianceWarFightStartState : AllianceWarBaseState
{
	const string GROUP_RESULT = "alliance_warfare_grouping_results_name";
    const string TELEPORT_DESCRIPTION = "alliance_warfare_choose_opponent_description";	
	const string TELEPORT_WARNING = "toast_alliance_warfare_return_inmotherland";
	const string VIEW_SCORE = "alliance_warfare_member_score_button";
	const string VIEW_MINE = "alliance_warfare_ore_distribution_button";

	public GameObject itemPrefab;
	public UITable table;
	public UILabel groupingResult;
	public UILabel tipsStart;
	public UILabel viewScoreBtn;
	public UILabel viewMineBtn;
	public UIViewport viewport;
	/// <summary>
	/// Rows are kept in the same order as GroupDataList, so index i refers to the same alliance in
	/// both lists; UpdateAllianceOreCount relies on this.
	/// </summary>
	List<GroupItemRender> renderList = new List<GroupItemRender>();
	/// <summary>
	/// The row that is currently highlighted, or null before the first selection.
	/// </summary>
	GroupItemRender currentSelected;

	public void Start()
	{
		viewport.sourceCamera = UIManager.inst.ui2DCamera;
	}

	public override void Show(bool requestData)
	{
		base.Show(false);

		//Update the alliance ore 
		DBManager.inst.DB_AllianceFortress.onDataChanged += OnFortressOreChanged;
		DBManager.inst.DB_AllianceTemple.onDataChanged += OnTempleOreChanged;
		// Each call adds one row per group, and only Hide removes them, so Show and Hide are
		// expected to alternate.
		RefreshGroupingDatas();

		viewMineBtn.text = Utils.XLAT(VIEW_MINE);
		viewScoreBtn.text = Utils.XLAT(VIEW_SCORE);
	}

	public override void UpdateUI()
	{
		instruction.text = Utils.XLAT(INSTRUCTION);
		// Remaining time in server-timestamp units; for example, an end of 5000 and a current time
		// of 4400 give 600 to format.
		long countDown = allianceWarData.FightEndTime - NetServerTime.inst.ServerTimestamp;
		Dictionary<string, string> para = new Dictionary<string, string>();
		para.Add("0", Utils.FormatTime(countDown, true, true, true));
		state.text = ScriptLocalization.GetWithPara("alliance_warfare_opened_status", para, true);
		groupingResult.text = Utils.XLAT(GROUP_RESULT);
		tipsStart.text = Utils.XLAT(TELEPORT_DESCRIPTION);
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
				go.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
				go.transform.localPosition = Vector3.zero;

				GroupItemRender render = go.GetComponent<GroupItemRender>();
				render.onSelectedHandler += OnSelectedHanlder;
				render.onEnterBtnClicked += OnEnterBtnPressed;
				render.onBackBtnClicked += OnBackBtnPressed;
				render.FeedData(allianceWarData.GroupDataList[i]);
				renderList.Add(render);
			}
		}
	}

	void OnSelectedHanlder(GroupItemRender render)
	{
		// The first selection only highlights the row; picking the row that is already selected
		// changes nothing.
		if (null == currentSelected)
		{
			currentSelected = render;
			currentSelected.Select = true;
			return;
		}

		if (currentSelected != render)
		{
			currentSelected.Select = false;
			currentSelected = render;			
			currentSelected.Select = true;
		}
	}

	void OnEnterBtnPressed(GroupItemRender render)
	{
		// On failure nothing happens; on success the player is moved to the location the server
		// returned.
		AllianceWarPayload.Instance.GetInvadePosition(PlayerData.inst.userData.uid, render.GroupData.alliance_id, (ret, location) =>
		{
			if (ret)
			{
				AllianceWarPayload.Instance.GotoTarget(location);
			}
		});
	}

	void OnBackBtnPressed(GroupItemRender render)
	{
		
		// The player is sent back only when IsForeigner holds; otherwise a warning toast is shown.
		if (AllianceWarPayload.Instance.IsForeigner())
		{
			AllianceWarPayload.Instance.GotoBack();
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT(TELEPORT_WARNING));
		}
	}

	void ClearData()
	{
		for (int i = 0; i < renderList.Count; i++)
		{
			// Detaching and deactivating first takes the row out of the table at once, because
			// Object.Destroy only takes effect at the end of the frame; handlers are removed so a
			// destroyed row cannot call back into this state.
			renderList[i].gameObject.transform.parent = null;
			renderList[i].gameObject.SetActive(false);
			renderList[i].onSelectedHandler -= OnSelectedHanlder;
			renderList[i].onEnterBtnClicked -= OnEnterBtnPressed;
			renderList[i].onBackBtnClicked -= OnBackBtnPressed;
			Object.Destroy(renderList[i].gameObject);
		}
		renderList.Clear();
	}

	public void OnViewMineBtnClicked()
	{
		UIManager.inst.OpenPopup("AllianceWar/AllianceWarOreDistributionPopup", null);
	}

	public void OnViewScoreBtnClicked()
	{
		var parameter = new AllianceRewardDistributionPopup.Parameter();
		parameter.roundData = ActivityManager.Intance.PeakednessBattle.CurrentRoundData;
		parameter.isWarRuning = true;
		UIManager.inst.OpenPopup("AllianceWar/AllianceRewardDistributionPopup", parameter);
	}

	/// <summary>
	/// Recomputes the remaining ore for each group entry whose alliance_id matches the given id and
	/// refreshes the row at the same index.
	/// </summary>
	void UpdateAllianceOreCount(long alliandID)
	{
		if (allianceWarData.GroupDataList != null)
		{
			for (int i = 0; i < allianceWarData.GroupDataList.Count; i++)
			{
				long allianceId = allianceWarData.GroupDataList[i].alliance_id;
				if (allianceId == alliandID)
				{
					long ore = AllianceBuildUtils.GetAllianceTotalLeftOreAmount(allianceId);
					allianceWarData.GroupDataList[i].ore = ore;
					renderList[i].FeedData(allianceWarData.GroupDataList[i]);
				}
			}
		}
	}

	void OnFortressOreChanged(AllianceFortressData data)
	{
		UpdateAllianceOreCount(data.allianceId);
	}

	void OnTempleOreChanged(AllianceTempleData data)
	{
		UpdateAllianceOreCount(data.allianceId);
	}

	public override void Hide()
	{
		base.Hide();
		ClearData();
		// Pairs with the subscriptions in Show, so a hidden state stops reacting to ore changes.
		DBManager.inst.DB_AllianceFortress.onDataChanged -= OnFortressOreChanged;
		DBManager.inst.DB_AllianceTemple.onDataChanged -= OnTempleOreChanged;

	}
}
