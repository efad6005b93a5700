/*
 * Shows a round activity that has not started yet: its name, description and unstarted icon, plus
 * the total ranking's first-place rewards in a fixed row of icons with tap and hold tips. It
 * closes itself when the manager raises the time-limit new-round event. On close it releases its
 * texture and drops its data.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class ActivityNotStartPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        /// <summary>
        /// Must be a RoundActivityUIData whose Data is a RoundActivityData, because UpdateUI and
        /// GetIconData cast both with as and use the results without null checks.
        /// </summary>
        public ActivityBaseUIData baseData;
    }

	public ActivityItemRenderer item;
    public Icon[] icons;
    public UILabel title;
    public UILabel desc;

    public UITexture moreItems;

    private ActivityBaseUIData baseData;
    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        var param = orgParam as Parameter;
        baseData = param.baseData;
        UpdateUI();
    }
    private void UpdateUI()
    {
        RoundActivityUIData data = baseData as RoundActivityUIData;
        title.text = data.GetName();
        desc.text = data.GetNormalDesc();

        item.FeedData(baseData.GetUnstartIconData());
        
        BuilderFactory.Instance.HandyBuild(moreItems, Utils.GetUITextPath() + "item_mystery_box", null, true, false);
        RoundActivityData activityData = data.Data as RoundActivityData;
        // The list gives the display order of reward ids, and the dictionary gives the count for
        // each id; every listed id has to be a key.
        List<long> rewardItems = activityData.TotalRankTopOneItems;

        Dictionary<long, long> rewardItemsDic = activityData.TotalRankTopOneRewardItems;

        // Rewards beyond the number of icon slots are not shown; for example, five rewards with
        // three icons show the first three.
        for (int i = 0; i < rewardItems.Count; i++)
        {
            if (i < icons.Length)
            {
                icons[i].FeedData(GetIconData(rewardItems[i], rewardItemsDic[rewardItems[i]]));
                icons[i].OnIconClickDelegate = OnIconClick;
                icons[i].OnIconPressDelegate = OnIconPress;
                icons[i].OnIconRelaseDelegate = OnIconRelease;
            }
            else
            {
                break;
            }
        }
        // Removing before adding keeps the subscription to a single one even if UpdateUI runs more
        // than once.
        RemoveEventHandler();
        AddEventHandler();
    }
    /// <summary>
    /// A tap shows the item tip at once, a press starts a delayed tip and a release stops it; the
    /// icon's Data holds the item id as a boxed long.
    /// </summary>
    private void OnIconClick(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null)
        {
            long itemID = (long)iconData.Data;
            Utils.ShowItemTip(itemID, icon.mBorder);
        }
    }

    private void OnIconPress(Icon icon)
    {
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null)
        {
            long itemID = (long)iconData.Data;
            Utils.DelayShowTip(itemID, icon.mBorder);
        }
    }

    private void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }

    private IconData GetItemIconDatai(long itemId)
    {
        IconData result = new IconData();
        result.image = Utils.GetUITextPath() + "gatherspeed";
        result.contents = new string[2];
        result.contents[0] = "Test";
        result.contents[1] = "Test";
        result.Data = itemId;
        return result;
    }
    private void OnStartActivityHandler()
    {
        OnCloseHandler();
    }
    /// <summary>
    /// The count line appears only while ranking is open; for example, a count of 5 shows "X 5",
    /// and otherwise the second line is empty.
    /// </summary>
    private IconData GetIconData(long item_id,long count)
    {
        ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(item_id);
        IconData result = new IconData();
        result.image = itemStaticInfo.ImagePath;
        result.contents = new string[2];
        result.contents[0] = itemStaticInfo.LocName;
        result.Data = item_id;
        RoundActivityData data = this.baseData.Data as RoundActivityData;
        if (data.IsOpenRanking)
        {
            result.contents[1] = "X " + count.ToString();
        }
        else
        {
            result.contents[1] = string.Empty;
        }
        return result;
    }

	private void AddEventHandler()
	{
        ActivityManager.Intance.OnTimeLimitActivityStartNewRound += OnCloseHandler;
	}

	private void RemoveEventHandler()
	{
        ActivityManager.Intance.OnTimeLimitActivityStartNewRound -= OnCloseHandler;
    }

	public override void OnClose(UIControler.UIParameter orgParam)
	{
	    base.OnClose(orgParam);
        item.Dispose();
        RemoveEventHandler();
        BuilderFactory.Instance.Release(moreItems);
        baseData = null;
    }
	public void OnCloseHandler()
	{
		UIManager.inst.ClosePopup (ID);
	}
}
