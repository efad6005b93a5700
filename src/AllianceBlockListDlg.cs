/*
 * Blocks and unblocks alliance members from a dialog with two tabs. The search tab sends the typed
 * name to the server and builds one AllianceBlockUnblockItem for each returned user, with that
 * row's block button wired to a ban request. The blocked tab rebuilds from the locally cached
 * alliance members whose status is -1 and wires each row's unblock button to an unban request; a
 * successful unban rebuilds the list. Each page keeps the rows it spawned in its own list so they
 * can be destroyed before the next rebuild. OnOpen subscribes to tab changes and starts on the
 * search tab, and OnClose removes that subscription.
 */
using UnityEngine;
using I2.Loc;
using UI;
using DB;
using System;
using System.Collections.Generic;
using System.Collections;

public class AllianceBlockListDlg : Dialog
{

    /// <summary>
    /// Widgets of the search tab, set in the inspector; mSearchResultList holds the rows created by
    /// the last search so ClearSearchList can destroy them.
    /// </summary>
    [System.Serializable]
    public class MembersSearchPage
    {
        public GameObject mSearchItemPrefab;
        public UIInput mSearchInput;
        public GameObject mNoDataItemPrefab;
        public UILabel mNoDataLabel;
        public UIScrollView mScrollView;
        public UITable mTable;
        public UIButton mSearchButton;

        [HideInInspector]
        public List<GameObject> mSearchResultList = new List<GameObject>();
    }

    /// <summary>
    /// Widgets of the blocked tab; its mSearchResultList holds the rows built by
    /// RefreshBlockedMembersList, which are blocked members rather than search results.
    /// </summary>
    [System.Serializable]
    public class BlockListPage
    {
        public GameObject mBlockedMemberItemPrefab;
        public GameObject mNoDataItemPrefab;
        public UIScrollView mScrollView;
        public UITable mTable;

        [HideInInspector]
        public List<GameObject> mSearchResultList = new List<GameObject>();
    }

    public PageTabsMonitor mTabs;
    public GameObject mSearchPage;
    public GameObject mBlockPage;

    public MembersSearchPage mMembersSearchPage = new MembersSearchPage();
    public BlockListPage mMemberBlockListPage = new BlockListPage();

    public void OnBack()
    {
        OnCancel();
    }

    public void OnCancel()
    {
        UIManager.inst.BackToPreDlg();
    }

    /// <summary>
    /// Index 0 shows the search page and index 1 the blocked list; any other index is ignored.
    /// </summary>
    private void OnTabPressed(int index)
    {
        switch(index)
        {
        case 0:
            OnSearchMembersTabPressed();
            break;
        case 1:
            OnBlockedMembersTabPressed();
            break;
        }
    }

    private void OnSearchMembersTabPressed()
    {
        mSearchPage.SetActive(true);
        mBlockPage.SetActive(false);
    }

    private void ClearSearchList()
    {
        // Rows are detached before Destroy because Unity destroys objects at the end of the frame;
        // detaching keeps a Reposition in the same frame from laying them out.
        foreach(GameObject go in mMembersSearchPage.mSearchResultList)
        {
            go.transform.parent = null;
            GameObject.Destroy(go);
        }
        mMembersSearchPage.mSearchResultList.Clear();
    }

    public void OnSearchInputChanged()
    {
        // The search button is enabled only at three or more characters, so "ab" keeps it disabled
        // and "abc" enables it.
        string name = mMembersSearchPage.mSearchInput.value;
        mMembersSearchPage.mSearchButton.isEnabled = (name.Length >= 3);
    }
    /// <summary>
    /// Search the member.
    /// </summary>
    public void OnSearch()
    {
        // Old rows are destroyed before the request goes out, so the list stays empty until the
        // callback arrives.
        ClearSearchList();
        string name = mMembersSearchPage.mSearchInput.value;
        Hashtable param = new Hashtable();
        // The typed text goes out as "context" with type "banned", and AllianceMemberListCallback
        // handles the reply.
        param["context"] = name;
        param["type"] = "banned";
        MessageHub.inst.GetPortByAction("Alliance:searchUserByAlliance").SendRequest(param, AllianceMemberListCallback, true);
    }

    private void AllianceMemberListCallback(bool ret, object data)
    {
        Hashtable d = data as Hashtable;
        // A reply without "res", or whose "res" is not an ArrayList, leaves the list empty and the
        // no-data row unchanged.
        if (d == null || !d.ContainsKey("res"))
            return;
        ArrayList members = d["res"] as ArrayList;
        if (members == null)
            return;

        // Each element must be a Hashtable, because the foreach cast throws on any other element
        // type.
        foreach (Hashtable user in members)
        {
            GameObject go = Utils.DuplicateGOB(mMembersSearchPage.mSearchItemPrefab);
            AllianceBlockUnblockItem item = go.GetComponent<AllianceBlockUnblockItem>();
            mMembersSearchPage.mSearchResultList.Add(item.gameObject);
            item.gameObject.SetActive(true);
            item.onBlockBtnPressed += OnBlockMemberPressed;
            // SetDetails receives these starting values whenever UpdateData leaves them unchanged:
            // uid 0, empty name, power 0, level 1, portrait 0, title 0.
            long uid = 0;
            DatabaseTools.UpdateData(user, "uid", ref uid);
            string name = string.Empty;
            DatabaseTools.UpdateData(user, "name", ref name);
            long power = 0;
            DatabaseTools.UpdateData(user, "power", ref power);
            long level = 1;
            DatabaseTools.UpdateData(user, "level", ref level);
            long portraitID = 0;
            DatabaseTools.UpdateData(user, "portrait", ref portraitID);
            long lordTitle = 0;
            DatabaseTools.UpdateData(user, "lord_title", ref lordTitle);
            // Search rows pass an empty custom icon URL, unlike blocked rows, which pass
            // user.Icon.
            item.SetDetails(uid, name, portraitID, power, level, string.Empty, lordTitle);
        }

        // The table is laid out again and scrolled back to the top after the rows are added; the
        // no-data row shows only when the reply list is empty.
        mMembersSearchPage.mTable.Reposition();
        mMembersSearchPage.mScrollView.ResetPosition();
        mMembersSearchPage.mNoDataItemPrefab.SetActive(members.Count == 0);
        mMembersSearchPage.mNoDataLabel.text = "Nobody matches your search";
    }

    /// <summary>
    /// Sends a ban for the pressed row's uid in the player's current alliance through the same
    /// action that unblocking uses, with "operate" set to "ban".
    /// </summary>
    private void OnBlockMemberPressed(long memberID)
    {
        Hashtable param = new Hashtable();
        param.Add("alliance_id", PlayerData.inst.allianceId);
        param.Add("banned_uid", memberID);
        param.Add("operate", "ban");
        MessageHub.inst.GetPortByAction("Alliance:banByAdmin").SendRequest(param, OnBanCallback, true);
    }

    private void OnBanCallback(bool ret, object data)
    {
    }



    /// <summary>
    /// Each switch to this tab rebuilds the list, so the rows show the cache as it is at that
    /// moment.
    /// </summary>
    public void OnBlockedMembersTabPressed()
    {
        mSearchPage.SetActive(false);
        mBlockPage.SetActive(true);
        RefreshBlockedMembersList();
    }

    /// <summary>
    /// Builds rows from the local alliance cache rather than from the server: every member of the
    /// player's alliance whose status is -1 gets a row, filled from the cached user and city
    /// records.
    /// </summary>
    private void RefreshBlockedMembersList()
    {
        foreach (GameObject go in mMemberBlockListPage.mSearchResultList)
        {
            go.transform.parent = null;
            GameObject.Destroy(go);
        }
        mMemberBlockListPage.mSearchResultList.Clear();
        int count = 0;
        // Requires the player's alliance in the cache and, for each member with status -1, a
        // cached user and city record, since their fields are read directly.
        AllianceData alliance = DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
        foreach(AllianceMemberData member in alliance.members.datas.Values)
        {
            if (member.status == -1L)
            {
                GameObject go = Utils.DuplicateGOB(mMemberBlockListPage.mBlockedMemberItemPrefab);
                AllianceBlockUnblockItem item = go.GetComponent<AllianceBlockUnblockItem>();
                mMemberBlockListPage.mSearchResultList.Add(item.gameObject);
                item.gameObject.SetActive(true);
                item.onUnblockBtnPressed += OnUnblockMemberPressed;

                long uid = member.uid;
                UserData user = DBManager.inst.DB_User.Get(uid);
                CityData city = DBManager.inst.DB_City.GetByUid(uid);
                string name = user.userName;
                long power = user.power;
                // Level comes from the member's city record, not from the user record.
                long level = city.level;
                long protraitID = user.portrait;
                item.SetDetails(uid, name, protraitID, power, level, user.Icon, user.LordTitle);
                count++;
            }
        }
        mMemberBlockListPage.mTable.Reposition();
        mMemberBlockListPage.mScrollView.ResetPosition();
        mMemberBlockListPage.mNoDataItemPrefab.SetActive(count == 0);
    }

    /// <summary>
    /// Same action as the ban request, but with "operate" set to "unban"; the reply goes to
    /// UnblockMemberCallback.
    /// </summary>
    private void OnUnblockMemberPressed(long memberID)
    {
        Hashtable param = new Hashtable();
        param.Add("alliance_id", PlayerData.inst.allianceId);
        param.Add("banned_uid", memberID);
        param.Add("operate", "unban");
        MessageHub.inst.GetPortByAction("Alliance:banByAdmin").SendRequest(param, UnblockMemberCallback, true);
    }

    private void UnblockMemberCallback(bool ret, object data)
    {
        // Only a successful unban rebuilds the list; on failure the row stays where it is.
        if (ret)
        {
            RefreshBlockedMembersList();
        }
    }

    #region implement of Dialog

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        // The handler is added on open and removed in OnClose, so reopening the dialog does not
        // stack handlers.
        mTabs.onTabSelected += OnTabPressed;
        mTabs.SetCurrentTab(0, true);

        // Each open starts with an empty input, a disabled search button and no leftover search
        // rows.
        mMembersSearchPage.mSearchInput.defaultText = ScriptLocalization.Get("alliance_tap_here_to_search", true);
        mMembersSearchPage.mSearchInput.value = string.Empty;
        mMembersSearchPage.mSearchButton.isEnabled = false;
        ClearSearchList();
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        mTabs.onTabSelected -= OnTabPressed;
    }
    #endregion
}
