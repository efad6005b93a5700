/*
 * Shows a collapsible header that lists the users holding a pending ("asking") invite or apply
 * record for one alliance, along with their count. SetData stores the alliance, the expand state
 * and the change callback. UpdateUI then builds the rows once from the invite/apply table and the
 * user table, and toggles the grid and icons. After that, handlers on apply create/remove and on
 * member create keep m_ItemDict (keyed by user uid) in step, and they call the owner's callback
 * whenever a row changes. OnEnable and OnDisable attach and detach those handlers, so they run
 * only while the object is active.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

public class AllianceCandidateRankHeader : MonoBehaviour, IAllianceRankHeader, IOnlineUpdateable {
    public UILabel m_RankName;
    public UILabel m_RankLevel;
    public UILabel m_Members;
    public UISprite m_Collapsed;
    public UISprite m_Expanded;
    public UIGrid m_Grid;
    public GameObject m_ItemPrefab;

    private AllianceData m_AllianceData;
    private bool m_IsExpanded;
    private System.Action m_OnChanged;
    private bool m_Initialized = false;

    /// <summary>
    /// One renderer per candidate, keyed by user uid; its Count is the figure written to m_Members.
    /// </summary>
    private Dictionary<long, IMemberItemRenderer> m_ItemDict = new Dictionary<long, IMemberItemRenderer>();

    public void SetData(AllianceData allianceData, int title, bool expand, System.Action onChanged) {
        // Handlers are removed while m_AllianceData still points at the old alliance, because the
        // member-create handler hangs on that alliance's own members collection and would
        // otherwise stay attached to it.
        UnregisterListeners();
        m_AllianceData = allianceData;
        m_IsExpanded = expand;
        m_OnChanged = onChanged;

        // SetData can run while the object is already enabled; OnEnable registers otherwise, so the
        // handlers are added only once.
        if (isActiveAndEnabled) {
            RegisterListeners();
        }
        UpdateUI();
    }

    public void SetNominate(bool nominate) {
    }

    public void OnHeaderClick() {
        // Flips the expand state, redraws, then notifies the owner so it can react to the changed
        // header.
        m_IsExpanded = !m_IsExpanded;
        UpdateUI();

        if (m_OnChanged != null) {
            m_OnChanged();
        }
    }

    public void UpdateOnlineStatus(List<long> status) {
        // Passes the same uid list to every candidate renderer currently held.
        Dictionary<long, IMemberItemRenderer>.Enumerator it = m_ItemDict.GetEnumerator();
        while (it.MoveNext()) {
            IMemberItemRenderer item = it.Current.Value;
            item.UpdateOnlineStatus(status);
        }
    }

    /// <summary>
    /// Explicit interface member that exposes the MonoBehaviour's own gameObject through
    /// IOnlineUpdateable.
    /// </summary>
    GameObject IOnlineUpdateable.gameObject {
        get { return gameObject; }
    }

    private void UpdateUI() {
        // Building the list first makes the count label below reflect it on the very first draw.
        InitOnce();

        m_Grid.gameObject.SetActive(m_IsExpanded);
        m_Grid.Reposition();
        m_RankName.text = m_AllianceData.GetTitleName(0);
        m_RankLevel.text = DB.AllianceTitle.TitleToRank(0);
        m_Collapsed.gameObject.SetActive(!m_IsExpanded);
        m_Expanded.gameObject.SetActive(m_IsExpanded);
        m_Members.text = m_ItemDict.Count.ToString();
    }

    private void ClearList() {
        foreach (IMemberItemRenderer item in m_ItemDict.Values) {
            // Destroy is deferred to the end of the frame, so unparenting first takes the row out
            // of the grid at once.
            item.gameObject.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }

        m_ItemDict.Clear();
    }

    private void InitOnce() {
        // The flag is set on the first draw only; later SetData calls redraw labels but do not
        // rebuild rows, which from then on change only through the event handlers.
        if (!m_Initialized) {
            m_Initialized = true;

            ClearList();
            List<AllianceInvitedApplyData> mydatainfoAry = DBManager.inst.DB_AllianceInviteApply.GetDataByAllianceId(m_AllianceData.allianceId);
            for (int i = 0; i < mydatainfoAry.Count; ++i) {
                AllianceInvitedApplyData applyData = mydatainfoAry[i];
                if (applyData.status == AllianceInvitedApplyData.Status.asking) {
                    UserData user = DBManager.inst.DB_User.Get(applyData.uid);
                    if (user != null) {
                        AddItem(user);
                    }
                }
            }
        }
    }

    private void AddItem(UserData user) {
        GameObject goItem = Utils.DuplicateGOB(m_ItemPrefab);
        goItem.SetActive(true);

        // The prefab must carry an IMemberItemRenderer component, or renderer is null and SetData
        // throws.
        IMemberItemRenderer renderer = goItem.GetComponent<IMemberItemRenderer>();
        renderer.SetData(m_AllianceData, user, 0);

        // Dictionary.Add throws on an existing uid, so callers must pass a user not yet listed.
        m_ItemDict.Add(user.uid, renderer);
    }

    #region Message handling
    private void OnEnable() {
        RegisterListeners();
    }

    private void OnDisable() {
        UnregisterListeners();
    }

    private void RegisterListeners() {
        // OnEnable can run before SetData, when there is no alliance yet; in that case SetData
        // registers later.
        if (m_AllianceData != null) {
            DBManager.inst.DB_AllianceInviteApply.onDataCreate += OnCandidateCreate;
            DBManager.inst.DB_AllianceInviteApply.onDataRemove += OnCandidateRemove;
            m_AllianceData.members.onDataCreate += OnMemberCreate;
        }
    }

    private void UnregisterListeners() {
        // Skipped while the engine is unavailable or shutting down, so DBManager is not reached
        // during teardown.
        if (m_AllianceData != null && GameEngine.IsAvailable && !GameEngine.IsShuttingDown) {
            DBManager.inst.DB_AllianceInviteApply.onDataCreate -= OnCandidateCreate;
            DBManager.inst.DB_AllianceInviteApply.onDataRemove -= OnCandidateRemove;
            m_AllianceData.members.onDataCreate -= OnMemberCreate;
        }
    }

    private void OnMemberCreate(AllianceMemberData member) {
        if (m_AllianceData.allianceId == member.allianceId) {
            //in this case, he/she is not candidate anymore
            RemoveMember(member.uid);
        }
        // The count label is refreshed even when the event concerns another alliance.
        m_Members.text = m_ItemDict.Count.ToString();
    }

    private void OnCandidateCreate(long uid, long allianceId) {
        if (m_AllianceData.allianceId == allianceId) {
            // The record is read back to check its status; only "asking" records get a row.
            AllianceInvitedApplyData apply = DBManager.inst.DB_AllianceInviteApply.Get(allianceId, uid);
            if (apply.status == AllianceInvitedApplyData.Status.asking) {
                UserData user = DBManager.inst.DB_User.Get(uid);
                CreateMember(user);
            }
        }
        m_Members.text = m_ItemDict.Count.ToString();
    }

    private void OnCandidateRemove(long uid, long allianceId) {
        if (m_AllianceData.allianceId == allianceId) {
            // The record is looked up again, and the row is removed only when its status is
            // "asking"; RemoveMember ignores uids that have no row.
            AllianceInvitedApplyData apply = DBManager.inst.DB_AllianceInviteApply.Get(allianceId, uid);
            if (apply.status == AllianceInvitedApplyData.Status.asking) {
                RemoveMember(uid);
            }
        }
        m_Members.text = m_ItemDict.Count.ToString();
    }

    private void CreateMember(UserData user) {
        // A user missing from the local table is skipped, as in InitOnce; the duplicate check stops
        // repeated create events from adding the same user twice, since Dictionary.Add would throw.
        if (user != null && !m_ItemDict.ContainsKey(user.uid)) {
            AddItem(user);
            m_Grid.Reposition();
            if (m_OnChanged != null) {
                m_OnChanged();
            }
        }
    }

    private void RemoveMember(long uid) {
        if (m_ItemDict.ContainsKey(uid)) {
            IMemberItemRenderer item = m_ItemDict[uid];
            // Deactivating hides the row this frame, since Destroy only takes effect later.
            item.gameObject.SetActive(false);
            item.gameObject.transform.parent = null;
            GameObject.Destroy(item.gameObject);
            m_ItemDict.Remove(uid);
            m_Grid.Reposition();

            if (m_OnChanged != null) {
                m_OnChanged();
            }
        }
    }
    #endregion
}
