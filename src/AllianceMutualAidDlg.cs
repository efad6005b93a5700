/*
 * Opens an alliance mutual-aid list that asks MutualAidPayload for alliance members when shown. In
 * the callback it builds one collapsible group render per title from the payload's TitleList and
 * MemberDic. It relays header clicks to table repositioning and can open a request popup for the
 * current player's own entry. On hide it unsubscribes from every group, clears it, and destroys
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class AllianceMutualAidDlg : UI.Dialog {
    public UILabel title;
    public UIScrollView scrollView;
    public UITable table;

    public GameObject groupTemplate;

    //data
    private List<MutualAidGroupRender> groupRenderList =
        new List<MutualAidGroupRender>();

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        MutualAidPayload.Instance.SendGetAllianceMembersRequest(CallbackHandler);

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);
        ClearData();
    }

    #region 界面刷新
    private void UpdateUI()
    {
        title.text = Utils.XLAT("marketplace_item_trade_uppercase_title");
    }

    #endregion

    /// <summary>
    /// Unity's overloaded null check returns early when the dialog was destroyed before the reply
    /// came back.
    /// </summary>
    private void CallbackHandler(bool ret, object data)
    {
        if (this == null)
        {
            return;
        }

        InitGroupDatas();

        UpdateUI();
    }

    private void InitGroupDatas()
    {
        List<int> titles = MutualAidPayload.Instance.TitleList;
        Dictionary<int, List<MutualAidMemberData>> memberDic =
            MutualAidPayload.Instance.MemberDic;
        for (int i = 0; i < titles.Count; i++)
        {
            // One group object is cloned per title and parented under the table at the origin with
            // unit scale.
            GameObject obj = GameObject.Instantiate(groupTemplate);
            obj.transform.parent = table.transform;
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localScale = Vector3.one;
            obj.SetActive(true);

            MutualAidGroupRender render = obj.GetComponent<MutualAidGroupRender>();
            render.groupHeaderClickedEvent += GroupHeaderClickedHandler;

            // A title with no entry in MemberDic still gets a group object, but it is never fed
            // data. A title equal to 6 starts expanded.
            if (memberDic.ContainsKey(titles[i]))
            {
                render.FeedData(titles[i], memberDic[titles[i]], titles[i] == 6);
            }

            groupRenderList.Add(render);
        }

        // The table is repositioned once all groups exist, and then the scroll view is reset to
        // its start.
        table.Reposition();
        scrollView.ResetPosition();
    }

    public void GroupHeaderClickedHandler()
    {
        // Runs after a group expands or collapses, so the table restacks the groups below it.
        table.Reposition();
    }

    public void OnSendBtnClicked()
    {
        MutualAidRequestPopup.Parameter data = new MutualAidRequestPopup.Parameter();
        data.memberData = GetSelfMutualData();
        UIManager.inst.OpenPopup("Alliance/MutualAidRequestPopup", data);
    }

    /// <summary>
    /// Scans every member list for the entry whose uid matches the current player. It returns null
    /// when none matches.
    /// </summary>
    private MutualAidMemberData GetSelfMutualData()
    {
        MutualAidMemberData data = null;

        Dictionary<int, List<MutualAidMemberData>> memberDic = 
            MutualAidPayload.Instance.MemberDic;

        foreach (var kvp in memberDic)
        {
            List<MutualAidMemberData> allianceMember = kvp.Value;

            for (int i = 0; i < allianceMember.Count; i++)
		    {
                if (allianceMember[i].memberData.uid == PlayerData.inst.uid)
                {
                    data = allianceMember[i];
                    // This break leaves only the inner loop, and the outer loop keeps scanning the
                    // remaining lists.
                    break;
                }
	        }
        }

        return data;
    }

    public void OnPlotBtnClicked()
    {
        Utils.OpenGeneralPlotPopup("marketplace_item_trade_story_title",
            "marketplace_item_trade_story_description",
            "Texture/GUI_Textures/trading_plot_banner");
    }

    private void ClearData()
    {
        for (int i = 0; i < groupRenderList.Count; i++)
        {
            groupRenderList[i].transform.parent = null;
            groupRenderList[i].gameObject.SetActive(false);
            groupRenderList[i].groupHeaderClickedEvent -= GroupHeaderClickedHandler;
            groupRenderList[i].ClearData();
            GameObject.Destroy(groupRenderList[i].gameObject);
        }

        groupRenderList.Clear();
    }

}
