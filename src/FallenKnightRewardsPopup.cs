/*
 * Lists rank rewards for one of two rank kinds, chosen by the index in the popup parameter. Each
 * matching config entry gets a row renderer taken from a pool. Rows are keyed by the entry's ID so
 * that ClearData can release them before the next fill.
 */
using System.Collections.Generic;
using DB;
using UI;
using UnityEngine;

public class FallenKnightRewardsPopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        /// <summary>
        /// 1 selects alliance rank rewards and 2 selects individual rank rewards; any other value
        /// produces an empty list.
        /// </summary>
        public int selectedIndex;
    }

    public UIScrollView scrollView;
    public UITable table;
    public GameObject itemPrefab;
    public GameObject itemRoot;

    private int currentSelectedIndex = -1;
    private Dictionary<string, FallenKnightRankRewardItemRenderer> itemDict = new Dictionary<string, FallenKnightRankRewardItemRenderer>();

    private GameObjectPool itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        // When the parameter is missing or of another type, the current index is kept, and after a
        // hide it is -1.
        Parameter param = orgParam as Parameter;
        if (null != param)
        {
            currentSelectedIndex = param.selectedIndex;
        }
        itemPool.Initialize(itemPrefab, itemRoot);
        ShowRankRewardContent(currentSelectedIndex);
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        // Rows stay in place here; ClearData releases them at the start of the next
        // ShowRankRewardContent.
        currentSelectedIndex = -1;
    }

    private void ShowRankRewardContent(int currentSelectedIndex)
    {
        ClearData();

        List<FallenKnightRankRewardInfo> infoList = ConfigManager.inst.DB_FallenKnightRankReward.GetRankRewardList();
        for (int i = 0; i < infoList.Count; ++i)
        {
            // && binds tighter than ||, so this reads as (index 1 and alliance type) or (index 2
            // and individual type).
            if (currentSelectedIndex == 1 && infoList[i].Type == (int)ConfigFallenKnightRankReward.RankType.AllianceRank || currentSelectedIndex == 2 && infoList[i].Type == (int)ConfigFallenKnightRankReward.RankType.IndividualRank)
            {
                FallenKnightRankRewardItemRenderer renderer = CreateItemRenderer(infoList[i]);
                // Dictionary.Add throws if two config entries share an ID.
                itemDict.Add(infoList[i].ID, renderer);
            }
        }
        Reposition();
    }

    private void ClearData()
    {
        foreach (KeyValuePair<string, FallenKnightRankRewardItemRenderer> item in itemDict)
        {
            GameObject itemObj = item.Value.gameObject;
            itemObj.SetActive(false);
            itemPool.Release(itemObj);
        }
        itemDict.Clear();
        itemPool.Clear();
    }

    private FallenKnightRankRewardItemRenderer CreateItemRenderer(FallenKnightRankRewardInfo info)
    {
        // The row is pooled and parented to the table so that Reposition lays it out with the
        // rest.
        GameObject itemObj = itemPool.AddChild(table.gameObject);
        itemObj.SetActive(true);

        FallenKnightRankRewardItemRenderer itemRenderer = itemObj.GetComponent<FallenKnightRankRewardItemRenderer>();
        itemRenderer.SetData(info);
        return itemRenderer;
    }

    private void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
        scrollView.ResetPosition();

        scrollView.gameObject.SetActive(false);
        scrollView.gameObject.SetActive(true);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
