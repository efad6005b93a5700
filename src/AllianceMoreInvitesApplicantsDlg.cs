/*
 * Shows two lists for a player who is not yet in an alliance: pending invites received from
 * alliances, and applications the player has sent that are still waiting. Both lists are rebuilt
 * from the same DB_AllianceInviteApply query for the player's uid, and each record is split onto a
 * page by its status. OnShow selects the first tab, builds both lists and then subscribes to
 * AllianceManager events, which trigger further rebuilds; OnHide removes those subscriptions.
 * Every rebuild destroys the rows it made last time before creating new ones, so the page-level
 * lists are the only record of live rows.
 */
using System.Collections.Generic;
using UI;
using DB;
using UnityEngine;
using System;
using IAP;

public class AllianceMoreInvitesApplicantsDlg : Dialog
{
	/// <summary>
	/// Groups the inspector references for the invites tab; mSearchResultList is filled at runtime
	/// with the rows built from mAllianceInvitesItemPrefab so the next rebuild can destroy them.
	/// </summary>
	[System.Serializable]
	public class AllianceInvitesPage
	{
		public GameObject mAllianceInvitesItemPrefab;
		public GameObject mNoDataMessage;
		public UITable mItemsTable;
		public UIScrollView mScrollView;
		public GameObject mBadge;
		[HideInInspector]
		public List<GameObject> mSearchResultList = new List<GameObject>();
	}

	/// <summary>
	/// Same layout as AllianceInvitesPage, but for the sent-applications tab, whose rows come from
	/// mApplicantItemPrefab.
	/// </summary>
	[System.Serializable]
	public class ApplicationsSentPage
	{
		public GameObject mApplicantItemPrefab;
		public GameObject mNoDataMessage;
		public UITable mItemsTable;
		public UIScrollView mScrollView;
		public GameObject mBadge;
		[HideInInspector]
		public List<GameObject> mSearchResultList = new List<GameObject>();
	}
	
	/// <summary>
	/// The two tab roots; OnInvitesTabPressed and OnApplicationsTabPressed activate exactly one of
	/// them.
	/// </summary>
	public GameObject mInvitesRoot;
	public GameObject mApplicantsRoot;

	public AllianceInvitesPage mAllianceInvitesPage = new AllianceInvitesPage();
	public ApplicationsSentPage mApplicationsSentPage = new ApplicationsSentPage();

	#region override
	/// <summary>
	/// Badges are hidden before either list is built, and each rebuild turns its badge back on only
	/// if it finds rows; listeners are added last, after the initial build.
	/// </summary>
	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);

		mAllianceInvitesPage.mBadge.SetActive(false);
		mApplicationsSentPage.mBadge.SetActive(false);

		PageTabsMonitor page = gameObject.transform.GetComponentInChildren<PageTabsMonitor>();
		page.onTabSelected += OnTabSelected;
		page.SetCurrentTab (0, true);
		
		// Initialize received invite list
		UpdateReceivedInvites();
		
		// Initialize sent application list
		UpdateSentApplications();
		
		RegisterListeners();
	}
	/// <summary>
	/// Removes the three AllianceManager handlers added in RegisterListeners so pushed events stop
	/// rebuilding rows while the dialog is hidden.
	/// </summary>
	public override void OnHide (UIControler.UIParameter orgParam = null)
	{
		UnregisterListeners ();
	}
	#endregion

	#region listeners
	/// <summary>
	/// Each subscription here has a matching removal in UnregisterListeners; adding one here
	/// without removing it there would keep the dialog receiving events after it is hidden.
	/// </summary>
	private void RegisterListeners ()
	{
		AllianceManager.Instance.onPushDenyApplication += OnServerPushDenyApplication;
		AllianceManager.Instance.onInviteChanged += OnInviteChanged;
		AllianceManager.Instance.onJoin += OnJoinAlliance;
	}

	private void UnregisterListeners ()
	{
		AllianceManager.Instance.onPushDenyApplication -= OnServerPushDenyApplication;
		AllianceManager.Instance.onInviteChanged -= OnInviteChanged;
		AllianceManager.Instance.onJoin -= OnJoinAlliance;
	}

	/// <summary>
	/// Rebuilds both pages; once PlayerData.inst.allianceId is non-zero, each rebuild stops after
	/// clearing and shows only the no-data message.
	/// </summary>
	private void OnJoinAlliance ()
	{
		UpdateSentApplications ();
		UpdateReceivedInvites ();
	}

	/// <summary>
	/// The pushed payload is not read; only the sent-applications page is refreshed.
	/// </summary>
	private void OnServerPushDenyApplication (object data)
	{
		UpdateSentApplications ();
	}

	private void OnInviteChanged ()
	{
		UpdateReceivedInvites ();
	}

	#endregion

	/// <summary>
	/// Rows are detached from their parent before Destroy because Unity destroys objects only at
	/// the end of the frame, and the table Reposition below would otherwise still lay out the old
	/// rows.
	/// </summary>
	private void UpdateReceivedInvites ()
	{
		// Destroy the old invites list
		foreach (GameObject gobj in mAllianceInvitesPage.mSearchResultList)
		{
			gobj.transform.parent = null;
			Destroy(gobj);
		}
		// Clearing the list after destroying its contents keeps it in step with the rows that
		// actually exist, even when the early return below follows.
		mAllianceInvitesPage.mSearchResultList.Clear();

		// Do not show this if user has already joined an alliance
		if (PlayerData.inst.allianceId != 0)
		{
			mAllianceInvitesPage.mBadge.SetActive(false);
			mAllianceInvitesPage.mNoDataMessage.SetActive(true);
			return;
		}
		
		#region invites
		// Counts only the rows actually built, so the badge reflects pending invites and not every
		// record returned for the uid.
		int inviteCount = 0;
		
		// Grab all invite data for current user
		List<AllianceInvitedApplyData> invitedDataList = DBManager.inst.DB_AllianceInviteApply.GetDataByUid(PlayerData.inst.uid);
		
		// Create an item for each invite of the current state
		foreach (var item in invitedDataList)
		{
			// Show only the pending invites
			if(item.status == AllianceInvitedApplyData.Status.pending)
			{
				// Each pending invite gets its own copy of the prefab, which is added to
				// mSearchResultList for later destruction and has its accept and deny events wired
				// to this dialog.
				GameObject go = Utils.DuplicateGOB(mAllianceInvitesPage.mAllianceInvitesItemPrefab);
				AllianceInvitesPanel pfPanel = go.GetComponent<AllianceInvitesPanel>();
				mAllianceInvitesPage.mSearchResultList.Add(pfPanel.gameObject);
				pfPanel.gameObject.SetActive(true);
				pfPanel.onInviteAcceptPressed += OnAcceptAllianceInviteBtnPressed;
				pfPanel.onInviteDenyPressed +=  OnDenyAllianceInviteBtnPressed;

				// Row details come from the locally cached alliance table, looked up by the
				// invite's allianceId, not from the invite record itself.
				AllianceData ad=DBManager.inst.DB_Alliance.Get(item.allianceId);
				long allianceId = ad.allianceId;
				long symbolCode = ad.allianceSymbolCode;
				string tag = ad.allianceAcronym; 
				long rank = ad.allianceLevel;
				long memberCount = ad.memberCount;
				string name = ad.allianceName;
				long power = ad.power;
				long slot_total = ad.memberMax;
				// The gift level is derived from the alliance's gift points through the gift-level
				// config table, after narrowing the points to int.
				int gLevel = ConfigManager.inst.DB_Gift_Level.GetLevelByPoints((int)ad.giftPoints);
				string publicMessage = ad.publicMessage;
				
				pfPanel.SetDetails(allianceId, symbolCode, tag, name, rank, memberCount, slot_total, power, gLevel, publicMessage);
				
				inviteCount++;
			}
		}
		
		// Layout runs once, after all rows exist, and the scroll view is reset so the list starts
		// at its top.
		mAllianceInvitesPage.mItemsTable.Reposition();
		mAllianceInvitesPage.mScrollView.ResetPosition();
		
		// For example, two pending invites hide the no-data message and show the badge with the
		// label set to 2; zero invites do the reverse.
		if (inviteCount > 0)
		{
			mAllianceInvitesPage.mNoDataMessage.SetActive(false);

			mAllianceInvitesPage.mBadge.SetActive(true);
			mAllianceInvitesPage.mBadge.GetComponent<LabelBinder>().SetLabels(inviteCount);
		}
		else
		{
			mAllianceInvitesPage.mBadge.SetActive(false);
			mAllianceInvitesPage.mNoDataMessage.SetActive(true);
		}
		#endregion
	}
	
	/// <summary>
	/// Follows the same flow as UpdateReceivedInvites but keeps records with status asking, so a
	/// record appears on at most one of the two pages depending on its status.
	/// </summary>
	private void UpdateSentApplications ()
	{
		// Destroy the old applications list
		foreach (GameObject gobj in mApplicationsSentPage.mSearchResultList)
		{
			gobj.transform.parent = null;
			Destroy(gobj);
		}
		mApplicationsSentPage.mSearchResultList.Clear();

		// Do not show this if user has already joined an alliance
		if (PlayerData.inst.allianceId != 0)
		{
			mApplicationsSentPage.mNoDataMessage.SetActive(true);
			mApplicationsSentPage.mBadge.SetActive(false);
			return;
		}
		
		#region applicants
		int applicantCount = 0;
		
		// Grab all invite data for current user
		List<AllianceInvitedApplyData> sentDataList = DBManager.inst.DB_AllianceInviteApply.GetDataByUid(PlayerData.inst.uid);
		
		// Create an item for each invite of the current state
		foreach (var item in sentDataList)
		{
			// Show only the pending applications
			if(item.status == AllianceInvitedApplyData.Status.asking)
			{
				// Application rows reuse the AllianceInvitesPanel component but only its revoke
				// event is wired.
				GameObject go = Utils.DuplicateGOB(mApplicationsSentPage.mApplicantItemPrefab);
				AllianceInvitesPanel pfPanel = go.GetComponent<AllianceInvitesPanel>();
				mApplicationsSentPage.mSearchResultList.Add(pfPanel.gameObject);
				pfPanel.gameObject.SetActive(true);
				pfPanel.onRevokeBtnPressed +=  OnRevokeSentApplication;
				
				AllianceData ad = DBManager.inst.DB_Alliance.Get(item.allianceId);
				long allianceId = ad.allianceId;
				long symbolCode = ad.allianceSymbolCode;
				string tag = ad.allianceAcronym; 
				long rank = ad.allianceLevel;
				long memberCount = ad.memberCount;
				string name = ad.allianceName;
				long power = ad.power;
				long slot_total = ad.memberMax;
				int gLevel = ConfigManager.inst.DB_Gift_Level.GetLevelByPoints((int)ad.giftPoints);
				string publicMessage = ad.publicMessage;
				
				pfPanel.SetDetails(allianceId, symbolCode, tag, name, rank, memberCount, slot_total, power, gLevel, publicMessage);
				
				applicantCount++;
			}
		}
		
		mApplicationsSentPage.mItemsTable.Reposition();
		mApplicationsSentPage.mScrollView.ResetPosition();
		
		if (applicantCount > 0)
		{
			mApplicationsSentPage.mNoDataMessage.SetActive(false);

			mApplicationsSentPage.mBadge.SetActive(true);
			mApplicationsSentPage.mBadge.GetComponent<LabelBinder>().SetLabels(applicantCount);
		}
		else
		{
			mApplicationsSentPage.mNoDataMessage.SetActive(true);
			mApplicationsSentPage.mBadge.SetActive(false);
		}
		#endregion
	}
	
	/// <summary>
	/// Tab 0 is the invites page and tab 1 the applications page; any other index is ignored.
	/// </summary>
	private void OnTabSelected(int selectedTab)
	{
		switch (selectedTab)
		{
		    case 0:
				OnInvitesTabPressed();
				break;
		    case 1:
				OnApplicationsTabPressed();
				break;
		}
	}


	#region callbacks
	/// <summary>
	/// Returns to the dialog that was open before this one.
	/// </summary>
	public void OnDlgClosePressed()
	{
		UIManager.inst.BackToPreDlg();
	}
	
	/// <summary>
	/// Switching tabs rebuilds the list, so its contents and badge reflect the latest local data
	/// each time the tab is shown.
	/// </summary>
	public void OnInvitesTabPressed()
	{
		mInvitesRoot.SetActive(true);
		mApplicantsRoot.SetActive(false);
		
		UpdateReceivedInvites();
	}
	
	/// <summary>
	/// Mirror of OnInvitesTabPressed for the applications tab.
	/// </summary>
	public void OnApplicationsTabPressed()
	{
		mInvitesRoot.SetActive(false);
		mApplicantsRoot.SetActive(true);
		
		UpdateSentApplications();
	}
	
	/**
	 * Accept invite to alliance
	 */
	private void OnAcceptAllianceInviteBtnPressed (long allianceID)
	{
		// On success the invites list is rebuilt and the dialog is closed; on failure nothing
		// changes, so the row and its buttons stay in place.
		AllianceManager.Instance.AcceptInvitation(allianceID, (ret, data) => {
			if (true == ret)
			{
				UpdateReceivedInvites ();
				UIManager.inst.CloseDlg ();
			}
		});
	}
	
	/**
	 * Deny invite to alliance
	 */
	private void OnDenyAllianceInviteBtnPressed (long allianceID)
	{
		// Only a successful deny rebuilds the list; a failed one leaves the invite row visible.
		AllianceManager.Instance.DenyInvitation(allianceID, (ret, data) => {
			if (true == ret)
			{
				UpdateReceivedInvites ();
			}
		});
	}
	
	/**
	 * Revoke application to an alliance
	 */
	private void OnRevokeSentApplication (long allianceID)
	{
		// The badge is hidden first, but the rebuild that follows turns it back on with the new
		// count if any applications remain.
		AllianceManager.Instance.RevokeApplication (allianceID, (ret, data) => {
			if (true == ret)
			{
				// Remove application notif
				mApplicationsSentPage.mBadge.SetActive (false);
				UpdateSentApplications ();
			}
		});
	}
    #endregion
}
