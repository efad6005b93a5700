/*
 * Shows the stage ranking's first-place rewards as icons cloned from a template into a grid, with
 * item tips on tap and hold. The content is built only on the first UpdateUI call; later calls
 * return at once. The button opens the all-rewards popup in stage mode with the same data.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;

public class ActivityStageRank : MonoBehaviour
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
        // The data must implement IRankUIRewardData, since the result of the cast is used without
        // a null check.
        IRankUIRewardData rewardData = data as IRankUIRewardData;
        ClearGrid();
        List<long> topRewards = rewardData.GetRankTopOneItems();
        Dictionary<long, long> rewardsDic = rewardData.GetRankTopOneRewardItems();
        // The label always reads rank 1, because only first-place rewards are listed.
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
            item.FeedData(itemData);
            item.OnIconClickDelegate = OnIconClick;
            item.OnIconPressDelegate = OnIconPress;
            item.OnIconRelaseDelegate = OnIconRelease;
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
    /// Passes isTotalReward as false, while the total-rank panel passes true, with the stored data.
    /// </summary>
    public void OnViewAllRewardBtnClick()
    {
        TimeLimitAllRewardPopup.Parameter param = new TimeLimitAllRewardPopup.Parameter();
        param.isTotalReward = false;
        param.subTitleString = Utils.XLAT("event_stage_ranking_reward");
        param.data = this.data;
        UIManager.inst.OpenPopup("Activity/TimeLimitAllRewardPopup", param);
    }

    private void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }
}
