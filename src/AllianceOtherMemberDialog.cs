/*
 * Lists an alliance's members grouped by title. OnShow takes the alliance and the nominate flag
 * from its parameter and clears old headers. If an alliance is known, it shows the alliance's full
 * name and requests the member info. The reply rebuilds the headers from the local alliance
 * table's copy, falling back to the alliance that was passed in. BuildHeaders clones the header
 * prefab once per title, highest first. It passes nominate mode to headers that support it, and
 * the table is laid out again whenever a header reports a click.
 */
using System.Collections;
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

/// <summary>
/// The members of an alliance, one rank header per title from the high lord down
/// ("Alliance/AllianceOtherMemberDialog"). In nominate mode (choosing a king) a tapped member is
/// offered the throne instead of the member options.
/// </summary>
public class AllianceOtherMemberDialog : Dialog
{
    public class Parameter : DialogParameter
    {
        public AllianceData allianceData;

        /// <summary>
        /// A tap on a member appoints them king.
        /// </summary>
        public bool nominate;
    }

    public UILabel m_Title;
    public UIScrollView m_ScrollView;
    public UITable m_Table;

    /// <summary>
    /// Rank header template (an IAllianceRankHeader, e.g. AllianceMemberRankHeader).
    /// </summary>
    public GameObject m_HeaderPrefab;

    private readonly List<IAllianceRankHeader> _headers = new List<IAllianceRankHeader>();
    private AllianceData _alliance;
    private bool _nominate;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        Parameter param = orgParam as Parameter;
        // Without a parameter the previous alliance and mode are kept, so showing the dialog again
        // redraws the same list.
        if (param != null)
        {
            _alliance = param.allianceData;
            _nominate = param.nominate;
        }
        if (m_HeaderPrefab != null)
        {
            m_HeaderPrefab.SetActive(false);
        }
        ClearHeaders();
        if (_alliance == null)
        {
            return;
        }
        if (m_Title != null)
        {
            m_Title.text = _alliance.allianceFullName;
        }
        long allianceId = _alliance.allianceId;
        // The id is captured so the reply looks up this alliance even if _alliance is replaced
        // before the reply arrives.
        MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(Utils.Hash("alliance_id", allianceId), (ret, data) =>
        {
            // The reply is used whether or not the request succeeded; it is ignored only once the
            // dialog is destroyed or hidden.
            if (this == null || !IsShown)
            {
                return;
            }
            AllianceData fresh = DBManager.inst.DB_Alliance.Get(allianceId);
            if (fresh != null)
            {
                _alliance = fresh;
            }
            BuildHeaders();
        }, true);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearHeaders();
    }

    private void BuildHeaders()
    {
        ClearHeaders();
        int[] titles = { AllianceTitle.Highlord, AllianceTitle.Duke, AllianceTitle.Baron, AllianceTitle.Knight, AllianceTitle.Vassal };
        for (int i = 0; i < titles.Length; i++)
        {
            GameObject go = Utils.DuplicateGOB(m_HeaderPrefab, m_Table.transform);
            go.SetActive(true);
            // The non-generic lookup is needed because the header is found by an interface type; a
            // clone without such a component is destroyed and gets no header.
            IAllianceRankHeader header = go.GetComponent(typeof(IAllianceRankHeader)) as IAllianceRankHeader;
            if (header == null)
            {
                Destroy(go);
                continue;
            }
            AllianceMemberRankHeader rankHeader = header as AllianceMemberRankHeader;
            if (rankHeader != null)
            {
                rankHeader.SetNominate(_nominate);
            }
            // Only the first header, the high lord's, gets true for the third argument.
            header.SetData(_alliance, titles[i], i == 0, OnHeaderClicked);
            _headers.Add(header);
        }
        m_Table.Reposition();
        if (m_ScrollView != null)
        {
            m_ScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// The only response here to a header click is a fresh layout of the table.
    /// </summary>
    private void OnHeaderClicked()
    {
        m_Table.Reposition();
    }

    private void ClearHeaders()
    {
        foreach (IAllianceRankHeader header in _headers)
        {
            if (header != null && header.gameObject != null)
            {
                // Detached before Destroy so a Reposition later in the same frame no longer counts
                // the header, which stays alive until the frame ends.
                header.gameObject.transform.parent = null;
                Destroy(header.gameObject);
            }
        }
        _headers.Clear();
    }

    public void OnBackButtonClick()
    {
        UIManager.inst.BackToPreDlg();
    }
}
