/*
 * Builds the arena score-reward list. The popup reads every title-reward config row and makes one
 * item for each row that has rewards. Each item's state comes from the player's max score and
 * claimed flags. Each item spawns its reward icons from a template into its own grid. Its claim
 * button calls ClaimHandler, whose success callback marks the item collected, asks the popup to
 * rebuild through OnRefreshDelegate, and plays the collection animation. A rebuild disposes and
 * deactivates the old items, then UpdateUI spawns fresh ones.
 */
using I2.Loc;
using NOTIFY;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;


public class DKArenaScoreRewardItem : MonoBehaviour {
    /// <summary>
    /// Config key of the title-reward row; SetData sets it, and ClaimHandler and the claim callback
    /// read it again.
    /// </summary>
    private long _rewardId;
    public Icon icon;
    public UIGrid grid;
    public UIButton claim;
    public GameObject claimState;
    public UILabel stateLabel;
    public UILabel targetScore;
    public UISprite normalBg;
    public UISprite claimBg;
    /// <summary>
    /// Icons spawned by GetIcon. SetData builds icons only while this list is empty, so calling
    /// SetData again on the same item keeps the first reward set.
    /// </summary>
    private List<Icon> totals = new List<Icon>();

    /// <summary>
    /// Disposes each spawned icon and empties the list, which lets the next SetData build icons
    /// again.
    /// </summary>
    public void Dispose() {
        for (int i = 0; i < totals.Count; ++i) {
            totals[i].Dispose();
        }
        totals.Clear();
    }

    //------------------------------------------------------------------------------

    private void OnClaimHandler(bool success, object result) {
        // On failure nothing changes, so the item stays claimable.
        if (success) {
            stateLabel.text = ScriptLocalization.Get("id_uppercase_collected", true);
            NGUITools.SetActive(claimState, success);
            NGUITools.SetActive(claim.gameObject, !success);
            NGUITools.SetActive(normalBg.gameObject, !success);
            NGUITools.SetActive(claimBg.gameObject, success);

            // Fired before the animation. The popup's handler rebuilds every item, including this
            // one.
            if (OnRefreshDelegate != null) {
                OnRefreshDelegate();
            }

            // Clears the shared animator queue, then refills it from the same config rewards the
            // item displays, so the animation matches what was claimed.
            RewardsCollectionAnimator.Instance.Clear();
            var rewardData = ConfigManager.inst.DB_DKArenaTitleReward.GetItem(_rewardId);
            List<Reward.RewardsValuePair> list = rewardData.Rewards.GetRewards();
            for (int i = 0; i < list.Count; i++) {
                Reward.RewardsValuePair pair = list[i];
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(pair.internalID);
                ItemRewardInfo.Data itemData = new ItemRewardInfo.Data();
                itemData.icon = info.ImagePath;
                itemData.count = pair.value;
                RewardsCollectionAnimator.Instance.items.Add(itemData);
            }
            RewardsCollectionAnimator.Instance.CollectItems(false);
        }


    }
    //------------------------------------------------------------------------------
    private void OnIconClick(Icon icon) {
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null) {
            // Data holds the item id that SetData stored. The unboxing cast needs that value to
            // have been boxed as a long. The tip is anchored to the icon border.
            long itemId = (long)(iconData.Data);
            Utils.ShowItemTip(itemId, icon.mBorder);
        }
    }

    //------------------------------------------------------------------------------
    private void OnIconPress(Icon icon) {
        IconData iconData = icon.data as IconData;
        if (iconData != null && iconData.Data != null) {
            // Press schedules a delayed tip, which OnIconRelease cancels through StopShowItemTip.
            long itemId = (long)(iconData.Data);
            Utils.DelayShowTip(itemId, icon.mBorder);
        }
    }

    //------------------------------------------------------------------------------
    private void OnIconRelease(Icon icon) {
        Utils.StopShowItemTip();
    }
    /// <summary>
    /// The popup's GetItem sets this to its OnRefresh, so a successful claim rebuilds the whole
    /// list.
    /// </summary>
    public System.Action OnRefreshDelegate;
    //------------------------------------------------------------------------------
    public void ClaimHandler() {
        var rewardData = ConfigManager.inst.DB_DKArenaTitleReward.GetItem(_rewardId);
        // Sends the player's uid, with the config row's ID field (not _rewardId itself) as
        // step_id; OnClaimHandler receives the outcome.
        RequestManager.inst.SendRequest("dragonKnight:receiveTitleRewards"
            , Utils.Hash("uid", PlayerData.inst.uid, "step_id", rewardData.ID)
            , OnClaimHandler
            , true);
    }

    public void SetData(long rewardId, long score) {
        _rewardId = rewardId;
        var rewardData = ConfigManager.inst.DB_DKArenaTitleReward.GetItem(_rewardId);
        // A null Rewards skips the icons, but the rest of the item is still set.
        if (totals.Count == 0 && rewardData.Rewards != null) {
            List<Reward.RewardsValuePair> list = rewardData.Rewards.GetRewards();
            for (int i = 0; i < list.Count; i++) {
                Reward.RewardsValuePair pair = list[i];
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(pair.internalID);
                IconData data = new IconData(info.ImagePath, new string[] { pair.value.ToString() });
                data.Data = pair.internalID;
                Icon itemicon = GetIcon();
                itemicon.OnIconClickDelegate = OnIconClick;
                itemicon.OnIconPressDelegate = OnIconPress;
                itemicon.OnIconRelaseDelegate = OnIconRelease;
                itemicon.StopAutoFillName();
                itemicon.FeedData(data);
            }
        }
        targetScore.text = rewardData.ScoreMin.ToString();
        // Starts from a neutral state: claim state and button both hidden, label reading
        // collected. The branch below then shows one of them.
        stateLabel.text = ScriptLocalization.Get("id_uppercase_collected", true);
        NGUITools.SetActive(claimState, false);
        NGUITools.SetActive(claim.gameObject, false);
        // The claimed flag comes from the player's arena data, not from the score, so the
        // backgrounds reflect it even when the target is unmet.
        bool claimed = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData().IsClaim(rewardData.ID);
        NGUITools.SetActive(normalBg.gameObject, !claimed);
        NGUITools.SetActive(claimBg.gameObject, claimed);

        // When ScoreMin is at most ScoreMax, this accepts any score of at least ScoreMin. E.g.
        // with min 100 and max 199, a score of 150 or 500 passes and shows the claim button if
        // unclaimed, or the collected state if claimed. A score of 80 shows the not-reached label
        // instead.
        if ((score >= rewardData.ScoreMin && score <= rewardData.ScoreMax) || (score > rewardData.ScoreMax)) {
            NGUITools.SetActive(claimState, claimed);
            NGUITools.SetActive(claim.gameObject, !claimed);
        }
        else {
            stateLabel.text = ScriptLocalization.Get("id_target_not_reached", true);
            NGUITools.SetActive(claimState, true);
        }
    }

    /// <summary>
    /// Instantiates the icon template under the grid, activates it, and records it in totals so
    /// Dispose can release it.
    /// </summary>
    private Icon GetIcon() {
        GameObject go = NGUITools.AddChild(grid.gameObject, icon.gameObject);
        Icon ic = go.GetComponent<Icon>();
        NGUITools.SetActive(go, true);
        totals.Add(ic);
        return ic;
    }
}

/// <summary>
/// Popup listing every title reward; items are spawned from itemPrefab and kept in list until
/// Dispose.
/// </summary>
public class DKArenaScoreRewardsPopup : UI.Popup {
    public UILabel title;
    public UILabel score;
    public UIGrid grid;
    public UIScrollView scrollView;
    public DKArenaScoreRewardItem itemPrefab;


    private void UpdateUI() {
        title.text = ScriptLocalization.Get("event_uppercase_score_rewards", true);
        List<DKArenaTitleReward> dkArenaTitleRewards = ConfigManager.inst.DB_DKArenaTitleReward.GetTotals();
        Dictionary<string, string> param = new Dictionary<string, string>();
        // The header shows the current score, while the items below are judged against maxScore.
        long currentScore = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData().score;
        param.Add("0", currentScore.ToString());
        score.text = ScriptLocalization.GetWithPara("event_current_score_num", param, true);
        long maxScore = DB.DBManager.inst.DB_DKArenaDB.GetCurrentData().maxScore;
        for (int i = 0; i < dkArenaTitleRewards.Count; ++i) {
            // Items are made only for config entries with a non-empty reward list.
            if (dkArenaTitleRewards[i].Rewards != null && dkArenaTitleRewards[i].Rewards.rewards.Count > 0) {
                var item = GetItem();
                item.SetData(dkArenaTitleRewards[i].internalId, maxScore);
            }
        }
        // Lays out the grid once all items have been spawned.
        grid.Reposition();
    }

    public void OnCloseHandler() {
        UIManager.inst.ClosePopup(ID);
    }
    /// <summary>
    /// Items spawned by GetItem, in config order.
    /// </summary>
    private List<DKArenaScoreRewardItem> list = new List<DKArenaScoreRewardItem>();
    //------------------------------------------------------------------------------
    private DKArenaScoreRewardItem GetItem() {
        GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab.gameObject);
        var item = go.GetComponent<DKArenaScoreRewardItem>();
        // Wires each item's claim success back to OnRefresh.
        item.OnRefreshDelegate = OnRefresh;
        NGUITools.SetActive(go, true);
        list.Add(item);
        return item;
    }

    //------------------------------------------------------------------------------
    public void OnRefresh() {
        Dispose();
        UpdateUI();
    }
    //------------------------------------------------------------------------------
    private void AddEventHandler() {

    }

    //------------------------------------------------------------------------------
    private void RemoveEventHandler() {

    }
    public override void OnOpen(UIControler.UIParameter orgParam) {
        base.OnOpen(orgParam);
        UpdateUI();
        AddEventHandler();
    }

    public override void OnShow(UIControler.UIParameter orgParam) {
        base.OnShow(orgParam);
        // OnOpen builds the items; OnShow lays out the grid again and resets the scroll view to
        // its start.
        grid.Reposition();
        scrollView.ResetPosition();
    }
    //------------------------------------------------------------------------------
    public override void OnClose(UIControler.UIParameter orgParam) {
        base.OnClose(orgParam);
        RemoveEventHandler();
    }
    //------------------------------------------------------------------------------
    private void Dispose() {
        // Items are disposed and deactivated but not destroyed, so they remain children of the
        // grid.
        for (int i = 0; i < list.Count; ++i) {
            list[i].Dispose();
            NGUITools.SetActive(list[i].gameObject, false);
        }
        list.Clear();
    }

}
