/*
 * Shows the rewards for the Fallen Knight event in three tabs: score milestones, the alliance rank
 * reward and the individual rank reward. Tab toggles pick the page, and ShowTabPageContents builds
 * it. Scores and ranks are read from ActivityManager's knight data through GetScoreOrRank. Score
 * rows are pooled renderers kept in itemDict, while the rank pages fill fixed icon slots from
 * dicRankReward. OnShow subscribes to a per-second tick that refreshes the countdown labels and to
 * activity data updates that rebuild the current tab. OnHide unsubscribes and clears the rows.
 */
using Docker;
using I2.Loc;
using System.Collections.Generic;
using UI;
using UnityEngine;


public class ActivityFallenKnightRewardDlg : Dialog
{
    /// <summary>
    /// Inspector-assigned widgets for one fixed reward slot on the alliance or individual rank
    /// page.
    /// </summary>
    [System.Serializable]
    public class IconInfo
    {
        public Icon itemIcon;
        public UILabel itemName;
        public UILabel itemNumber;
    }

    /// <summary>
    /// One rank reward entry: either an alliance key ("alliance_fund" or "alliance_honor") or an
    /// item id string, with its amount.
    /// </summary>
    public class RankRewardPair
    {
        public string rankRewardName;
        public long rankRewardCount;
    }

    public UIScrollView scrollViewTabPage1;
    public UITable table1;
    public UIToggle[] tabCategories;
    public GameObject itemPrefab;
    public GameObject itemRoot;
    public GameObject[] tabPageContents;
    public IconInfo[] itemTabPage2;
    public IconInfo[] itemTabPage3;
    public UILabel unstartOrOverTimeLabel;
    public UILabel startedOrGoingTimeLabel;
    public UILabel Tab1AlliancePoints;
    public UILabel Tab1IndividualPoints;
    public UILabel Tab2AlliancePoints;
    public UILabel Tab2AllianceRank;
    public UILabel Tab3IndividualPoints;
    public UILabel Tab3IndividualRank;

    public UILabel Tab2RankNumLabel;
    public UILabel Tab3RankNumLabel;

    /// <summary>
    /// Index of the tab whose page is built; -1 means none, so the next toggle check always
    /// rebuilds.
    /// </summary>
    int currentSelectedIndex = -1;
    /// <summary>
    /// Renderers currently shown on the score tab, keyed by score requirement ID; ClearData returns
    /// them to itemPool.
    /// </summary>
    Dictionary<string, FallenKnightScoreReqItemRenderer> itemDict = new Dictionary<string, FallenKnightScoreReqItemRenderer>();
    /// <summary>
    /// Rank rewards in fixed display order, 0 through 7, refilled each time a rank page is shown.
    /// </summary>
    Dictionary<int, RankRewardPair> dicRankReward = new Dictionary<int, RankRewardPair>();
    GameObjectPool itemPool = new GameObjectPool();
    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // The pool must know its prefab and root before any score row is created.
        itemPool.Initialize(itemPrefab, itemRoot);
        AddEventHandler();
        // Fills the timer labels at once instead of waiting for the first second tick.
        ExecuteInSecond();
        // OnHide cleared the rows and the index; a tab that stays selected raises no toggle
        // change, so it is built here.
        OnTabToggleUpdate();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        RemoveEventHandler();
        ClearData();
        // Resetting the index makes the next OnTabToggleUpdate rebuild whichever tab is selected.
        currentSelectedIndex = -1;
    }

    public void ViewAllRewardsRank()
    {
        // The popup receives the current tab index (0, 1 or 2), or -1 if nothing has been built
        // yet.
        UIManager.inst.OpenPopup("Activity/FallenKnightRewardsPopup", new FallenKnightRewardsPopup.Parameter
        {
            selectedIndex = this.currentSelectedIndex
        });
    }

    public void ViewAllianceRanking()
    {
        UIManager.inst.OpenPopup("Activity/FallenKnightAllianceRankPopup", null);
    }

    public void ViewIndividualRanking()
    {
        UIManager.inst.OpenPopup("Activity/FallenKnightIndividualRankPopup", null);
    }

    /// <summary>
    /// Rebuilds only when a tab is selected and it differs from the built one, so repeated toggle
    /// callbacks for the same tab do no work.
    /// </summary>
    public void OnTabToggleUpdate()
    {
        int newSelectedIndex = GetSelectedIndex();
        if (newSelectedIndex != this.currentSelectedIndex && newSelectedIndex >= 0)
        {
            this.currentSelectedIndex = newSelectedIndex;
            ShowTabPageContents(currentSelectedIndex);
        }
    }

    public void OnHelpBtnPressed()
    {
        UIManager.inst.OpenPopup("Activity/FallenKnightRewardsHelpPopup", null);
    }

    /// <summary>
    /// Deactivates each score row and hands it back to the pool, then empties both the dictionary
    /// and the pool.
    /// </summary>
    void ClearData()
    {
        foreach (var item in itemDict)
        {
            var go = item.Value.gameObject;
            go.SetActive(false);
            itemPool.Release(go);
        }
        itemDict.Clear();
        itemPool.Clear();
    }

    /// <summary>
    /// The score list starts at the index returned for the player's and alliance's current scores,
    /// so entries before that index are not shown. itemDict.Add throws if two entries share an ID.
    /// </summary>
    void ShowRewardsScoreReq()
    {
        ClearData();
        List<FallenKnightScoreReqInfo> infoList = ConfigManager.inst.DB_FallenKnightScoreReq.GetScoreReqList();
        var achievedScoreIndex = ConfigManager.inst.DB_FallenKnightScoreReq.GetAchievedScoreInfoIndex(GetScoreOrRank("user_score"), GetScoreOrRank("alliance_score"));

        for (int i = achievedScoreIndex; i < infoList.Count; i++)
        {
            var item = CreateItemRenderer(infoList[i]);
            itemDict.Add(infoList[i].ID, item);
        }
        Tab1AlliancePoints.text = string.Format(Utils.XLAT("event_fallen_knight_alliance_points"), GetScoreOrRank("alliance_score"));
        Tab1IndividualPoints.text = string.Format(Utils.XLAT("event_fallen_knight_my_points"), GetScoreOrRank("user_score"));
        // Rows are created at the table's default layout, so the table and scroll view must be
        // laid out again once all rows exist.
        Reposition();
    }

    void Reposition()
    {
        table1.repositionNow = true;
        table1.Reposition();
        scrollViewTabPage1.ResetPosition();
        // Turning the scroll view off and back on runs Unity's OnDisable and OnEnable on it after
        // the reset.
        scrollViewTabPage1.gameObject.SetActive(false);
        scrollViewTabPage1.gameObject.SetActive(true);
    }

    /// <summary>
    /// Activates only the page matching the index and then fills it. Any index outside 0 to 2,
    /// including -1, hides every page and builds nothing.
    /// </summary>
    void ShowTabPageContents(int currentSelectedIndex)
    {
        for (int i = 0; i < tabPageContents.Length; i++)
        {
            if (currentSelectedIndex == i)
            {
                tabPageContents[i].SetActive(true);
            }
            else
            {
                tabPageContents[i].SetActive(false);
            }
        }
        switch (currentSelectedIndex)
        {
            case 0:
                ShowRewardsScoreReq();
                break;
            case 1:
                ShowPointsRankingReward(ConfigFallenKnightRankReward.RankType.AllianceRank);
                break;
            case 2:
                ShowPointsRankingReward(ConfigFallenKnightRankReward.RankType.IndividualRank);
                break;
            default:
                break;
        }
    }

    FallenKnightScoreReqItemRenderer CreateItemRenderer(FallenKnightScoreReqInfo info)
    {
        // Rows are taken from the pool and parented under table1 so the table lays them out.
        var go = itemPool.AddChild(table1.gameObject);
        go.SetActive(true);
        var renderer = go.GetComponent<FallenKnightScoreReqItemRenderer>();
        // Each row gets both the user and alliance scores, read fresh on every call.
        renderer.SetData(info, GetScoreOrRank("user_score"), GetScoreOrRank("alliance_score"));
        return renderer;
    }

    /// <summary>
    /// Only the first rank tier's rewards are shown. If the config has no such entry, the
    /// dictionary is left empty and the page keeps whatever it showed before.
    /// </summary>
    void ShowPointsRankingReward(ConfigFallenKnightRankReward.RankType type)
    {
        FallenKnightRankRewardInfo rankRewardInfo = ConfigManager.inst.DB_FallenKnightRankReward.GetFirstRankRewardInfo(type);
        this.dicRankReward.Clear();
        if (rankRewardInfo == null)
            return;
        // Fund and honor always take slots 0 and 1, followed by the six configured item rewards,
        // eight entries in all.
        this.dicRankReward.Add(0, new RankRewardPair() { rankRewardName = "alliance_fund", rankRewardCount = rankRewardInfo.Fund });
        this.dicRankReward.Add(1, new RankRewardPair() { rankRewardName = "alliance_honor",   rankRewardCount = rankRewardInfo.Honor });
        this.dicRankReward.Add(2, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_1, rankRewardCount = rankRewardInfo.RankRewardValue_1 });
        this.dicRankReward.Add(3, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_2, rankRewardCount = rankRewardInfo.RankRewardValue_2 });
        this.dicRankReward.Add(4, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_3, rankRewardCount = rankRewardInfo.RankRewardValue_3 });
        this.dicRankReward.Add(5, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_4, rankRewardCount = rankRewardInfo.RankRewardValue_4 });
        this.dicRankReward.Add(6, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_5, rankRewardCount = rankRewardInfo.RankRewardValue_5 });
        this.dicRankReward.Add(7, new RankRewardPair() { rankRewardName = rankRewardInfo.RankReward_6, rankRewardCount = rankRewardInfo.RankRewardValue_6 });

        if (rankRewardInfo != null)
        {
            // The page needs at least as many slots as dictionary entries (eight). With fewer,
            // nothing on it is updated.
            if (type == ConfigFallenKnightRankReward.RankType.AllianceRank && itemTabPage2.Length >= this.dicRankReward.Count)
            {
                int index = 0;
                int itemcount = 0;
                // Entries with no name or a count of zero or less are skipped, and itemcount packs
                // the rest into consecutive slots. For example, with Honor 0 and RankReward_3
                // empty, six slots are filled and slots 6 and 7 keep their old content.
                for (; index < this.dicRankReward.Count; ++index)
                {
                    if (string.IsNullOrEmpty(this.dicRankReward[index].rankRewardName) || this.dicRankReward[index].rankRewardCount <= 0)
                        continue;

                    IconData data = GetIconData(this.dicRankReward[index].rankRewardName, this.dicRankReward[index].rankRewardCount);
                    this.itemTabPage2[itemcount].itemIcon.OnIconClickDelegate = this.OnIconClick;
                    this.itemTabPage2[itemcount].itemIcon.OnIconPressDelegate = OnIconPress;
                    this.itemTabPage2[itemcount].itemIcon.OnIconRelaseDelegate = this.OnIconRelease;
                    this.itemTabPage2[itemcount].itemIcon.FeedData(data);
                    this.itemTabPage2[itemcount].itemName.text = data.contents[0];
                    this.itemTabPage2[itemcount].itemNumber.text = Utils.FormatThousands(this.dicRankReward[index].rankRewardCount.ToString());
                    this.itemTabPage2[itemcount].itemName.transform.parent.gameObject.SetActive(true);
                    // Fund and honor icons carry no item id in Data, so they get the default
                    // background.
                    if (data.Data == null)
                        this.itemTabPage2[itemcount].itemIcon.LoadDefaultBackgroud();
                    ++itemcount;

                    // The points and rank labels are written inside the loop, so they change only
                    // when at least one reward passes the filter.
                    Tab2AlliancePoints.text = string.Format(Utils.XLAT("event_fallen_knight_alliance_points"), GetScoreOrRank("alliance_score"));
                    // A rank of 0 (unranked or missing) is shown as "~".
                    if (GetScoreOrRank("alliance_rank") > 0)
                    {
                        Tab2AllianceRank.text = string.Format(Utils.XLAT("event_fallen_knight_alliance_points_ranking"), GetScoreOrRank("alliance_rank"));
                    }
                    else
                    {
                        Tab2AllianceRank.text = string.Format(Utils.XLAT("event_fallen_knight_alliance_points_ranking"), "~");
                    }
                }
                // The number is "1" because the rewards shown are those of the first rank tier.
                Tab2RankNumLabel.text = string.Format(Utils.XLAT("event_rank_num"), "1");
            }
            else if (type == ConfigFallenKnightRankReward.RankType.IndividualRank && itemTabPage3.Length >= this.dicRankReward.Count)
            {
                int index = 0;
                int itemcount = 0;
                for (; index < this.dicRankReward.Count; ++index)
                {
                    if (string.IsNullOrEmpty(this.dicRankReward[index].rankRewardName) || this.dicRankReward[index].rankRewardCount <= 0)
                        continue;

                    IconData data = GetIconData(this.dicRankReward[index].rankRewardName, this.dicRankReward[index].rankRewardCount);
                    this.itemTabPage3[itemcount].itemIcon.OnIconClickDelegate = this.OnIconClick;
                    this.itemTabPage3[itemcount].itemIcon.OnIconPressDelegate = OnIconPress;
                    this.itemTabPage3[itemcount].itemIcon.OnIconRelaseDelegate = this.OnIconRelease;
                    this.itemTabPage3[itemcount].itemIcon.FeedData(data);
                    this.itemTabPage3[itemcount].itemName.text = data.contents[0];
                    this.itemTabPage3[itemcount].itemNumber.text = Utils.FormatThousands(this.dicRankReward[index].rankRewardCount.ToString());
                    this.itemTabPage3[itemcount].itemName.transform.parent.gameObject.SetActive(true);
                    if (data.Data == null)
                        this.itemTabPage3[itemcount].itemIcon.LoadDefaultBackgroud();
                    ++itemcount;

                    Tab3IndividualPoints.text = string.Format(Utils.XLAT("event_fallen_knight_my_points"), GetScoreOrRank("user_score"));
                    if (GetScoreOrRank("user_rank") > 0)
                    {
                        Tab3IndividualRank.text = string.Format(Utils.XLAT("event_fallen_knight_my_ranking"), GetScoreOrRank("user_rank"));
                    }
                    else
                    {
                        Tab3IndividualRank.text = string.Format(Utils.XLAT("event_fallen_knight_my_ranking"), "~");
                    }
                }
                Tab3RankNumLabel.text = string.Format(Utils.XLAT("event_rank_num"), "1");
            }
        }
    }

    /// <summary>
    /// Builds icon data for a reward. contents[0] holds the display name and contents[1] the raw
    /// count. Alliance keys map to an alliance texture and a localized fund or honor name, and Data
    /// stays null, so their icons show no item tip.
    /// </summary>
    IconData GetIconData(string item_id, long count)
    {
        var iconData = new IconData();
        iconData.contents = new string[2];
        if (item_id.Contains("alliance_fund") || item_id.Contains("alliance_honor"))
        {
            iconData.image = "Texture/Alliance/" + item_id;
            iconData.contents[0] = Utils.XLAT(item_id.Contains("alliance_fund") ? "id_fund" : "id_honor");
        }
        else
        {
            long id;
            // A non-numeric id fails to parse and leaves id at 0, which is then looked up as item
            // 0.
            long.TryParse(item_id, out id);
            var itemInfo = ConfigManager.inst.DB_Items.GetItem(id);
            iconData.image = itemInfo.ImagePath;
            iconData.Data = itemInfo.internalId;
            iconData.contents[0] = itemInfo.LocName;
        }
        iconData.contents[1] = count.ToString();
        return iconData;
    }

    /// <summary>
    /// Returns 0 when the score table is null, the key is absent, or the value's text does not
    /// parse as a long.
    /// </summary>
    long GetScoreOrRank(string id)
    {
        var value = ActivityManager.Intance.knightData.scoreAndRank;
        if (value != null && value.ContainsKey(id))
        {
            long score;
            long.TryParse(value[id].ToString(), out score);
            return score;
        }
        return 0;
    }

    /// <summary>
    /// Returns the first toggle that is on, or -1 when none is on.
    /// </summary>
    int GetSelectedIndex()
    {
        for (int i = 0; i < tabCategories.Length; i++)
        {
            if (tabCategories[i].value)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Runs once on show and then on every Oscillator second tick. 43200 is subtracted from the
    /// time left before the end to get the time until reward info shows. Example: 50000 left gives
    /// 6800, so "event_finishes_num" shows 6800. With 30000 left the difference is negative, so
    /// "event_rewards_timer" shows 30000.
    /// </summary>
    void ExecuteInSecond(int time = 0)
    {
        long countDownTime = ActivityManager.Intance.knightData.endTime - NetServerTime.inst.ServerTimestamp;
        int startShowTime = 12 * 3600;

        long timeStartRewardInfoShow = countDownTime - startShowTime;

        if (ActivityManager.Intance.knightData.isActivity || ActivityManager.Intance.knightData.isActivityAbleToStart)
        {
            Dictionary<string, string> para1 = new Dictionary<string, string>();
            // A negative time left is clamped to 0 before formatting.
            para1.Add("1", Utils.FormatTime(countDownTime >= 0 ? countDownTime : 0, true, false, true));
            if (countDownTime - startShowTime > 0)
            {
                para1.Remove("1");
                para1.Add("1", Utils.FormatTime(timeStartRewardInfoShow, true, false, true));
                startedOrGoingTimeLabel.text = ScriptLocalization.GetWithPara("event_finishes_num", para1);
            }
            else
            {
                startedOrGoingTimeLabel.text = ScriptLocalization.GetWithPara("event_rewards_timer", para1);
            }
            startedOrGoingTimeLabel.transform.parent.gameObject.SetActive(true);
            unstartOrOverTimeLabel.transform.parent.gameObject.SetActive(false);
        }
        else if (ActivityManager.Intance.knightData.isActivityOver)
        {
            // When the event is over and the end has passed, neither label is changed.
            if (countDownTime > 0)
            {
                Dictionary<string, string> para1 = new Dictionary<string, string>();
                para1.Add("1", Utils.FormatTime(timeStartRewardInfoShow >= 0 ? timeStartRewardInfoShow : 0, true, false, true));
                this.unstartOrOverTimeLabel.text = ScriptLocalization.GetWithPara("event_finishes_num", para1);
                startedOrGoingTimeLabel.transform.parent.gameObject.SetActive(false);
                unstartOrOverTimeLabel.transform.parent.gameObject.SetActive(true);
            }
        }
        else
        {
            // Before the start, counts down to the start; once the start has passed, counts to the
            // end. The key switches to "event_finishes_num" when the value is not positive.
            countDownTime = ActivityManager.Intance.knightData.startTime - NetServerTime.inst.ServerTimestamp;
            if (countDownTime < 0)
                countDownTime = ActivityManager.Intance.knightData.endTime - NetServerTime.inst.ServerTimestamp;
            Dictionary<string, string> para1 = new Dictionary<string, string>();
            para1.Add("1", Utils.FormatTime(countDownTime, true, false, true));
            this.unstartOrOverTimeLabel.text = ScriptLocalization.GetWithPara(countDownTime > 0 ? "event_starts_num" : "event_finishes_num", para1);
            startedOrGoingTimeLabel.transform.parent.gameObject.SetActive(false);
            unstartOrOverTimeLabel.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds from the live toggle state without the change check in OnTabToggleUpdate, so fresh
    /// data is shown even on the same tab. currentSelectedIndex is not updated here.
    /// </summary>
    void OnActivityDataUpdate()
    {
        this.ShowTabPageContents(this.GetSelectedIndex());
    }

    void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += ExecuteInSecond;
        ActivityManager.Intance.onActivityDataUpdate += OnActivityDataUpdate;
    }

    void RemoveEventHandler()
    {
        // Oscillator.Instance is touched only while it is still available.
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= ExecuteInSecond;
        }
        ActivityManager.Intance.onActivityDataUpdate -= OnActivityDataUpdate;
    }

    /// <summary>
    /// Only icons with an item id show a tip. Fund and honor icons do nothing.
    /// </summary>
    void OnIconClick(Icon icon)
    {
        IconData data = icon.data as IconData;
        if (data != null && data.Data != null)
        {
            long id = (long)data.Data;
            Utils.ShowItemTip(id, icon.mBorder);
        }
    }

    void OnIconPress(Icon icon)
    {
        IconData data = icon.data as IconData;
        if (data != null && data.Data != null)
        {
            long id = (long)data.Data;
            // Press schedules a delayed tip, and OnIconRelease stops it.
            Utils.DelayShowTip(id, icon.mBorder);
        }
    }

    void OnIconRelease(Icon icon)
    {
        Utils.StopShowItemTip();
    }
}
