/*
 * Shows a popup that explains alliance war rewards, with one group row for each reward tier.
 * OnOpen takes the tier list from the parameter. UpdateUI sets the title and tip text. UpdateView
 * clones groupTemplate under the table once per tier and fills an AllianceRewardGroupData with the
 * rank range, fund, honor and two item-to-count maps. Each row it creates is kept in grouplist so
 * that OnClose can detach and destroy it. OnClose must therefore run between two openings, or the
 * new rows are added beside the old ones.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
public class AllianceRewardInstructionPopup : Popup
{
    //-------------------Variable------------------
    public class Parameter : Popup.PopupParameter
    {
        public RoundData _RoundData;
        public List<AllianceRewardsInfo> AllRewardData = new List<AllianceRewardsInfo>();
    }
    const string TITLE = "alliance_warfare_reward_rules_title";
    const string TIP_DIS = "alliance_warfare_reward_rules_description";
    public UILabel popupTitle;
    public UILabel tip;
    //----for reward----
    public UITable table;
    public UIScrollView scrollView;
    public GameObject groupTemplate;
    List<AllianceRewardsInfo> dataList;
    private Parameter _parameter;

    /// <summary>
    /// Holds the rows created by UpdateView. ClearData empties it, so it only holds rows from the
    /// current opening.
    /// </summary>
    List<AllianceRewardGroupRender> grouplist = new List<AllianceRewardGroupRender>();
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        _parameter = orgParam as Parameter;
        dataList = _parameter.AllRewardData;
        // Without a tier list the method returns before UpdateUI, so the title, tip and rows keep
        // whatever they showed before.
        if (dataList == null)
            return;
        UpdateUI();
    }
    void UpdateUI()
    {
        string roundStr = string.Empty;
        if (null != _parameter._RoundData)
        {
            // The round name in parentheses goes in front of the localized title. For example, a
            // round named "Final" gives "(Final)" followed by the title text. Without RoundData
            // only the title is shown.
            roundStr = string.Format("({0})", _parameter._RoundData.RoundName);
        }

        popupTitle.text = roundStr + Utils.XLAT(TITLE);
        tip.text = Utils.XLAT(TIP_DIS);
        UpdateView();
        // This runs after the rows are built and the table is repositioned, so the scroll view
        // resets against the final content.
        scrollView.ResetPosition();
    }
    void UpdateView()
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            // Instantiate copies the template's active state, so the clone is activated
            // explicitly. Its position is zeroed and its scale set to one so that the table alone
            // decides where it sits.
            GameObject goitem = GameObject.Instantiate(groupTemplate);
            goitem.transform.parent = table.transform;
            goitem.transform.localPosition = Vector3.zero;
            goitem.transform.localScale = Vector3.one;

            goitem.SetActive(true);
            AllianceRewardGroupRender groupRender = goitem.GetComponent<AllianceRewardGroupRender>();
            AllianceRewardGroupData groupData = new AllianceRewardGroupData();
            groupData.rankMin = dataList[i].rank_min;
            groupData.rankMax = dataList[i].rank_max;
            groupData.fund = dataList[i].fund;
            groupData.honor = dataList[i].honor;

            Dictionary<ItemStaticInfo, int> allianceItem = new Dictionary<ItemStaticInfo, int>();
            Dictionary<ItemStaticInfo, int> individualItem = new Dictionary<ItemStaticInfo, int>();
            List<Reward.RewardsValuePair> allianceRewardList = dataList[i].allianceRewards.GetRewards();
            for (int j = 0; j < allianceRewardList.Count; j++)
            {
                var rpair = allianceRewardList[j];
                // A pair becomes an item only when both its id and its count are positive and the
                // item table resolves the id; every other pair is dropped silently. Each resolved
                // item may appear only once per list, because Dictionary.Add rejects a repeated
                // key.
                if (rpair.internalID > 0 && rpair.value > 0)
                {
                    ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(rpair.internalID);
                    int itemNumber = rpair.value;
                    if (staticInfo != null)
                        allianceItem.Add(staticInfo, itemNumber);
                }
            }
            groupData.allianceRewards = allianceItem;

            List<Reward.RewardsValuePair> individualRewardList = dataList[i].individualRewards.GetRewards();
            for (int j = 0; j < individualRewardList.Count; j++)
            {
                var rpair = individualRewardList[j];
                // This uses the same filter and the same one-entry-per-item rule as the alliance
                // rewards above.
                if (rpair.internalID > 0 && rpair.value > 0)
                {
                    ItemStaticInfo staticInfo = ConfigManager.inst.DB_Items.GetItem(rpair.internalID);
                    int itemNumber = rpair.value;
                    {
                        if (staticInfo != null)
                            individualItem.Add(staticInfo, itemNumber);
                    }
                }
            }
            groupData.individualRewards = individualItem;
            groupRender.FeedData(groupData);
            grouplist.Add(groupRender);
        }

        // All new rows are laid out once, after the loop has finished.
        table.Reposition();
    }
    public override void OnClose(UIControler.UIParameter orgParam)
    {
        ClearData();
    }
    void ClearData()
    {
        for (int i = 0; i < grouplist.Count; i++)
        {
            // Detaching first removes the row from the table at once, because Destroy only takes
            // effect at the end of the frame.
            grouplist[i].gameObject.transform.parent = null;
            grouplist[i].ClearData();
            grouplist[i].gameObject.SetActive(false);
            Destroy(grouplist[i].gameObject);
        }
        grouplist.Clear();
    }
    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);

    }
}
