/*
 * Drives the alliance diplomacy dialog, with pages for searching other alliances, listing friends,
 * listing received invites and listing enemies. OnShow subscribes to MessageHub diplomacy actions
 * and picks a tab strip by the player's title. It then calls Refresh, which rebuilds every list
 * from the diplomacy records of the player's alliance in DB_Alliance. Each rebuild destroys the
 * rows it made last time, which are tracked in its own list, and creates new rows whose buttons
 * call back into the on...StateChanged handlers. Those handlers send server requests, and their
 * callbacks rebuild the affected list; ErrorHandler refreshes everything on failure. OnHide
 * removes the subscriptions.
 */
using System;
using UI;
using System.Collections;
using System.Collections.Generic;
using DB;
using UnityEngine;

public class AllianceDiplomacyDlg : Dialog
{
	public GameObject	m_SearchPage;
	public GameObject 	m_EnemiesPage;
	public GameObject 	m_FriendsPage;
	public GameObject 	m_InvitesRecieverPage;
	public GameObject 	m_InvitesSenderPage;

	/// <summary>
	/// Only one of these two strips is active at a time; m_Tabs4 is for the Highlord. Tab indexes
	/// map to pages in OnTabSelected: 0 search, 1 friends, 2 received invites, 3 enemies.
	/// </summary>
	public PageTabsMonitor m_Tabs4;
	public PageTabsMonitor m_Tabs2;

	public UIInput	m_SearchInput;
	public UIButton m_SearchButton;

	public GameObject m_SearchItemPrefab;
	public GameObject mFriendItemPrefab;
	public GameObject mEnemyItemPrefab;

	public GameObject mNoEnemiesItem;
	public GameObject mNoFriendsItem;
	public GameObject mNoInvitesItem;
	public GameObject mNoSentInvitesItem;
	public GameObject mReceivedInviteItemPrefab;

	public UIScrollView m_SearchScrollView;
	public UIScrollView m_EnemyScrollView;
	public UIScrollView m_FriendScrollView;
	public UIScrollView m_InviteScrollView;
	
	public UITable	m_SearchTable;
	public UITable	m_FriendTable;
	public UITable	m_EnemyTable;
	public UITable	m_InviteTable;

	public GameObject m_Badge;
	public UILabel	  m_BadgeCount;

	/// <summary>
	/// Whichever tab strip OnShow activated.
	/// </summary>
	private PageTabsMonitor mTabs = null;
	
	/// <summary>
	/// Row objects currently instantiated for each list; the matching Update method destroys and
	/// clears them before building new rows.
	/// </summary>
	public ArrayList  mFriendItems = new ArrayList();
	public ArrayList  mEnemyItems = new ArrayList();
	public ArrayList  mInvitesItems = new ArrayList();
	/// <summary>
	/// Current search result rows, at most 20, as capped in DiplomacySearchCallback.
	/// </summary>
	private List<GameObject> m_SearchList = new List<GameObject>();

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		RegisterListeners();
		
		// Requires the player's own alliance and their member record to be present in DB_Alliance,
		// because both are dereferenced directly.
		AllianceData allianceData = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
		AllianceMemberData memberData = allianceData.members.Get(PlayerData.inst.uid);

		// Only the Highlord gets the four-tab strip and the search page; everyone else gets the
		// two-tab strip, which opens on tab 3, the enemies page.
		if (memberData.title == AllianceTitle.Highlord)
		{
			mTabs = m_Tabs4; mTabs.gameObject.SetActive(true); m_Tabs2.gameObject.SetActive(false);
			mTabs.onTabSelected += OnTabSelected;
			mTabs.SetCurrentTab(0, true);

			m_SearchInput.defaultText = "TAP HERE TO SEARCH";
			m_SearchInput.value		  = string.Empty;
			
			// The search button stays disabled until onSearchInputChanged sees at least three
			// characters.
			m_SearchButton.isEnabled  = false;
		}
		else
		{
			mTabs = m_Tabs2; mTabs.gameObject.SetActive(true); m_Tabs4.gameObject.SetActive(false);
			mTabs.onTabSelected += OnTabSelected;
			mTabs.SetCurrentTab(3, true);
		}

		// Rebuilds every list whichever tab is open, so hidden pages and the invite badge are
		// current before the user switches.
		Refresh();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		// Must remove exactly the handlers RegisterListeners added; one left behind would keep
		// calling Refresh on this dialog after it is hidden.
		UnregisterListeners();
	}

	private void RegisterListeners()
	{
		// Any of these eight actions triggers a full Refresh through OnDiplomacyChanged, which
		// ignores the payload.
		MessageHub.inst.GetPortByAction("alliance_friend_invite").AddEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("add_alliance_enemy").AddEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("revoke_friend_invite").AddEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("accept_friend_invite").AddEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("deny_friend_invite").AddEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("be_alliance_enemy").AddEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("neutralize_alliance").AddEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("del_alliance_diplomacy").AddEvent(OnDiplomacyChanged);
	}
	
	private void UnregisterListeners()
	{
		MessageHub.inst.GetPortByAction("alliance_friend_invite").RemoveEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("add_alliance_enemy").RemoveEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("revoke_friend_invite").RemoveEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("accept_friend_invite").RemoveEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("deny_friend_invite").RemoveEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("be_alliance_enemy").RemoveEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("neutralize_alliance").RemoveEvent(OnDiplomacyChanged);
		MessageHub.inst.GetPortByAction("del_alliance_diplomacy").RemoveEvent(OnDiplomacyChanged);
	}
	
	private void OnDiplomacyChanged(object data)
	{
		Refresh();
	}

	private void Refresh()
	{
		// SearchUpdate only refreshes the rows that already exist; it sends no new search request.
		SearchUpdate();
		FriendsUpdate();
		InvitesUpdate();
		EnemiesUpdate();
	}

	/// <summary>
	/// Turns all five pages off so that OnTabSelected can then turn exactly one on.
	/// </summary>
	private void HidePages()
	{
		m_SearchPage.SetActive(false);
		m_EnemiesPage.SetActive(false);
		m_FriendsPage.SetActive(false);
		m_InvitesRecieverPage.SetActive(false);
		m_InvitesSenderPage.SetActive(false);
	}

	private void ClearSearchList()
	{
		foreach (GameObject go in m_SearchList)
		{
			// Unity's Destroy takes effect only at the end of the frame, so unparenting first
			// removes the row from its parent at once, before any Reposition in the same frame.
			go.transform.parent = null;
			Destroy(go);
		}
		m_SearchList.Clear();
	}

	/// <summary>
	/// An index outside 0 to 3 changes nothing. Each case also rebuilds its page's list, so the
	/// page shows current data.
	/// </summary>
	private void OnTabSelected(int index)
	{
		switch(index)
		{
		case 0:
			HidePages();
			m_SearchPage.SetActive(true);
			SearchUpdate();
			break;
		case 1:
			HidePages();
			m_FriendsPage.SetActive(true);
			FriendsUpdate();
			break;
		case 2:
			HidePages();
			m_InvitesRecieverPage.SetActive(true);
			InvitesUpdate();
			break;
		case 3:
			HidePages();
			m_EnemiesPage.SetActive(true);
			EnemiesUpdate();
			break;
		}
	}

	/// <summary>
	/// Re-reads each search row's alliance from DB_Alliance and updates the row's status from the
	/// player's alliance diplomacy. Rows whose alliance is not in DB_Alliance keep the details they
	/// were created with.
	/// </summary>
	private void SearchUpdate()
	{
		int count = m_SearchList.Count;
		for (int i = 0; i < count; ++i)
		{
			AllianceDiplomacySearchItem item = m_SearchList[i].GetComponent<AllianceDiplomacySearchItem>();
			long id = item.allianceId;

			AllianceData data = DBManager.inst.DB_Alliance.Get(id);
			if (data != null)
			{
				var diple = PlayerData.inst.allianceData.diplomacy.Get(data.allianceId);
				// With no diplomacy record for that alliance, the status passed to the row is 0.
				long status = diple == null ? 0 : diple.status;

				item.SetDetails(data.allianceId, data.allianceSymbolCode, data.allianceName, data.allianceAcronym, data.memberCount, data.memberMax, data.giftPoints, data.power, data.allianceLevel, 0f, status, onStateChanged);
			}
		}
	}

	public void onSearchInputChanged()
	{
		// For example, "ab" keeps the button disabled and "abc" enables it.
		string text = m_SearchInput.value;
		if (text.Length >= 3)
		{
			m_SearchButton.isEnabled = true;
		}
		else
		{
			m_SearchButton.isEnabled = false;
		}
	}

	public void OnSearch()
	{
		// Clearing before the request removes the old results while the reply is pending; the
		// callback clears again before adding rows.
		ClearSearchList();

		Hashtable param = new Hashtable();
		param.Add("context", m_SearchInput.value);
		MessageHub.inst.GetPortByAction("Alliance:searchAllianceByUser").SendRequest(param, DiplomacySearchCallback, true);
	}

	private void DiplomacySearchCallback(bool ret, object data)
	{
		// Clears again so that overlapping replies replace each other's rows instead of stacking
		// them.
		ClearSearchList();

		ArrayList list = (data as ArrayList);
		// A reply that is not an ArrayList leaves the list empty without repositioning the table.
		if (list == null)
			return;

		// For example, 35 results produce 20 rows and 5 results produce 5 rows.
		int cnt = Mathf.Min(list.Count, 20);
		for (int i = 0; i < cnt; ++i)
		{
			Hashtable item = list[i] as Hashtable;

			AllianceData allianceData = new AllianceData();
			// Decodes into a fresh AllianceData used only to fill this row; this code does not add
			// it to DB_Alliance.
			allianceData.Decode(list[i], Utils.ClientSideUnixUTCSeconds);

			var diple = PlayerData.inst.allianceData.diplomacy.Get(allianceData.allianceId);
			long status = diple == null ? 0 : diple.status;

			AllianceDiplomacySearchItem search = Utils.DuplicateGOB(m_SearchItemPrefab).GetComponent<AllianceDiplomacySearchItem>();
			search.gameObject.SetActive(true);
			search.SetDetails(allianceData.allianceId, allianceData.allianceSymbolCode, allianceData.allianceName, allianceData.allianceAcronym, allianceData.memberCount, allianceData.memberMax, allianceData.giftPoints, allianceData.power, allianceData.allianceLevel, 0f, status, onStateChanged);
			m_SearchList.Add(search.gameObject);
		}
		
		m_SearchTable.Reposition();
		m_SearchScrollView.ResetPosition();
	}

	/// <summary>
	/// Handles buttons on search rows. Relationship changes report to ErrorHandler, which acts only
	/// on failure, so on success this code redraws nothing directly.
	/// </summary>
	public void onStateChanged(long allianceID, AllianceDiplomacySearchItem.DiplomacyAction action)
	{
		switch (action)
		{		
		case AllianceDiplomacySearchItem.DiplomacyAction.ENEMY:
		{
			Hashtable param = Utils.Hash(
				"relationship", "enemy",
				"alliance_id",	allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:setDiplomacyRelationship").SendRequest(param, ErrorHandler, true);
		}
			break;
		case AllianceDiplomacySearchItem.DiplomacyAction.FRIEND:
		{
			Hashtable param = Utils.Hash(
				"operate", "send",
				"alliance_id", allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:manageDiplomacyInvite").SendRequest(param, DiplomacySendInviteCallback, true);
		}
			break;
		case AllianceDiplomacySearchItem.DiplomacyAction.NEUTRAL:
		{
			Hashtable param = Utils.Hash(
				"relationship", "neutral",
				"alliance_id",	allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:setDiplomacyRelationship").SendRequest(param, ErrorHandler, true);
		}
			break;
		}
	}

	/// <summary>
	/// Both outcomes rebuild all lists: success shows a toast and calls Refresh, and failure
	/// reaches Refresh through ErrorHandler.
	/// </summary>
	private void DiplomacySendInviteCallback(bool ret, object data)
	{
		if (ret == true)
		{
			UIManager.inst.toast.Show("Friendship invite sent.", null, 3f, false);
			Refresh();
		}
		else
		{
			ErrorHandler(ret, data);
		}
	}
	
	/// <summary>
	/// Rebuilds the friend rows from diplomacy entries marked isFriends. Each row is placed 435
	/// units below the previous one, starting at pos; for example, the third row sits at pos.y
	/// minus 870. The table is repositioned afterwards.
	/// </summary>
	private void FriendsUpdate()
	{
		foreach(GameObject go in mFriendItems)
		{
			go.transform.parent = null;
			Destroy(go);
		}
		mFriendItems.Clear();

		Vector3 pos = mEnemyItemPrefab.transform.localPosition;

		AllianceData data = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);

		int cnt = 0;
		float offsetIndex = 0;
		foreach(AllianceDiplomacyData info in data.diplomacy.datas.Values)
		{
			if (info.isFriends == true)
			{
				long ID = info.oppAllianceId;

				AllianceData allianceData = DBManager.inst.DB_Alliance.Get(ID);
				// Entries whose opposing alliance is not loaded are skipped and not counted, so
				// the placeholder can still appear.
				if (allianceData == null)
					continue;

				string name   = allianceData.allianceName;
				string tag    = allianceData.allianceAcronym;
				long symbol	  = allianceData.allianceSymbolCode;
				long level	  = allianceData.allianceLevel;
				long power	  = allianceData.power;
				long members  = allianceData.memberCount;
				long maxmembers= allianceData.memberMax;

				AllianceDiplomacySearchItem item = Utils.DuplicateGOB(mFriendItemPrefab).GetComponent<AllianceDiplomacySearchItem>();
				item.gameObject.SetActive(true);
				item.SetDetails(ID, symbol, name, tag, members, maxmembers, allianceData.giftPoints, power, level, 0f, info.status, onFriendStateChanged);
				item.transform.localPosition = pos + (new Vector3(0, offsetIndex * (-435f), 0));
				mFriendItems.Add(item.gameObject);
				offsetIndex += 1f;
				cnt = cnt + 1;
			}
		}

		if(cnt == 0)
		{
			mNoFriendsItem.SetActive(true);
		}
		else
		{
			mNoFriendsItem.SetActive(false);
		}

		m_FriendTable.Reposition();
		m_FriendScrollView.ResetPosition();
	}

	/// <summary>
	/// Handles buttons on friend rows. FRIEND does nothing; ENEMY and NEUTRAL rebuild only the
	/// friends list on success.
	/// </summary>
	public void onFriendStateChanged(long allianceID, AllianceDiplomacySearchItem.DiplomacyAction action)
	{
		switch (action)
		{		
		case AllianceDiplomacySearchItem.DiplomacyAction.ENEMY:
		{
			Hashtable param = Utils.Hash(
				"relationship", "enemy",
				"alliance_id",	allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:setDiplomacyRelationship").SendRequest(param, DiplomacyFriendStateCallback, true);
		}
			break;
		case AllianceDiplomacySearchItem.DiplomacyAction.FRIEND:
			break;
		case AllianceDiplomacySearchItem.DiplomacyAction.NEUTRAL:
		{
			Hashtable param = Utils.Hash(
				"relationship", "neutral",
				"alliance_id",	allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:setDiplomacyRelationship").SendRequest(param, DiplomacyFriendStateCallback, true);
		}
			break;
		}
	}

	private void DiplomacyFriendStateCallback(bool ret, object data)
	{
		if (ret == true)
		{
			FriendsUpdate();
		}
		else
		{
			ErrorHandler(ret, data);
		}
	}

	/// <summary>
	/// Rebuilds the received invite rows from diplomacy entries marked isInvited, and updates the
	/// badge with the number of rows built.
	/// </summary>
	private void InvitesUpdate()
	{
		foreach(GameObject go in mInvitesItems)
		{
			go.transform.parent = null;
			Destroy(go);
		}
		mInvitesItems.Clear();
		
		mNoInvitesItem.SetActive(false);
		// The sent-invites placeholder is always hidden here; only the received-invites
		// placeholder depends on the count.
		mNoSentInvitesItem.SetActive(false);

		AllianceData data = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);

		int cnt = 0;
		foreach(AllianceDiplomacyData info in data.diplomacy.datas.Values)
		{
			if (info.isInvited == true)
			{
				long ID = info.oppAllianceId;

				AllianceData allianceData = DBManager.inst.DB_Alliance.Get(ID);
				if (allianceData == null)
					continue;
				string name   = allianceData.allianceName;
				string tag    = allianceData.allianceAcronym;
				long level	  = allianceData.allianceLevel;
				long power	  = allianceData.power;
				long members  = allianceData.memberCount;
				long maxmembers= allianceData.memberMax;

				string diplomacyType;
				// Friend is checked first, so an entry flagged both friend and enemy shows the
				// friend icon.
				if (info.isFriends == true)
				{
					diplomacyType = "icon_friend";
				}
				else if (info.isEnemy == true)
				{
					diplomacyType = "icon_enemy";
				}
				else
				{
					diplomacyType = "icon_neutral";
				}
				
				// The gift level comes from the alliance's gift points, cast to int.
				int giftLevel = ConfigManager.inst.DB_Gift_Level.GetLevelByPoints((int)allianceData.giftPoints);
				AllianceDiplomacyInviteItem item = Utils.DuplicateGOB(mReceivedInviteItemPrefab).GetComponent<AllianceDiplomacyInviteItem>();
				item.gameObject.SetActive(true);
				// bSent is false, so the row may show Accept and Deny; the row itself hides them
				// for non-Highlords. The icon name passed is empty.
				item.SetDetails(false, ID, string.Empty, name, tag, members.ToString(), maxmembers.ToString(), giftLevel.ToString(), power.ToString(), level.ToString(), 0f, diplomacyType, onInviteStateChanged);
				mInvitesItems.Add(item.gameObject);
				cnt = cnt + 1;
			}
		}

		if(cnt == 0)
		{
			mNoInvitesItem.SetActive(true);
		}

		// For example, 3 invites show the badge with "3"; 0 invites hide it, with the text set to
		// "0".
		m_Badge.gameObject.SetActive(cnt > 0);
		m_BadgeCount.text = cnt.ToString();

		m_InviteTable.Reposition();
		m_InviteScrollView.ResetPosition();
	}

	/// <summary>
	/// Maps each row action to an "operate" value for manageDiplomacyInvite, and every case replies
	/// to InviteCallback.
	/// </summary>
	public void onInviteStateChanged(long allianceID, AllianceDiplomacyInviteItem.DiplomacyInviteAction action)
	{
		switch (action)
		{
		case AllianceDiplomacyInviteItem.DiplomacyInviteAction.ACCEPT:
		{
			Hashtable param = Utils.Hash(
				"operate", "accept",
				"alliance_id", allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:manageDiplomacyInvite").SendRequest(param, InviteCallback, true);
		}
			break;
		case AllianceDiplomacyInviteItem.DiplomacyInviteAction.DENY:
		{
			Hashtable param = Utils.Hash(
				"operate", "deny",
				"alliance_id", allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:manageDiplomacyInvite").SendRequest(param, InviteCallback, true);
		}
			break;
		case AllianceDiplomacyInviteItem.DiplomacyInviteAction.MAKE_ENEMY:
		{
			Hashtable param = Utils.Hash(
				"operate", "makeenemy",
				"alliance_id", allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:manageDiplomacyInvite").SendRequest(param, InviteCallback, true);
		}
			break;
		case AllianceDiplomacyInviteItem.DiplomacyInviteAction.REVOKE:
		{
			Hashtable param = Utils.Hash(
				"operate", "revoke",
				"alliance_id", allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:manageDiplomacyInvite").SendRequest(param, InviteCallback, true);
		}
			break;
		}
	}

	/// <summary>
	/// Rebuilds the invite list whether or not the request succeeded.
	/// </summary>
	private void InviteCallback(bool ret, object data)
	{
		InvitesUpdate();
	}

	/// <summary>
	/// Rebuilds the enemy rows from diplomacy entries marked isEnemy, skipping null entries and
	/// alliances not loaded in DB_Alliance.
	/// </summary>
	private void EnemiesUpdate()
	{
		foreach(GameObject go in mEnemyItems)
		{
			go.transform.parent = null;
			Destroy(go);
		}
		mEnemyItems.Clear();

		mNoEnemiesItem.SetActive(false);

		AllianceData data = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
		
		int cnt = 0;
		foreach(AllianceDiplomacyData info in data.diplomacy.datas.Values)
		{
			if (info != null && info.isEnemy == true)
			{
				long ID = info.oppAllianceId;
				AllianceData allianceData = DBManager.inst.DB_Alliance.Get(ID);
				if (allianceData != null)
				{
					string name   = allianceData.allianceName;
					string tag    = allianceData.allianceAcronym;
					long symbol	  = allianceData.allianceSymbolCode;
					long level	  = allianceData.allianceLevel;
					long power	  = allianceData.power;
					long members  = allianceData.memberCount;
					long maxmembers= allianceData.memberMax;

					AllianceDiplomacySearchItem item = Utils.DuplicateGOB(mEnemyItemPrefab).GetComponent<AllianceDiplomacySearchItem>();
					item.gameObject.SetActive(true);
					item.SetDetails(ID, symbol, name, tag, members, maxmembers, allianceData.giftPoints, power, level, 0f, info.status, onEnemyStateChanged);
					mEnemyItems.Add(item.gameObject);

					cnt = cnt + 1;
				}
			}
		}

		if(cnt == 0)
		{
			mNoEnemiesItem.SetActive(true);
		}

		m_EnemyTable.Reposition();
		m_EnemyScrollView.ResetPosition();
	}

	/// <summary>
	/// Handles buttons on enemy rows. ENEMY does nothing. FRIEND sends an invite and ends in a full
	/// Refresh with a toast on success. NEUTRAL rebuilds only the enemies list on success.
	/// </summary>
	public void onEnemyStateChanged(long allianceID, AllianceDiplomacySearchItem.DiplomacyAction action)
	{
		switch (action)
		{		
		case AllianceDiplomacySearchItem.DiplomacyAction.ENEMY:
			break;
		case AllianceDiplomacySearchItem.DiplomacyAction.FRIEND:
		{
			Hashtable param = Utils.Hash(
				"operate", "send",
				"alliance_id", allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:manageDiplomacyInvite").SendRequest(param, DiplomacySendInviteCallback, true);
		}
			break;
		case AllianceDiplomacySearchItem.DiplomacyAction.NEUTRAL:
		{
			Hashtable param = Utils.Hash(
				"relationship", "neutral",
				"alliance_id",	allianceID
				);
			MessageHub.inst.GetPortByAction("Alliance:setDiplomacyRelationship").SendRequest(param, DiplomacyEnemyStateCallback, true);
		}
			break;
		}
	}

	private void DiplomacyEnemyStateCallback(bool ret, object data)
	{
		if (ret == true)
		{
			EnemiesUpdate();
		}
		else
		{
			ErrorHandler(ret, data);
		}
	}

	/// <summary>
	/// Acts only when ret is false, rebuilding every list from local data so rows return to the
	/// state held in DB_Alliance.
	/// </summary>
	private void ErrorHandler(bool ret, object data)
	{
		if (ret == false)
		{
			Refresh();
		}
	}
}
