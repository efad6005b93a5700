/*
 * Renders one rank group in the mutual-aid list: a header with the rank name, rank level and
 * member count, and a grid of member renders that can expand and collapse. FeedData stores the
 * title, members and initial expand state, updates the header, then spawns one member render per
 * entry. A header click flips the state, refreshes the children and grid, and notifies the owner
 * through groupHeaderClickedEvent. ClearData disposes and destroys the member renders.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using System;

public class MutualAidGroupRender : MonoBehaviour {
    public UILabel m_RankName;
    public UILabel m_RankLevel;
    public UILabel m_Members;
    public UISprite m_Collapsed;
    public UISprite m_Expanded;
    public UIGrid m_Grid;
    public GameObject m_ItemPrefab;

    //events
    public Action groupHeaderClickedEvent;

    //data
    private int title;
    private bool expand;
    private List<MutualAidMemberData> memberDatas;
    private List<MutualAidMemberRender> renderList = 
        new List<MutualAidMemberRender>();

    /// <summary>
    /// The datas argument must not be null, because UpdateUI and InitMembers both read its Count.
    /// </summary>
    public void FeedData(int title, List<MutualAidMemberData> datas, bool expand)
    {
        this.title = title;
        this.memberDatas = datas;
        this.expand = expand;

        UpdateUI();
        InitMembers();
    }

    private void InitMembers()
    {
        for (int i = 0; i < memberDatas.Count; i++)
        {
            GameObject obj = GameObject.Instantiate(m_ItemPrefab);
            obj.transform.parent = m_Grid.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.SetActive(true);

            MutualAidMemberRender render = obj.GetComponent<MutualAidMemberRender>();
            render.FeedData(memberDatas[i]);
            renderList.Add(render);
        }

        // The member objects are created even when collapsed. Only the grid's active state and a
        // reposition depend on expand.
        if (expand)
        {
            m_Grid.gameObject.SetActive(true);
            m_Grid.Reposition();
        }
        else
        {
            m_Grid.gameObject.SetActive(false);
        }
    }


    private void UpdateUI()
    {
        // The rank name is set only when the player has alliance data. Otherwise the label keeps
        // its previous text.
        if (PlayerData.inst.allianceData != null)
        {
            m_RankName.text = PlayerData.inst.allianceData.GetTitleName(title);
        }

        m_RankLevel.text = DB.AllianceTitle.TitleToRank(title);
        m_Members.text = memberDatas.Count.ToString();
        m_Expanded.gameObject.SetActive(expand);
        m_Collapsed.gameObject.SetActive(!expand);
    }

    public void OnGroupHeaderClicked()
    {
        expand = !expand;
        m_Expanded.gameObject.SetActive(expand);
        m_Collapsed.gameObject.SetActive(!expand);
        m_Grid.gameObject.SetActive(expand);

        // The member renders reposition their own children before the grid is repositioned, and
        // then the owner is notified so the outer table can restack.
        RepositionChilds();

        m_Grid.Reposition();

        if (groupHeaderClickedEvent != null)
        {
            groupHeaderClickedEvent();
        }
    }

    private void RepositionChilds()
    {
        for (int i = 0; i < renderList.Count; i++)
        {
            renderList[i].RepositionChilds();
        }
    }

    public void ClearData()
    {
        for (int i = 0; i < renderList.Count; i++)
        {
            renderList[i].transform.parent = null;
            renderList[i].gameObject.SetActive(false);
            renderList[i].Dispose();
            GameObject.Destroy(renderList[i].gameObject);
        }

        renderList.Clear();
    }

}
