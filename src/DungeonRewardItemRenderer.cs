/*
 * Block for one ranking reward tier. It shows the rank title and builds one
 * DungeonRewardSubItemRenderer per reward item from a GameObjectPool, then lets the UITable lay
 * them out. SetData sets up the pool and redraws; each redraw first returns the previous sub-items
 * to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonRewardItemRenderer : MonoBehaviour
{
    public UILabel rewardItemTitle;

    public GameObject itemPrefab;
    public GameObject itemRoot;
    public UITable table;

    private DungeonRankingRewardInfo _rewardInfo;
    private Dictionary<int, DungeonRewardSubItemRenderer> _itemDict = new Dictionary<int, DungeonRewardSubItemRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public void SetData(DungeonRankingRewardInfo rewardInfo)
    {
        _rewardInfo = rewardInfo;
        _itemPool.Initialize(itemPrefab, itemRoot);

        UpdateUI();
    }

    public void ClearData()
    {
        // Each sub-item is hidden and released to the pool; then both the map and the pool are
        // cleared.
        foreach (var item in _itemDict)
        {
            var subItemRoot = item.Value.gameObject;
            subItemRoot.SetActive(false);
            _itemPool.Release(subItemRoot);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        table.repositionNow = true;
        table.Reposition();
    }

    private DungeonRewardSubItemRenderer CreateItemRenderer(ItemStaticInfo itemInfo, int itemCount, int itemIndex)
    {
        GameObject obj = _itemPool.AddChild(table.gameObject);
        obj.SetActive(true);

        DungeonRewardSubItemRenderer render = obj.GetComponent<DungeonRewardSubItemRenderer>();
        render.SetData(itemInfo, itemCount, itemIndex);

        return render;
    }

    private void UpdateUI()
    {
        ClearData();

        rewardItemTitle.text = string.Format(Utils.XLAT("event_rank_num"), _rewardInfo.ranking);

        if (_rewardInfo != null && _rewardInfo.Rewards != null)
        {
            int index = 0;
            foreach (var item in _rewardInfo.Rewards.rewards)
            {
                long itemInternalId = 0;
                // Reward keys are item internal ids stored as text. A key that does not parse
                // gives 0, and items not found in config are skipped.
                long.TryParse(item.Key, out itemInternalId);
                var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemInternalId);
                if (itemInfo != null)
                {
                    var itemRenderer = CreateItemRenderer(itemInfo, item.Value, index++);
                    // The counter is read after the increment, so the first renderer gets index 0
                    // and key 1.
                    _itemDict.Add(index, itemRenderer);
                }
            }
        }

        Reposition();
    }
}
