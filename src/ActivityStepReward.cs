/*
 * Shows a round's point-target rewards: a progress bar, up to five reward icons each labeled with
 * its score threshold and count, and a countdown updated every frame. Items are split evenly among
 * the target scores in list order. Tap and hold on an icon shows the item tip.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public class ActivityStepReward : MonoBehaviour
{
    public UIWidget step1;
    public UIWidget step2;
    public UIWidget stepParent;

    public Icon stepReward1;
    public Icon stepReward2;
    public Icon stepReward3;
    public Icon stepReward4;
    public Icon stepReward5;

    public UIButton helpBtn;
    public UILabel nameLabel;
    public UILabel timeLabel;
    public UIProgressBar progressSlider;
    
    private int requireScore3;
    private RoundActivityData activityData;
    public void UpdateUI(RoundActivityData activityData)
    {
        this.activityData = activityData;
        progressSlider.value = activityData.ProgressValue;
        Dictionary<long, long> dic = activityData.CurrentRoundRewardItems;
        List<long> itemlist = activityData.CurrentItems;
        List<long> scoreList = activityData.CurrentRoundTargetScores;
        // Number of items for each score target. For example, 4 items and 2 scores give 2 per
        // score: items 0 and 1 use score 0, and items 2 and 3 use score 1. It needs a non-empty
        // score list and at least as many items as scores, or the division or the modulo below has
        // a zero divisor.
        int countPerItem = itemlist.Count / scoreList.Count;
        int scoreIndex = 0;
        for (int i = 0; i < itemlist.Count; i++)
        {
            SetItem(i, scoreList[scoreIndex], itemlist[i], dic[itemlist[i]]);
            // The score index moves on after each complete group of items.
            if ((i + 1) % countPerItem == 0)
            {
                scoreIndex++;
            }
        }

        nameLabel.text = Utils.XLAT("event_points_target_bonus");
    }


    /// <summary>
    /// Maps the index to one of five fixed slots; any other index matches no case, so only the
    /// first five items are shown. The score is formatted with thousands separators, and the count
    /// is shown as "X" plus the value, for example "X3".
    /// </summary>
    private void SetItem(int index,long score,long itemId,long value)
    {
        Icon uiItem = null;
        switch (index)
        {
            case 0:
                uiItem = stepReward1;
                break;
            case 1:
                uiItem = stepReward2;
                break;
            case 2:
                uiItem = stepReward3;
                break;
            case 3:
                uiItem = stepReward4;
                break;
            case 4:
                uiItem = stepReward5;
                break;
        }
        if (uiItem != null)
        {
            ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
            IconData data = new IconData(itemInfo.ImagePath, new string[3] { itemInfo.LocName, Utils.FormatThousands(score.ToString()), "X" + value});
            data.Data = itemId;
            uiItem.OnIconClickDelegate = OnIconClick;
            uiItem.OnIconPressDelegate = OnIconPress;
            uiItem.OnIconRelaseDelegate = OnIconRelease;
            uiItem.FeedData(data);
        }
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
    /// Runs every frame and needs UpdateUI to have set activityData first.
    /// </summary>
    private void Update()
    {
        long remainTime = this.activityData.RemainTime;
        timeLabel.text = Utils.FormatTime(remainTime, false, false, true);
    }

    private void OnDispose()
    {
        stepReward1.Dispose();
        stepReward2.Dispose();
        stepReward3.Dispose();
    }
}
