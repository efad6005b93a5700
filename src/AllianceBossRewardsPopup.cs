/*
 * Lists the boss rank-reward tiers when an alliance boss is summoned. Each configured tier gets a
 * pooled row, keyed by tier id. The row is given the current boss's config and that tier's ratios,
 * from which it computes its reward amounts.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class AllianceBossRewardsPopup : UI.Popup
{
    public UIScrollView scrollView;
    public UITable table;

    public GameObject itemPrefab;
    public GameObject itemRoot;

    Dictionary<string, AllianceBossRewardItemRenderer> itemDict = new Dictionary<string, AllianceBossRewardItemRenderer>();
    GameObjectPool itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        this.itemPool.Initialize(itemPrefab, itemRoot);
        // If no boss is summoned, no rows are built and the list stays empty.
        if (AllianceBuildUtils.isAllianceBossSummoned()) {
            ShowRankRewardContent();
        }
    }

    void ShowRankRewardContent() {
        ClearData();
        var rankRewards = ConfigManager.inst.DB_AllianceBossRankReward.GetAllianceBossRankRewardInfoList();
        for (int i = 0; i < rankRewards.Count; i++)
        {
            AllianceBossRewardItemRenderer itemRenderer = CreateItemRenderer(rankRewards[i]);
            // Tier ids must be unique, since Add throws on a duplicate key.
            itemDict.Add(rankRewards[i].id, itemRenderer);
        }
        Reposition();
    }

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

    AllianceBossRewardItemRenderer CreateItemRenderer(AllianceBossRankRewardInfo info) {
        // Boss data is read again for every row; its BossId selects the boss config that supplies
        // the base reward amounts.
        DB.AllianceBossData bossData = DB.DBManager.inst.DB_AllianceBoss.GetAllianceBossData();
        var bossInfo = ConfigManager.inst.DB_AllianceBoss.Get(bossData.BossId);
        GameObject go = itemPool.AddChild(table.gameObject);
        go.SetActive(true);
        AllianceBossRewardItemRenderer itemRenderer = go.GetComponent<AllianceBossRewardItemRenderer>();
        itemRenderer.SetData(bossInfo, info);
        return itemRenderer;
    }

    void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();
        this.scrollView.gameObject.SetActive(false);
        this.scrollView.gameObject.SetActive(true);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

}
