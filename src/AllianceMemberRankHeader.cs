/*
 * Collapsible header for one alliance title that lists the members holding it. SetData stores the
 * alliance, title and expand state, and hooks the member table's create, update and remove events
 * while active. The list is built once from the member table, then kept current by those events,
 * keyed by uid. Header clicks toggle the grid, and any change to the list or to expansion calls
 * the onChanged callback so the owner can relayout. Online status is passed on to each item.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class AllianceMemberRankHeader : MonoBehaviour, IAllianceRankHeader, IOnlineUpdateable
{
    //
    // IAllianceRankHeader implement.
    //
    public void SetData(DB.AllianceData allianceData, int title, bool expand, Action onChanged)
    {
        // Old listeners come off first, because m_AllianceData may change and the old table's
        // events would otherwise still reach this header.
        UnregisterListeners();
        m_AllianceData = allianceData;
        m_Title = title;
        m_IsExpanded = expand;
        m_OnChanged = onChanged;

        // Registering here as well as in OnEnable covers data set after the object was enabled;
        // while disabled, OnEnable does the registering instead.
        if (isActiveAndEnabled)
        {
            RegisterListeners();
        }
        UpdateUI();
    }

    public void SetNominate(bool nominate)
    {
        m_Nominate = nominate;
    }

    //
    // Mono.
    //
    public void OnHeaderClick()
    {
        m_IsExpanded = !m_IsExpanded;
        UpdateUI();

        if (m_OnChanged != null)
        {
            m_OnChanged();
        }
    }

    public void UpdateOnlineStatus(List<long> status)
    {
        var enumerator = m_ItemDict.GetEnumerator();

        while (enumerator.MoveNext())
        {
            var obj = enumerator.Current.Value;
            obj.UpdateOnlineStatus(status);
        }
    }

    void UpdateUI()
    {
        // InitOnce runs before the labels are set, so the member count below includes the freshly
        // built items.
        InitOnce();

        // When collapsed the grid is hidden, but its items are still built and counted.
        m_Grid.gameObject.SetActive(m_IsExpanded);
        m_Grid.Reposition();

        m_RankName.text = m_AllianceData.GetTitleName(m_Title);
        m_RankLevel.text = DB.AllianceTitle.TitleToRank(m_Title);
        m_Collapsed.gameObject.SetActive(!m_IsExpanded);
        m_Expanded.gameObject.SetActive(m_IsExpanded);
        m_Members.text = m_ItemDict.Count.ToString();
    }

    void ClearList()
    {
        var enumerator = m_ItemDict.Values.GetEnumerator();

        while (enumerator.MoveNext())
        {
            var item = enumerator.Current;
            // The item is detached from its parent first because Destroy takes effect at the end
            // of the frame, and the grid would still see the child until then.
            item.gameObject.transform.parent = null;
            GameObject.Destroy(item.gameObject);
        }

        m_ItemDict.Clear();
    }

    void InitOnce()
    {
        // The list is built only on the first call; later SetData calls or clicks rely on the
        // member events to keep it current.
        if (!m_Initialized)
        {
            m_Initialized = true;
            ClearList();

            var enumerator = m_AllianceData.members.datas.Values.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var member = enumerator.Current;

                // Only members with status 0 and this header's title are listed; members without a
                // user record are skipped.
                if (member.status == 0 && member.title == m_Title)
                {
                    var user = DB.DBManager.inst.DB_User.Get(member.uid);

                    if (user != null)
                    {
                        AddItem(user);
                    }
                }
            }
        }
    }

    void AddItem(DB.UserData user)
    {
        var go = Utils.DuplicateGOB(m_ItemPrefab);
        go.SetActive(true);

        var item = go.GetComponent<IMemberItemRenderer>();
        item.SetData(m_AllianceData, user, m_Title);
        item.SetNominate(m_Nominate);
        // Dictionary.Add throws on a duplicate uid, so callers either check the key first or start
        // from a cleared list.
        m_ItemDict.Add(user.uid, item);
    }

    private void OnEnable()
    {
        RegisterListeners();
    }

    private void OnDisable()
    {
        UnregisterListeners();
    }

    void RegisterListeners()
    {
        if (m_AllianceData != null)
        {
            m_AllianceData.members.onDataCreate += OnMemberCreate;
            m_AllianceData.members.onDataUpdate += OnMemberUpdate;
            m_AllianceData.members.onDataRemoved += OnMemberRemoved;
        }
    }

    void UnregisterListeners()
    {
        if (m_AllianceData != null)
        {
            m_AllianceData.members.onDataCreate -= OnMemberCreate;
            m_AllianceData.members.onDataUpdate -= OnMemberUpdate;
            m_AllianceData.members.onDataRemoved -= OnMemberRemoved;
        }
    }

    void OnMemberCreate(DB.AllianceMemberData member)
    {
        if (member.status == 0 && member.title == m_Title)
        {
            CreateMember(member);
        }

        m_Members.text = m_ItemDict.Count.ToString();
    }

    void OnMemberUpdate(DB.AllianceMemberData member)
    {
        // An update adds the member when the status and title now match, and removes it otherwise.
        // CreateMember and RemoveMember ignore members that are already present or already absent.
        if (member.status == 0 && member.title == m_Title)
        {
            CreateMember(member);
        }
        else
        {
            RemoveMember(member);
        }

        m_Members.text = m_ItemDict.Count.ToString();
    }

    void OnMemberRemoved(DB.AllianceMemberData member)
    {
        RemoveMember(member);
        m_Members.text = m_ItemDict.Count.ToString();
    }

    void CreateMember(DB.AllianceMemberData member)
    {
        // This key check keeps repeated updates for an already listed member from adding it twice.
        if (!m_ItemDict.ContainsKey(member.uid))
        {
            // The callers check status; a missing user record is skipped as in InitOnce.
            var user = DB.DBManager.inst.DB_User.Get(member.uid);

            if (user == null)
            {
                return;
            }

            AddItem(user);

            m_Grid.Reposition();

            if (m_OnChanged != null)
            {
                m_OnChanged();
            }
        }
    }

    void RemoveMember(DB.AllianceMemberData member)
    {
        if (m_ItemDict.ContainsKey(member.uid))
        {
            var item = m_ItemDict[member.uid];
            // The item is deactivated and detached so the grid reposition right after skips it
            // before Destroy runs at frame end.
            item.gameObject.SetActive(false);
            item.gameObject.transform.parent = null;
            GameObject.Destroy(item.gameObject);
            m_ItemDict.Remove(member.uid);

            m_Grid.Reposition();

            if (m_OnChanged != null)
            {
                m_OnChanged();
            }
        }
    }


    //
    // Members.
    //
    public UILabel m_RankName;
    public UILabel m_RankLevel;
    public UILabel m_Members;
    public UISprite m_Collapsed;
    public UISprite m_Expanded;

    public UIGrid m_Grid;
    public GameObject m_ItemPrefab;

    Dictionary<long, IMemberItemRenderer> m_ItemDict = new Dictionary<long, IMemberItemRenderer>();
    DB.AllianceData m_AllianceData;
    int m_Title;
    bool m_IsExpanded;
    System.Action m_OnChanged;
    bool m_Initialized;
    bool m_Nominate;

    GameObject IOnlineUpdateable.gameObject
    {
        get
        {
            return gameObject;
        }
    }
}
