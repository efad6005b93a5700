/*
 * Lets the player pick mail recipients from their contacts or their alliance members, chosen by
 * two toggles. The caller's targets list is used directly as the selection: each row's renderer
 * adds or removes its player name in it, and OnConfirm closes the popup and hands that same list
 * to the callback. Switching tabs destroys the current rows, sends a server request, and rebuilds
 * rows from the local database only if the request succeeds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UI;

public class MailSelectionPopup : Popup
{
    public class Parameter : PopupParameter
    {
        /// <summary>
        /// Receives the selected names on confirm.
        /// </summary>
        public Action<List<string>> callback;
        /// <summary>
        /// Names already chosen; the popup edits this list in place.
        /// </summary>
        public List<string> targets;
    }

    public GameObject m_ItemPrefab;
    public UIScrollView m_ScrollView;
    public UIGrid m_Grid;
    public GameObject m_NoContacts;
    public UIToggle[] m_Toggles;
    public UILabel m_Tip;

    private Parameter m_Parameter;
    /// <summary>
    /// Stays -1 until a tab is shown, so the first toggle change always loads a tab.
    /// </summary>
    private int m_SelectedIndex = -1;

    private List<MailSelectionRenderer> m_ItemList = new List<MailSelectionRenderer>();
    private List<string> m_TargetNames = new List<string>();

    #region Override

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);

        m_Parameter = orgParam as Parameter;
        if (m_Parameter != null && m_Parameter.targets != null)
        {
            // A reference copy, so the caller's list sees every change the rows make.
            m_TargetNames = m_Parameter.targets;
        }
        // Starts on the first toggle, which OnToggleChanged treats as the contacts tab.
        m_Toggles[0].Set(true);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        ClearData();
    }

    #endregion

    public void OnToggleChanged()
    {
        int index = GetSelectedIndex();
        // Ignores selecting the current tab again, and the moment when no toggle is on.
        if(m_SelectedIndex != index && index != -1)
        {
            m_SelectedIndex = index;
            switch(m_SelectedIndex)
            {
                case 0:
                    GotoContacts();
                    break;
                case 1:
                    GotoMembers();
                    break;
            }
        }
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnConfirm()
    {
        // The popup closes before the callback runs; without a callback, confirming only closes
        // it.
        OnClosePressed();
        if (m_Parameter != null && m_Parameter.callback != null)
        {
            m_Parameter.callback(m_TargetNames);
        }
    }

    #region Private

    private int GetSelectedIndex()
    {
        for(int i = 0; i < m_Toggles.Length; ++i)
        {
            if(m_Toggles[i].value)
            {
                return i;
            }
        }
        return -1;
    }

    private void GotoContacts()
    {
        ClearData();
        m_Tip.text = Utils.XLAT("placeholder_no_contacts_description");
        // Rows are built only after a successful request; on failure the grid stays empty.
        MessageHub.inst.GetPortByAction("Player:loadContacts").SendRequest(null, (ret, data) =>
        {
            if(ret)
            {
                UpdateContacts();
            }
        }, true);
    }

    private void GotoMembers()
    {
        ClearData();
        m_Tip.text = Utils.XLAT("placeholder_no_alliance_description");
        System.Collections.Hashtable postData = new System.Collections.Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(postData, (ret, data) =>
        {
            if (ret)
            {
                UpdateMembers();
            }
        }, true);
    }

    private void UpdateContacts()
    {
        List<long> ids = DB.DBManager.inst.DB_Contacts.friends;
        for (int i = 0; i < ids.Count; ++i)
        {
            var data = DB.DBManager.inst.DB_User.Get(ids[i]);
            var go = Utils.DuplicateGOB(m_ItemPrefab, m_Grid.transform);
            go.SetActive(true);

            var renderer = go.GetComponent<MailSelectionRenderer>();
            renderer.SetData(data.PortraitIconPath, data.Icon, data.LordTitle, data.userName_Kingdom_Alliance_Name, data.userName, m_TargetNames);
            m_ItemList.Add(renderer);
        }

        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
        m_NoContacts.SetActive(m_ItemList.Count == 0);
    }

    private void UpdateMembers()
    {
        var info = DB.DBManager.inst.DB_Alliance.Get(PlayerData.inst.allianceId);
        if (info != null)
        {
            var members = info.members;
            foreach (var item in members.datas)
            {
                var member = item.Value;
                // Only members with status 0 are listed, and the player is left out.
                if (member.status == 0)
                {
                    var data = DB.DBManager.inst.DB_User.Get(member.uid);
                    if (data.uid != PlayerData.inst.uid)
                    {
                        string rank = DB.AllianceTitle.TitleToRank(member.title);
                        var go = Utils.DuplicateGOB(m_ItemPrefab, m_Grid.transform);
                        go.SetActive(true);

                        var renderer = go.GetComponent<MailSelectionRenderer>();
                        // The row shows rank and name, but the selection stores only the plain
                        // user name.
                        renderer.SetData(data.PortraitIconPath, data.Icon, data.LordTitle, string.Format("{0} - {1}", rank, data.userName), data.userName, m_TargetNames);
                        m_ItemList.Add(renderer);
                    }
                }
            }
        }

        m_Grid.Reposition();
        m_ScrollView.ResetPosition();
        m_NoContacts.SetActive(m_ItemList.Count == 0);
    }

    private void ClearData()
    {
        foreach(var render in m_ItemList)
        {
            render.gameObject.SetActive(false);
            // Destroy takes effect later in the frame, so the row is unparented first to leave the
            // grid at once, before the next Reposition.
            render.transform.parent = null;
            GameObject.Destroy(render.gameObject);
        }
        m_ItemList.Clear();
    }

    #endregion
}
