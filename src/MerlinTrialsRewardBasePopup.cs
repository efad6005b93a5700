/*
 * Base popup that lists the rewards of one Merlin trials reward entry in a grid. Subclasses supply
 * the entry id through GetRewardId, which OnShow reads after setting up the slot pool. The list
 * shows a coin slot first when the entry's score is positive, then one slot per item.
 * ShowCollectEffect builds the same coin-then-items list for the collect animation, and OnHide
 * returns every slot to the pool.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class MerlinTrialsRewardBasePopup : Popup
{
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private GameObject _itemPrefab;

    protected long _merlinTrialsRewardId;
    protected Dictionary<long, MerlinTrialsRewardSlot> _itemDict = new Dictionary<long, MerlinTrialsRewardSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        _itemPool.Initialize(_itemPrefab, _grid.gameObject);

        // The base returns 0; subclasses override GetRewardId to point at a real entry.
        _merlinTrialsRewardId = GetRewardId();
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        ClearData();
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    protected virtual long GetRewardId()
    {
        return 0;
    }
    
    protected void ShowCollectEffect()
    {
        List<Item2RewardInfo.Data> rewardItems = new List<Item2RewardInfo.Data>();
        var rewardInfo = ConfigManager.inst.DB_MerlinTrialsRewards.Get(_merlinTrialsRewardId);
        // Nothing is added unless the entry and both reward levels exist, but the list is still
        // passed on even when empty.
        if (rewardInfo != null && rewardInfo.rewards != null && rewardInfo.rewards.rewards != null)
        {
            if (rewardInfo.score > 0)
            {
                //梅林币
                Item2RewardInfo.Data rewardData = new Item2RewardInfo.Data();
                rewardData.image = MerlinTrialsPayload.Instance.MerlinCoinImagePath;
                rewardData.count = rewardInfo.score;
                rewardItems.Add(rewardData);
            }
            foreach (var item in rewardInfo.rewards.rewards)
            {
                long itemId = 0;
                int count = item.Value;
                // A key that fails to parse leaves itemId at 0.
                long.TryParse(item.Key, out itemId);

                Item2RewardInfo.Data rewardData = new Item2RewardInfo.Data();
                rewardData.itemid = itemId;
                rewardData.count = count;
                rewardItems.Add(rewardData);
            }
        }

        DicePayload.Instance.ShowCollectEffect(rewardItems);
    }

    private void UpdateUI()
    {
        ClearData();
        var rewardInfo = ConfigManager.inst.DB_MerlinTrialsRewards.Get(_merlinTrialsRewardId);
        if(rewardInfo != null && rewardInfo.rewards != null && rewardInfo.rewards.rewards != null)
        {
            //显示梅林币
            if (rewardInfo.score > 0)
            {
                var coinSlot = GenerateSlot(0, rewardInfo.score, true);
                // The coin slot is stored under key -1, while item slots use their parsed item
                // ids.
                _itemDict.Add(-1, coinSlot);
            }

            foreach (var item in rewardInfo.rewards.rewards)
            {
                long itemId = 0;
                int count = item.Value;
                long.TryParse(item.Key, out itemId);

                var slot = GenerateSlot(itemId, count);
                if (!_itemDict.ContainsKey(itemId))
                {
                    _itemDict.Add(itemId, slot);
                }
            }
        }

        // Runs even when no entry was found, which leaves an empty grid laid out.
        Reposition();
    }

    private void ClearData()
    {
        foreach (KeyValuePair<long, MerlinTrialsRewardSlot> pair in _itemDict)
        {
            GameObject go = pair.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _grid.repositionNow = true;
        _grid.Reposition();
        _scrollView.ResetPosition();
    }

    /// <summary>
    /// Coin slots pass item id 0 with isCoin true, and the slot then draws the coin in place of an
    /// item.
    /// </summary>
    private MerlinTrialsRewardSlot GenerateSlot(long itemId, int count, bool isCoin = false)
    {
        GameObject go = _itemPool.AddChild(_grid.gameObject);
        go.SetActive(true);
        MerlinTrialsRewardSlot newSlot = go.GetComponent<MerlinTrialsRewardSlot>();
        newSlot.SetData(itemId, count, isCoin);

        return newSlot;
    }
}
