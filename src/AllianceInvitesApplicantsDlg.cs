/*
 * Dialog for managing alliance invitations across three tabs: searching players to invite, listing
 * invitations already sent, and listing players who applied. Each page keeps its own list of
 * spawned row objects. Every rebuild destroys the old rows, creates new ones from a prefab and
 * then repositions the table. The sent and applicant lists are rebuilt from the local invite/apply
 * database, filtered by status. Rebuilds happen when a tab opens, when a row reports a change, and
 * on server push events, which are registered in OnShow and removed in OnHide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DB;
using UI;

public class AllianceInvitesApplicantsDlg : UI.Dialog
{
    /// <summary>
    /// Widgets of the search tab; mSearchResultList owns the rows spawned from the last search.
    /// </summary>
    [System.Serializable]
    public class InvitesSearchPage
    {
        [HideInInspector]
        public List<GameObject> mSearchResultList = new List<GameObject>();
        public GameObject mSearchItemPrefab;
        public UIInput mSearchInput;
        public UIWidget mContainer;
        public UIScrollView mScrollView;
        public UIButton mSearchButton;
        public UITable mTable;
    }

    /// <summary>
    /// Widgets of the sent-invites tab; mNoDataItemPrefab is toggled as the empty-list placeholder.
    /// </summary>
    [System.Serializable]
    public class SentInvitesPage
    {
        [HideInInspector]
        public List<GameObject> mSearchResultList = new List<GameObject>();
        public GameObject mSentInviteItemPrefab;
        public GameObject mNoDataItemPrefab;
        public UIWidget mContainer;
        public UIScrollView mScrollView;
        public UITable mTable;
    }

    /// <summary>
    /// Widgets of the applicants tab, plus a badge that shows the number of pending applications.
    /// </summary>
    [System.Serializable]
    public class ApplicantsPage
    {
        [HideInInspector]
        public List<GameObject> mSearchResultList = new List<GameObject>();
        public GameObject mApplicantItemPrefab;
        public GameObject mNoDataItemPrefab;
        public UIWidget mContainer;
        public UIScrollView mScrollView;
        public GameObject mBadge;
        public UITable mTable;
    }

    public UIButton mInviteSearchTab;
    public UIButton mSentInvitesTab;
    public UIButton mApplicantsTab;

    public GameObject mInviteSearchRoot;
    public GameObject mSentInvitesRoot;
    public GameObject mApplicantsRoot;

    public PageTabsMonitor mPageTabsMonitor;

    public InvitesSearchPage mInvitesSearchPage = new InvitesSearchPage();
    public SentInvitesPage mSentInvitesPage = new SentInvitesPage();
    public ApplicantsPage mApplicantsPage = new ApplicantsPage();

    /// <summary>
    /// Every listed action routes to the same handler, which rebuilds both the sent and applicant
    /// lists.
    /// </summary>
    private void RegisterListener()
    {
        MessageHub.inst.GetPortByAction("apply_alliance").AddEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("join_alliance").AddEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("revoke_apply_alliance").AddEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("accept_alliance_invite").AddEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("deny_alliance_invite").AddEvent(OnChangedPushEvent);
    }

    /// <summary>
    /// Must remove exactly the handlers added in RegisterListener; OnHide calls it.
    /// </summary>
    private void UnregisterListener()
    {
        MessageHub.inst.GetPortByAction("apply_alliance").RemoveEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("join_alliance").RemoveEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("revoke_apply_alliance").RemoveEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("accept_alliance_invite").RemoveEvent(OnChangedPushEvent);
        MessageHub.inst.GetPortByAction("deny_alliance_invite").RemoveEvent(OnChangedPushEvent);
    }

    private void OnChangedPushEvent(object data)
    {
        Refresh();
    }

    /// <summary>
    /// The search results are not touched here; only the two database-backed lists are rebuilt.
    /// </summary>
    private void Refresh()
    {
        UpdateSentInvitations();
        UpdateApplicants();
    }

    /// <summary>
    /// Tab 0 only switches visibility and keeps the last search results. Tabs 1 and 2 rebuild their
    /// list each time they are shown. Any other index changes nothing.
    /// </summary>
    private void OnTabSelected(int selectedTab)
    {
        switch (selectedTab)
        {
            case 0:
                mInviteSearchRoot.SetActive(true);
                mSentInvitesRoot.SetActive(false);
                mApplicantsRoot.SetActive(false);
                break;
            case 1:
                mInviteSearchRoot.SetActive(false);
                mSentInvitesRoot.SetActive(true);
                mApplicantsRoot.SetActive(false);
                UpdateSentInvitations();
                break;
            case 2:
                mInviteSearchRoot.SetActive(false);
                mSentInvitesRoot.SetActive(false);
                mApplicantsRoot.SetActive(true);
                UpdateApplicants();
                break;
        }
    }

    /// <summary>
    /// Clears the input, disables the search button and destroys all spawned result rows.
    /// </summary>
    private void ResetSearchPage()
    {
        mInvitesSearchPage.mSearchInput.defaultText = "TAP HERE TO SEARCH";
        mInvitesSearchPage.mSearchInput.value = string.Empty;
        mInvitesSearchPage.mSearchButton.isEnabled = false;

        foreach(var go in mInvitesSearchPage.mSearchResultList)
        {
            GameObject.Destroy(go);
        }
        mInvitesSearchPage.mSearchResultList.Clear();
    }

    /// <summary>
    /// Search needs at least 3 characters. For example "ab" keeps the button disabled and "abc"
    /// enables it.
    /// </summary>
    public void OnSearchInputChanged()
    {
        string content = mInvitesSearchPage.mSearchInput.value;

        if (content.Length >= 3)
        {
            mInvitesSearchPage.mSearchButton.isEnabled = true;
        }
        else
        {
            mInvitesSearchPage.mSearchButton.isEnabled = false;
        }
    }

    public void OnSearch()
    {
        // Destroy takes effect only at the end of the frame, so each row is detached first to keep
        // it out of the table's next Reposition.
        foreach (var go in mInvitesSearchPage.mSearchResultList)
        {
            go.transform.parent = null;
            GameObject.Destroy(go);
        }
        mInvitesSearchPage.mSearchResultList.Clear();

        Hashtable postData = new Hashtable();
        postData.Add("context", mInvitesSearchPage.mSearchInput.value);
        MessageHub.inst.GetPortByAction("Alliance:searchUserByAlliance").SendRequest(postData, AllianceMemberListCallback);
    }

    /// <summary>
    /// If the response is not an ArrayList the old rows are already gone and nothing is added. Each
    /// entry spawns a row that calls OnInviteSucceed after a successful invite.
    /// </summary>
    private void AllianceMemberListCallback(bool ret, object data)
    {
        var list = data as ArrayList;
        if (list == null)
        {
            return;
        }

        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i] as Hashtable;

            var go = Utils.DuplicateGOB(mInvitesSearchPage.mSearchItemPrefab);
            var panel = go.GetComponent<AllianceInviteSearchPanel>();
            mInvitesSearchPage.mSearchResultList.Add(panel.gameObject);
            panel.gameObject.SetActive(true);
            panel.onInviteSucceed += OnInviteSucceed;

            long uid = 0;
            DatabaseTools.UpdateData(item, "uid", ref uid);
            string name = string.Empty;
            DatabaseTools.UpdateData(item, "name", ref name);
            long power = 0;
            DatabaseTools.UpdateData(item, "power", ref power);
            // Level defaults to 1 and the other fields default to 0 or empty when the entry lacks
            // that key.
            long level = 1;
            DatabaseTools.UpdateData(item, "level", ref level);
            long portrait = 0;
            DatabaseTools.UpdateData(item, "portrait", ref portrait);

            panel.SetDetails(uid,name,power,level,portrait);
        }

        mInvitesSearchPage.mTable.Reposition();
        mInvitesSearchPage.mScrollView.ResetPosition();
    }

    private void OnInviteSucceed()
    {
        Refresh();
    }

    /// <summary>
    /// Only entries of the player's alliance with status inviting are shown. The placeholder
    /// appears when none match.
    /// </summary>
    private void UpdateSentInvitations()
    {
        foreach (var go in mSentInvitesPage.mSearchResultList)
        {
            go.transform.parent = null;
            GameObject.Destroy(go);
        }
        mSentInvitesPage.mSearchResultList.Clear();

        // Both lists read the same alliance records and split them by status, so one record
        // appears on at most one of the two pages.
        List<AllianceInvitedApplyData> list = DBManager.inst.DB_AllianceInviteApply.GetDataByAllianceId(PlayerData.inst.allianceId);
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i];
            if (item.status == AllianceInvitedApplyData.Status.inviting)
            {
                var go = Utils.DuplicateGOB(mSentInvitesPage.mSentInviteItemPrefab);
                var panel = go.GetComponent<AllianceInvitesRevokePanel>();
                mSentInvitesPage.mSearchResultList.Add(panel.gameObject);
                panel.gameObject.SetActive(true);
                panel.onRevoke += OnRevoke;

                panel.SetDetails(item);
                count++;
            }
        }

        mSentInvitesPage.mTable.Reposition();
        mSentInvitesPage.mScrollView.ResetPosition();

        mSentInvitesPage.mNoDataItemPrefab.SetActive(count == 0);
    }

    private void OnRevoke()
    {
        UpdateSentInvitations();
    }

    /// <summary>
    /// Shows entries with status asking. The badge is shown only for a positive count and its label
    /// is set to that count, e.g. 2 pending applications show a badge with 2.
    /// </summary>
    private void UpdateApplicants()
    {
        foreach (var go in mApplicantsPage.mSearchResultList)
        {
            go.transform.parent = null;
            GameObject.Destroy(go);
        }
        mApplicantsPage.mSearchResultList.Clear();

        List<AllianceInvitedApplyData> list = DBManager.inst.DB_AllianceInviteApply.GetDataByAllianceId(PlayerData.inst.allianceId);
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            var item = list[i];
            if (item.status == AllianceInvitedApplyData.Status.asking)
            {
                var go = Utils.DuplicateGOB(mApplicantsPage.mApplicantItemPrefab);

                var panel = go.GetComponent<AllianceApplicantsPanel>();
                mApplicantsPage.mSearchResultList.Add(panel.gameObject);
                panel.gameObject.SetActive(true);
                panel.onAccept += OnAccept;
                panel.onDeny += OnDeny;

                panel.SetDetails(item);
                count++;
            }
        }

        mApplicantsPage.mTable.Reposition();
        mApplicantsPage.mScrollView.ResetPosition();

        mApplicantsPage.mNoDataItemPrefab.SetActive(count == 0);

        mApplicantsPage.mBadge.SetActive(count > 0);
        mApplicantsPage.mBadge.GetComponent<LabelBinder>().SetLabels(count);
    }

    private void OnAccept()
    {
        UpdateApplicants();
    }

    private void OnDeny()
    {
        UpdateApplicants();
    }

    public void OnDlgClosePressed()
    {
        UI.UIManager.inst.BackToPreDlg(null);
    }

    /// <summary>
    /// Tab handler is subscribed before selecting tab 0, so the selection runs through
    /// OnTabSelected. Applicants are rebuilt even though tab 0 is shown, so the badge is correct on
    /// open.
    /// </summary>
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        mPageTabsMonitor.onTabSelected += OnTabSelected;

        mPageTabsMonitor.SetCurrentTab(0, true);

        ResetSearchPage();
        UpdateApplicants();
        RegisterListener();
    }

    /// <summary>
    /// Undoes the tab subscription and push listeners added in OnShow, so a later OnShow does not
    /// stack duplicate handlers.
    /// </summary>
    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        mPageTabsMonitor.onTabSelected -= OnTabSelected;

        UnregisterListener();
    }
}
