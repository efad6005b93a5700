/*
 * Fills a grid with reward-item icons for an event chosen by the Parameter given on open. Arena
 * events list every season title's rewards from config, each headed by the title's name. Other
 * events list the first-place items, taken from the round data's overall tables or from the rank
 * reward interface. Each icon is a clone of the hidden template that keeps its item id, so tapping
 * it shows the item tip. Icons are kept in a list so closing disposes and destroys them.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// Lists the rank rewards of an event: the first place's rewards of the current stage or of the
/// whole event for staged events, the season titles with their rewards for the dragon knight arena.
/// </summary>
public class TimeLimitAllRewardPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        public ActivityBaseData data;
        public bool isTotalReward;
        public string subTitleString;
    }

    public UILabel title;
    public UILabel subTitle;
    public UIGrid grid;
    public UIScrollView scrollView;
    public Icon itemTemplate;

    private List<Icon> _icons = new List<Icon>();

    public override void OnOpen(UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        Parameter param = orgParam as Parameter;
        // Without a Parameter nothing is filled, not even the title, and the template keeps its
        // state.
        if (param == null)
            return;
        if (title != null)
            title.text = Utils.XLAT("event_rewards_name");
        if (subTitle != null)
            subTitle.text = param.subTitleString;
        if (itemTemplate != null)
            itemTemplate.gameObject.SetActive(false);

        if (param.data != null && param.data.Type == ActivityBaseData.ActivityType.DKArena)
        {
            ShowArenaRewards();
        }
        else
        {
            List<long> items;
            Dictionary<long, long> amounts;
            RoundActivityData round = param.data as RoundActivityData;
            IRankUIRewardData rank = param.data as IRankUIRewardData;
            // isTotalReward counts only for round events; another event with it set still shows
            // its stage rewards through IRankUIRewardData, and an event matching neither shows
            // nothing.
            if (param.isTotalReward && round != null)
            {
                items = round.TotalRankTopOneItems;
                amounts = round.TotalRankTopOneRewardItems;
            }
            else if (rank != null)
            {
                items = rank.GetRankTopOneItems();
                amounts = rank.GetRankTopOneRewardItems();
            }
            else
            {
                items = new List<long>();
                amounts = new Dictionary<long, long>();
            }
            for (int i = 0; i < items.Count; i++)
            {
                long count;
                // An item missing from amounts gets count 0 and shows "X0".
                amounts.TryGetValue(items[i], out count);
                // Every item carries the same first-place header, the rank text formatted with 1.
                AddItem(items[i], count, string.Format(Utils.XLAT("event_rank_num"), 1));
            }
        }

        if (grid != null)
            grid.Reposition();
        if (scrollView != null)
            scrollView.ResetPosition();
    }

    private void ShowArenaRewards()
    {
        List<DKArenaTitleReward> titles = ConfigManager.inst.DB_DKArenaTitleReward.GetTotals();
        for (int i = 0; i < titles.Count; i++)
        {
            // Titles without rewards add nothing.
            if (titles[i].Rewards == null)
                continue;
            List<Reward.RewardsValuePair> rewards = titles[i].Rewards.GetRewards();
            for (int j = 0; j < rewards.Count; j++)
                AddItem(rewards[j].internalID, rewards[j].value, Utils.XLAT(titles[i].Name));
        }
    }

    private void AddItem(long itemId, long count, string header)
    {
        // An item not in the item config adds no icon.
        if (itemTemplate == null || grid == null)
            return;
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (info == null)
            return;
        GameObject go = NGUITools.AddChild(grid.gameObject, itemTemplate.gameObject);
        go.SetActive(true);
        Icon icon = go.GetComponent<Icon>();
        // The count shows with an "X" in front, so 500 becomes "X500".
        IconData data = new IconData(info.ImagePath, info.LocName, "X" + count, header);
        // OnIconClick reads this id back to show the tip.
        data.Data = itemId;
        icon.FeedData(data);
        icon.OnIconClickDelegate = OnIconClick;
        _icons.Add(icon);
    }

    private void OnIconClick(Icon icon)
    {
        IconData data = icon.data as IconData;
        // Data holds the boxed long set in AddItem, which is why the cast to long matches.
        if (data != null && data.Data != null)
            Utils.ShowItemTip((long)data.Data, icon.mBorder);
    }

    public override void OnClose(UIControler.UIParameter orgParam)
    {
        base.OnClose(orgParam);
        for (int i = 0; i < _icons.Count; i++)
        {
            // Each icon is disposed before its object is destroyed, and the list is emptied so a
            // reopened popup starts fresh.
            _icons[i].Dispose();
            Object.Destroy(_icons[i].gameObject);
        }
        _icons.Clear();
    }

    public void OnCloseHandler()
    {
        UIManager.inst.ClosePopup(ID);
    }
}
