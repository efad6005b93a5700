/*
 * Runs the alliance main dialog: three tab pages (overview, members, manage), a badge for pending
 * applications, and buttons that open other alliance screens or send requests. OnOpen hides every
 * page, selects the requested tab and subscribes to alliance server pushes and march, rally and
 * invite-apply data events. OnClose hides the pages and removes exactly the same handlers. Most
 * events go through RefreshInfo, which updates the overview and manage pages. Leave, disband and a
 * successful leave or disband request close the dialog through UIManager.
 */
using System;
using DB;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class AllianceDlg : Dialog
{
	/// <summary>
	/// Passed to OnOpen; when it is absent or of another type, tab 0 is opened.
	/// </summary>
	public class Parameter : Dialog.DialogParameter
	{
		/// <summary>
		/// Index into mTabs; it is not range-checked before use.
		/// </summary>
		public int selectedIndex;
	}

	public AllianceOverviewPage mOverviewRoot;
	public AllianceMemberPage mMemberRoot;
	public AllianceManagePage mManageRoot;
	public UIToggle[] mTabs;
	public GameObject m_Badge;

	/// <summary>
	/// Index of the page now shown, or -1 for none. OnOpen resets it so the following OnTabSelected
	/// call can show a page.
	/// </summary>
	int m_SelectedIndex = -1;

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);

		Parameter p = orgParam as Parameter;

		mOverviewRoot.HidePage ();
		mMemberRoot.HidePage ();
		mManageRoot.HidePage ();

		m_Badge.SetActive (false);

		m_SelectedIndex = -1;

		// With a Parameter whose selectedIndex is 2, the third toggle is switched on.
		// OnTabSelected then reads it back through GetSelectedIndex and shows the manage page.
		mTabs [p != null ? p.selectedIndex : 0].Set (true);
		OnTabSelected();
		// Subscribing after the first page is shown keeps pushes from refreshing pages before a
		// tab is chosen.
		RegisterListener ();
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);

		mOverviewRoot.HidePage ();
		mMemberRoot.HidePage ();
		mManageRoot.HidePage ();

		// Must remove every handler that RegisterListener added, so that no push reaches this
		// dialog after it is closed.
		UnregisterListener ();
	}

	/// <summary>
	/// Member changes, rank and highlord changes, level-ups and help traffic all funnel into
	/// OnServerPushUpdate. Leave and disband have their own handlers because they may close the
	/// dialog.
	/// </summary>
	void RegisterListener()
	{
		AllianceManager.Instance.onPushJoin += OnServerPushUpdate;
		AllianceManager.Instance.onPushLeave += OnServerPushLeave;
		AllianceManager.Instance.onPushDisban += OnServerDisband;
		AllianceManager.Instance.onPushSetRank += OnServerPushUpdate;
		AllianceManager.Instance.onPushModify += OnServerPushUpdate;
		AllianceManager.Instance.onPushTransferHighlord += OnServerPushUpdate;
		AllianceManager.Instance.onPushLevelUpgrade += OnServerPushUpdate;
		AllianceManager.Instance.onPushHelpRequest += OnServerPushUpdate;
		AllianceManager.Instance.onPushHelpResponse += OnServerPushUpdate;
		AllianceManager.Instance.onPushHelpComplete += OnServerPushUpdate;
		AllianceManager.Instance.onPushEmpowerTempHighlord += OnServerPushUpdate;
		AllianceManager.Instance.onPushRevokeTempHighlord += OnServerPushUpdate;
		AllianceManager.Instance.onPushTempHighlordTimeup += OnServerPushUpdate;

		DBManager.inst.DB_March.onDataCreate += OnWarCreate;
		DBManager.inst.DB_March.onDataRemoved += OnWarRemoved;
		DBManager.inst.DB_March.onDataUpdate += OnWarUpdated;
		DBManager.inst.DB_Rally.onRallyDataCreated += OnWarCreate;
		DBManager.inst.DB_Rally.onRallyDataRemoved += OnWarRemoved;
		DBManager.inst.DB_AllianceInviteApply.onDataChanged += OnInviteApplyChanged;
		// A removed invite or application recomputes the badge whatever alliance it belonged to.
		// Changes only do so for the player's own alliance; see OnInviteApplyChanged.
		DBManager.inst.DB_AllianceInviteApply.onDataRemoved += UpdateBadge;
	}

	void UnregisterListener()
	{
		AllianceManager.Instance.onPushJoin -= OnServerPushUpdate;
		AllianceManager.Instance.onPushLeave -= OnServerPushLeave;
		AllianceManager.Instance.onPushDisban -= OnServerDisband;
		AllianceManager.Instance.onPushSetRank -= OnServerPushUpdate;
		AllianceManager.Instance.onPushModify -= OnServerPushUpdate;
		AllianceManager.Instance.onPushTransferHighlord -= OnServerPushUpdate;
		AllianceManager.Instance.onPushLevelUpgrade -= OnServerPushUpdate;
		AllianceManager.Instance.onPushHelpRequest -= OnServerPushUpdate;
		AllianceManager.Instance.onPushHelpResponse -= OnServerPushUpdate;
		AllianceManager.Instance.onPushHelpComplete -= OnServerPushUpdate;
		AllianceManager.Instance.onPushEmpowerTempHighlord -= OnServerPushUpdate;
		AllianceManager.Instance.onPushRevokeTempHighlord -= OnServerPushUpdate;
		AllianceManager.Instance.onPushTempHighlordTimeup -= OnServerPushUpdate;

		DBManager.inst.DB_March.onDataCreate -= OnWarCreate;
		DBManager.inst.DB_March.onDataRemoved -= OnWarRemoved;
		DBManager.inst.DB_March.onDataUpdate -= OnWarUpdated;
		DBManager.inst.DB_Rally.onRallyDataCreated -= OnWarCreate;
		DBManager.inst.DB_Rally.onRallyDataRemoved -= OnWarRemoved;
		DBManager.inst.DB_AllianceInviteApply.onDataChanged -= OnInviteApplyChanged;
		DBManager.inst.DB_AllianceInviteApply.onDataRemoved -= UpdateBadge;
	}

	void OnWarCreate(long id)
	{
		RefreshInfo();
	}

	void OnWarUpdated(long id)
	{
		RefreshInfo();
	}

	void OnWarRemoved()
	{
		RefreshInfo();
	}

	void OnInviteApplyChanged(long uid, long allianceId)
	{
		// Ignores invite or application changes that belong to other alliances.
		if(allianceId == PlayerData.inst.allianceId)
		{
			UpdateBadge();
		}
	}

	void OnServerPushUpdate(object data)
	{
		RefreshInfo();
	}

	/// <summary>
	/// The badge shows only for a member whose title value is at least 4 and whose alliance has a
	/// pending application. For anyone else, or when the player is not found among the members, it
	/// is hidden.
	/// </summary>
	void UpdateBadge()
	{
		AllianceMemberData member = PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid);

		if (member != null && member.title >= 4)
		{
			bool applied = DBManager.inst.DB_AllianceInviteApply.IsApplied(PlayerData.inst.allianceId);
			m_Badge.SetActive(applied);
		}
		else
		{
			m_Badge.SetActive(false);
		}
	}

	void OnServerPushLeave(object data)
	{
		// Unity's bool conversion is false once this object has been destroyed, so a push arriving
		// after destruction does nothing.
		if (gameObject)
		{
			// An alliance id of 0 after a leave push means the player left, so the dialog closes.
			// Otherwise another member left and the pages are refreshed.
			if (PlayerData.inst.allianceId == 0)
			{
				OnDlgClosePressed();
			}
			else
			{
				RefreshInfo();
			}
		}
	}

	void OnServerDisband(object data)
	{
		OnDlgClosePressed();
	}

	/// <summary>
	/// Returns the first toggle whose value is on, or -1 when none is on.
	/// </summary>
	int GetSelectedIndex()
	{
		for (int i = 0; i < mTabs.Length; ++i)
		{
			if(mTabs[i].value)
			{
				return i;
			}
		}

		return -1;
	}

	#region UI callback
	public void OnTabSelected()
	{
		int selIdx = GetSelectedIndex();

		// Toggle callbacks can fire for the tab being switched off as well. Skipping an unchanged
		// index keeps the shown page from being reloaded.
		if(selIdx == m_SelectedIndex)
			return;
		
		switch(selIdx)
		{
		case 0:	
			// The overview page receives UpdateBadge as its show callback, which is how the badge
			// first gets a value after OnOpen hides it.
			mOverviewRoot.ShowPage(UpdateBadge);
			mMemberRoot.HidePage();
			mManageRoot.HidePage();
			break;
		case 1:		
			mOverviewRoot.HidePage();
			mMemberRoot.ShowPage();
			mManageRoot.HidePage();
			break;
		case 2:		
			mOverviewRoot.HidePage();
			mMemberRoot.HidePage();
			mManageRoot.ShowPage();
			break;
		}

		// Also stored for -1 or other indices that match no case, where no page changes.
		m_SelectedIndex = selIdx;
	}

	public void OnDlgClosePressed()
	{
		UIManager.inst.CloseDlg ();
	}	

	public void OnDisbandBtnPressed()
	{
		MessageBoxWith2Buttons.Parameter msgBoxParam = new MessageBoxWith2Buttons.Parameter();
		msgBoxParam.title = ScriptLocalization.Get("alliance_disband_alliance_title", true);
		msgBoxParam.content = ScriptLocalization.Get("alliance_disband_alliance_description", true);
		msgBoxParam.yes = ScriptLocalization.Get("id_uppercase_yes", true);
		msgBoxParam.no = ScriptLocalization.Get("id_uppercase_no", true);
		msgBoxParam.yesCallback = OnDisbanConfirm;
		msgBoxParam.noCallback = null;
		
		UIManager.inst.OpenPopup("MessageBoxWith2Buttons", msgBoxParam);
	}

	void OnDisbanConfirm()
	{
		// Read before the request so the toast still has the name while the callback runs.
		string allianceName = PlayerData.inst.allianceData.allianceName;

		AllianceManager.Instance.DisbanAlliance (PlayerData.inst.allianceId, 
			(ret, data) => 
		{
			// On failure nothing happens and the dialog stays open.
			if(ret)
			{
				Dictionary<string, string> para = new Dictionary<string, string>();
				para.Add("Alliance_Name", allianceName);
				ToastData toastData = ConfigManager.inst.DB_Toast.GetData("toast_alliance_disband");
				ToastManager.Instance.AddToast("BASIC_TOAST", new ToastArgs(toastData, para));
				OnDlgClosePressed();
			}
		});
	}

	public void OnDonationPressed()
	{
		UIManager.inst.OpenDlg("Alliance/AllianceTechDlg",
					                        null, 
					                        true, true, true);
	}

	public void OnCityPressed()
	{
		UIManager.inst.OpenDlg("Alliance/AllianceCityDlg",
														null,
														true, true, true);
	}

	public void OnMainShopBtnPressed()
	{
		UIManager.inst.OpenDlg("Alliance/AllianceStore",
						null,
						true, true, true);
	}

	public void OnValhallaStorePressed()
	{
		ValhallaPayload.Instance.OpenValhallaFunction("Valhalla/ValhallaStoreDlg", null);
	}

	public void OnMailPressed()
	{
		Hashtable ht = new Hashtable ();
		ht ["alliance_id"] = PlayerData.inst.allianceId;

		// Member info is fetched from the server first so the recipient list comes from fresh
		// alliance data. The callback does not check ret.
		MessageHub.inst.GetPortByAction ("Alliance:getAllianceMemberInfo").SendRequest (ht, (bool ret, object data) => 
		{
			List<string> toList = new List<string> ();

			AllianceData ally =DBManager.inst.DB_Alliance.Get (PlayerData.inst.allianceId);

			var enumerator = ally.members.datas.GetEnumerator ();

			while (enumerator.MoveNext ()) 
			{
				var pair = enumerator.Current;

				UserData user= DBManager.inst.DB_User.Get (pair.Value.uid);

				// Leaves out the sender, members with no user record and members whose status is
				// -1.
				if(user != null && user.uid !=  PlayerData.inst.uid)
				{
				    if (pair.Value.status != -1)
				    {
						toList.Add (user.userName);
				    }
				}
				
			}

			PlayerData.inst.mail.SendAllianceMail (PlayerData.inst.allianceId, toList); 
		}, true);
	}

	public void OnBoardPressed()
	{
		AllianceBoardDialog.Parameter param = new AllianceBoardDialog.Parameter();
		param.allianceData = PlayerData.inst.allianceData;

		UIManager.inst.OpenDlg("Alliance/AllianceBoardDialog", param, true, true, true);
	}

	public void OnMainHelpBtnPressed()
	{
		UIManager.inst.OpenDlg("Alliance/AllianceHelpRequestsDlg", new AllianceHelpRequestDlg.Parameter(){showBack = true}, true, true, true);
	}

	public void OnMainReinforcementsBtnPressed()
	{
		UIManager.inst.OpenDlg("EmbassyDlg", null, true, true, true);
	}

	public void OnMainWarRallyBtnPressed()
	{
		// As the war's event entry: the war's info is loaded, then the dialog shows its state.
		new AllianceWarActivityUIData { Data = ActivityManager.Intance.allianceWar }.DisplayActivityDetail();
	}

	public void OnValhallaBtnPressed()
	{
		// When Valhalla cannot be opened, a toast is shown instead.
		if(ValhallaPayload.Instance.CanOpenValhalla())
		{
			ValhallaPayload.Instance.OpenValhallaMainUI();
		}
		else
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_hero_hall_not_there"));
		}
	}

	public void OnSummaryJoinAllianceBtnPressed()
	{
		OnComingSoon ();
	}

	public void OnViewAlliancePressed ()
	{
		AllianceJoinAndApplyDialog.Parameter param = new AllianceJoinAndApplyDialog.Parameter ();
		param.allianceData = PlayerData.inst.allianceData;
		param.justView = true;
		UIManager.inst.OpenDlg("Alliance/AllianceJoinAndApplyDialog", param, true, true, true);
	}
	#endregion
	/// <summary>
	/// Updates only the overview and manage pages; the member page is not refreshed here. Any
	/// exception from either update is caught and discarded, so a push handler never throws out of
	/// this dialog.
	/// </summary>
	void RefreshInfo()
	{
		try
		{
			mOverviewRoot.UpdatePage ();
			mManageRoot.UpdatePage();

		}catch
		{
			
		}

	}

	#region UI callback
	public void OnComingSoon()
	{
		Utils.PopUpCommingSoon ();
	}

	public void OnInviteBtnPressed()
	{
		UIManager.inst.OpenDlg ("Alliance/AllianceInviteDialog", null, true, true, true);
	}

	public void OnLeaveAllianceBtnPressed()
	{
		// The player cannot leave while any of the checks in this method holds, and each shows the
		// same toast for 3 seconds. The first check is for alliance troops (HasAcTroop with 0);
		// the second is for a march to the wonder.
		if(AllianceBuildUtils.HasAcTroop(0))
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_quit_alliance"), null, 3, true);

			return;
		}

		if(GameEngine.Instance.marchSystem.HasMarchToWonder())
		{
			UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_warfare_quit_alliance"), null, 3, true);
			
			return;
		}

		// A player who has joined the current alliance war must confirm through the war's quit
		// prompt before leaving.
		if(AllianceWarPayload.Instance.IsAllianceCurrentJoined())
		{
			AllianceWarPayload.Instance.ShowAllianceQuitConfirm(1, null, () =>
			{
				LeaveAlliance();
			});
		}
		else
		{
			LeaveAlliance();
		}
	}

	void LeaveAlliance()
	{
		AllianceData al = DBManager.inst.DB_Alliance.Get (PlayerData.inst.allianceId);

		// The alliance creator is refused with a toast and no leave dialog opens.
		if (al.creatorId == PlayerData.inst.uid)
		{
			string errorMessage = ScriptLocalization.Get("toast_alliance_leader_cannot_leave", true);
			UIManager.inst.toast.Show(errorMessage);
			return;
		}

		// The leave dialog is not opened through UIManager. Its prefab is instantiated directly
		// under the UI root, and the result callback destroys it.
		var prefab = AssetManager.Instance.HandyLoad("Prefab/UI/Dialogs/Alliance/AllianceLeaveDlg", null) as GameObject;
		var dlg = NGUITools.AddChild(GameObject.Find("/UIManager/UI Root"), prefab).GetComponent<LeaveAllianceDlg>();
		dlg.Show(al, (leftAlliance) => {
			UnityEngine.Object.Destroy(dlg.gameObject);
			// The alliance dialog closes only when the player actually left.
			if (leftAlliance)
			{
				OnDlgClosePressed();
			}
		});
	}

	public void OnBlockListBtnPressed()
	{
		UIManager.inst.OpenDlg ("Alliance/AllianceBlockingDlg", null, true, true, true);
	}

	public void OnEditNameBtnPressed ()
	{
		UIManager.inst.OpenDlg ("Alliance/AllianceCustomizeDialog", null, true, true, true);
	}

	public void OnViewRanksBtnPressed ()
	{
		UIManager.inst.OpenPopup ("Alliance/AllianceRankPrivilegePopup");
	}

	public void OnDiplomacyBtnPressed()
	{
		UIManager.inst.OpenDlg("Alliance/AllianceDiplomacyDlg", null, true, true, true);
	}

	public void OnTransferLeadershipBtnPressed ()
	{
		Hashtable ht = new Hashtable ();
		ht ["alliance_id"] = PlayerData.inst.allianceId;
		// Member info is refreshed first; the transfer dialog opens whatever the request result.
		MessageHub.inst.GetPortByAction ("Alliance:getAllianceMemberInfo").SendRequest (ht, (bool ret, object data) => 
		{
			UIManager.inst.OpenDlg("Alliance/AllianceTransferLeadershipDlg", null, true, true, true);
		}, true);
	}

	public void OnDonateRanking()
	{
		UIManager.inst.OpenPopup ("AllianceTech/AllianceTechDonateRankPop");
	}

	public void OnUsurpBtnPressed ()
	{
		MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
		param.yesCallback = OnUsurpConfirm;
		param.noCallback = null;

		AllianceUsurpPopup dlg = UIManager.inst.OpenPopup("Alliance/AllianceUsurpPopup", param) as AllianceUsurpPopup;	

		// Shows the same 1000-gold price that OnUsurpConfirm checks.
		Utils.SetPriceToLabel(dlg.goldLabel, 1000);
	}

	void OnUsurpConfirm()
	{
		int goldCost = 1000;

		// With too little gold, the click is traced and the not-enough-gold tip is shown instead
		// of sending the request.
		if (PlayerData.inst.hostPlayer.Currency < goldCost)
		{
			OperationTrace.TraceClickGetMoreButton(this.name);
			Utils.ShowNotEnoughGoldTip();
			return;
		}

		MessageHub.inst.GetPortByAction("Alliance:applyForHighlord").SendRequest(new Hashtable(), delegate (bool ret, object data)
		{
			if (ret)
			{
				// On success, the usurp chat message is sent and tab selection runs again.
				ChatMessageManager.SendUsurpAllianceMessage();
				OnTabSelected();
			}
		}, true);
	}

	public void OnButtonAllianceChestClicked()
	{
		UIManager.inst.OpenDlg ("AllianceChest/AllianceChestDialog", null, true, true, true);
	}

	public void OnViewLogBtnPressed ()
	{
		UIManager.inst.OpenPopup ("Alliance/AllianceLogPopup");
	}

	public void OnGoodsTradeBtnClicked()
	{
		// Without alliance data, the join guide opens in place of the mutual-aid dialog.
		if(PlayerData.inst.allianceData != null)
		{
			UIManager.inst.OpenDlg ("Alliance/AllianceMutualAidDlg", null, true, true, true);
		}
		else
		{
			UIManager.inst.OpenDlg ("Alliance/AllianceJoinGuideDlg", null, true, true, true);
		}
	}
	#endregion
}
