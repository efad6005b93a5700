/*
 * Shows the total ranking's first-place rewards as icons cloned from a template into a grid, with
 * item tips on tap and hold, built only on the first UpdateUI call. The two history buttons open
 * the same rank popup in non-step mode. The all-rewards button opens the reward popup in total
 * mode, all with the stored data.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class ActivityTotalRank : MonoBehaviour
{
    public Icon template1;
    public Icon template2;
    public UIGrid grid;
    public UIScrollView scrollView;
    public UILabel rankLabel;
    private bool inited = false;

    private ActivityBaseData data;

    public void UpdateUI(ActivityBaseData data)
    {
        if (inited)
        {
            return;
        }
        this.data = data;
        ClearGrid();
        rankLabel.text = string.Format(Utils.XLAT("event_rank_num"), 1);
        // The data must be a RoundActivityData, since the cast result is used without a null
        // check.
        RoundActivityData roundData = data  as RoundActivityData;
        List<long> topRewards = roundData.TotalRankTopOneItems;
        Dictionary<long, long> rewardsDic = roundData.TotalRankTopOneRewardItems;
        rankLabel.text = string.Format(Utils.XLAT("event_rank_num"), 1);
        for (int i = 0; i < topRewards.Count; i++)
        {

            long itemID = topRewards[i];
            // Each listed item id must be a key in the reward dictionary.
            long count = rewardsDic[itemID];
            GameObject inst = NGUITools.AddChild(grid.gameObject, template1.gameObject);
            inst.SetActive(true);
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
            Icon item = inst.GetComponent<Icon>();
            IconData itemData = new IconData(itemInfo.ImagePath, new string[2] { itemInfo.LocName, "X" + count.ToString() });
            itemData.Data = itemID;
            item.OnIconClickDelegate = OnIconClick;
            item.OnIconPressDelegate = OnIconPress;
            item.OnIconRelaseDelegate = OnIconRelease;
            item.FeedData(itemData);
        }
        grid.Reposition();
        // The scroll reset is deferred a little so it runs after the grid reposition above.
        Utils.ExecuteInSecs(0.01f, () =>
        {
            this.scrollView.ResetPosition();
        });
        inited = true;
    }

    private void OnIconClick(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null)
        {
            long itemID = (long)iconData.Data;
            Utils.ShowItemTip(itemID, icon.mBorder);
        }
    }

    private void OnIconPress(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null)
        {
            long itemID = (long)iconData.Data;
            Utils.DelayShowTip(itemID, icon.mBorder);
        }
    }

    private void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    /// <summary>
    /// Opens the rank popup with isStepRank false; OnStrongestHistoryBtnClick opens the same popup
    /// with the same parameters.
    /// </summary>
    public void OnHistoryRankBtnClick()
    {
        TimeLimitActivityRankPopup.Parameter param = new TimeLimitActivityRankPopup.Parameter();
        param.isStepRank = false;
        param.data = this.data;
        UIManager.inst.OpenPopup("Activity/ActivityRankPopup", param);
    }

    public void OnStrongestHistoryBtnClick()
    {
        TimeLimitActivityRankPopup.Parameter param = new TimeLimitActivityRankPopup.Parameter();
        param.isStepRank = false;
        param.data = this.data;
        UIManager.inst.OpenPopup("Activity/ActivityRankPopup", param);
    }

    /// <summary>
    /// Passes isTotalReward as true, where the stage panel passes false.
    /// </summary>
    public void OnAllRewardBtnClick()
    {
        TimeLimitAllRewardPopup.Parameter param = new TimeLimitAllRewardPopup.Parameter();
        param.isTotalReward = true;
        param.subTitleString = Utils.XLAT("event_overall_rankings_name");
        param.data = this.data;
        UIManager.inst.OpenPopup("Activity/TimeLimitAllRewardPopup", param);
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }
}
