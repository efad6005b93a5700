/*
 * Shows the alliance boss damage ranking. Opening the popup first requests alliance member info,
 * and only if that succeeds does it request the damage ranking for the portal's kingdom and
 * alliance. The reply is a Hashtable mapping uid to score. It is turned into a list, sorted by
 * descending score and given one pooled row per entry, which also fills the player's own rank
 * label. `itemDict` tracks the live rows so that `ClearData` can return them to the pool on hide
 * and before each reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DB;
using I2.Loc;
using UI;
using UnityEngine;

public class AllianceBossRankingPopup : UI.Popup
{
    public class RankingData
    {
        public long uid;
        public long score;
        public int rankTime;
    }

    public UIScrollView scrollView;
    public UITable table;

    public GameObject itemPrefab;
    public GameObject itemRoot;
    public GameObject itemContainer;
    public UILabel noRankTipInfo;
    public UILabel individualRank;
    public UIButton viewRewardBtn;

    /// <summary>
    /// Rows keyed by their rank as a string; ranks are unique per load because `ClearData` empties
    /// this before new rows are added.
    /// </summary>
    Dictionary<string, AllianceBossRankingItemRenderer> itemDict = new Dictionary<string, AllianceBossRankingItemRenderer>();
    GameObjectPool itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        this.itemPool.Initialize(itemPrefab, itemRoot);
        ShowAllianceBossRankingInfo();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnViewRewardBtnPressed()
    {
        UIManager.inst.OpenPopup("Alliance/AllianceBossRewardsPopup", null);
    }

    /// <summary>
    /// Resets the own-rank label and rows before the request so stale data never shows; without
    /// portal data no request is sent and the list stays empty.
    /// </summary>
    void ShowRankInfoList() {
        this.individualRank.text = string.Empty;
        ClearData();
        UpdateViewRewardBtnState();

        DB.AllianceBossData bossData = DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
        DB.AlliancePortalData portalData = DB.DBManager.inst.DB_AlliancePortal.GetAlliancePortalData();
        if (portalData == null)
            return;

        Hashtable postData = new Hashtable();
        postData.Add("kingdom_id", portalData.WorldId);
        postData.Add("alliance_id", portalData.AllianceId);
        MessageHub.inst.GetPortByAction("alliance:loadBossDamageRank").SendRequest(postData, (bool ret, object orgData) =>
        {
            if (ret)
            {
                // Every row shares one rankTime, the boss CTime truncated to int, or 0 when there
                // is no boss data.
                var rankTime = bossData != null ? (int)bossData.CTime : 0;
                Hashtable data = orgData as Hashtable;
                // A failed cast or an empty table both fall through to the no-rank tip.
                if (data != null && data.Count > 0) {
                    this.itemContainer.SetActive(true);
                    this.individualRank.gameObject.SetActive(true);
                    this.noRankTipInfo.gameObject.SetActive(false);
                    var rankingDataList = new List<RankingData>();
                    var ie = data.GetEnumerator();
                    while (ie.MoveNext())
                    {
                        long uid = 0;
                        long score = 0;
                        // TryParse sets 0 on failure, so an unparsable key or value yields uid 0
                        // or score 0; key "1001" with value "5300" gives uid 1001, score 5300.
                        long.TryParse($"{ie.Key}", out uid);
                        long.TryParse($"{ie.Value}", out score);
                        RankingData rankingData = new RankingData();
                        rankingData.rankTime = rankTime;
                        rankingData.uid = uid;
                        rankingData.score = score;
                        rankingDataList.Add(rankingData);
                    }
                    ShowRankingDetails(rankingDataList);
                }
                else {
                    this.itemContainer.SetActive(false);
                    this.individualRank.gameObject.SetActive(false);
                    this.noRankTipInfo.gameObject.SetActive(true);
                }
                // Layout is refreshed in both the filled and empty cases.
                Reposition();
            }
        }, true);
    }

    void ShowRankingDetails(List<RankingData> rankingDataList) {
        // List.Sort is not stable, so entries with equal scores may come out in any order.
        rankingDataList.Sort(SortByScore); //从大到小排序
        for (int i = 0; i < rankingDataList.Count; i++)
        {
            RankingData rankingData = rankingDataList[i];
            if (rankingData != null)
            {
                // Rank is the 1-based position after sorting: scores 900, 500, 700 sort to 900,
                // 700, 500, so the 700 entry gets rank 2.
                int rank = i + 1;
                AllianceBossRankingItemRenderer itemRenderer = CreateItemRenderer(rank, rankingData.uid, rankingData.score, rankingData.rankTime);
                this.itemDict.Add($"{rank}", itemRenderer);
                // If the player's uid is absent, the label keeps the empty text set in
                // `ShowRankInfoList`.
                if (rankingData.uid == PlayerData.inst.uid) {
                    this.individualRank.text = string.Format(Utils.XLAT("event_fallen_knight_my_ranking"), rank);
                }
            }
        }
    }

    AllianceBossRankingItemRenderer CreateItemRenderer(int rank, long uid, long score, int rankTime) {
        GameObject go = itemPool.AddChild(table.gameObject);
        go.SetActive(true);
        AllianceBossRankingItemRenderer itemRenderer = go.GetComponent<AllianceBossRankingItemRenderer>();
        itemRenderer.SetData(rank, uid, score,rankTime);
        return itemRenderer;
    }

    /// <summary>
    /// Each row is deactivated before release so pooled objects stay hidden until reused.
    /// </summary>
    void ClearData() {
        foreach (var kvp in itemDict)
        {
            GameObject go = kvp.Value.gameObject;
            go.SetActive(false);
            itemPool.Release(go);
        }
        this.itemDict.Clear();
        itemPool.Clear();
    }

    void Reposition() {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        this.scrollView.gameObject.SetActive(false);
        this.scrollView.gameObject.SetActive(true);
    }

    void UpdateViewRewardBtnState() {
        viewRewardBtn.isEnabled = AllianceBuildUtils.isAllianceBossSummoned();
    }

    /// <summary>
    /// The ranking request is chained inside this callback, so a failed member-info request leaves
    /// the popup without ranking data.
    /// </summary>
    void ShowAllianceBossRankingInfo()
    {
        Hashtable postData = new Hashtable();
        postData["alliance_id"] = PlayerData.inst.allianceId;
        MessageHub.inst.GetPortByAction("Alliance:getAllianceMemberInfo").SendRequest(postData, (bool ret, object orgData) =>
        {
            if (ret)
            {
                ShowRankInfoList();
            }
        }, false);
    }

    //sort by score
    public int SortByScore(RankingData a, RankingData b)
    {
        // Comparing b to a gives descending order: a=500, b=900 returns positive, placing a after
        // b.
        return b.score.CompareTo(a.score);
    }
}
