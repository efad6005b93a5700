/*
 * Shows the rewards of a completed shop purchase as a scrollable table of reward slots. OnShow
 * stores the shop info from its parameter, points the object pool at the slot prefab under the
 * table, and rebuilds the slots; OnHide returns them to the pool. Each rebuild first clears the
 * old slots, then creates one slot per reward entry, then lays out the table and scroll view
 * again.
 */
using System.Collections.Generic;
using Elements;
using I2.Loc;
using UI;
using UnityEngine;
using Random = UnityEngine.Random;

public class MerlinBuySuccessPopup : Popup
{
    #region Parameter

    public class Parameter : PopupParameter
    {
        public MerlinTrialsShopSpecificInfo shopInfo;
    }

    #endregion

    #region Private Fields

    [SerializeField] private UIScrollView _rewardScrollView;
    [SerializeField] private UITable _rewardTable;
    [SerializeField] private GameObject _rewardItemPrefab;

    private MerlinTrialsShopSpecificInfo _shopInfo;
    /// <summary>
    /// Tracks the slots currently shown, keyed by parsed item id, so ClearReward can deactivate
    /// them and release them to the pool.
    /// </summary>
    private readonly Dictionary<long, MerlinTrialsRewardSlot> _rewardItemDict = new Dictionary<long, MerlinTrialsRewardSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    #endregion

    #region Public Methods

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        var param = orgParam as Parameter;
        // A missing or wrong-typed parameter leaves the previous _shopInfo in place.
        if (param != null)
        {
            _shopInfo = param.shopInfo;

        }

        _itemPool.Initialize(_rewardItemPrefab, _rewardTable.gameObject);

        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        ClearReward();
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID);
    }

    #endregion

    #region Private Methods
    private void UpdateUI()
    {
        ClearReward();
        if (_shopInfo != null && _shopInfo.rewards != null && _shopInfo.rewards.rewards != null)
        {
            foreach (var kvp in _shopInfo.rewards.rewards)
            {
                long itemId = 0;
                int count = kvp.Value;
                // Reward keys are strings, and a key that is not a valid long leaves itemId at 0.
                long.TryParse(kvp.Key, out itemId);
                MerlinTrialsRewardSlot rewardSlot = GenerateRewardSlot(itemId, count);
                // The dictionary keeps the first slot stored for an id; a later entry with the
                // same parsed id is not added to it.
                if (!_rewardItemDict.ContainsKey(itemId))
                {
                    _rewardItemDict.Add(itemId, rewardSlot);
                }
            }
        }
                   
        RepositionReward();
    }

    private void ClearReward()
    {
        foreach (var reward in _rewardItemDict)
        {
            GameObject rewardSlotGo = reward.Value.gameObject;
            rewardSlotGo.SetActive(false);
            _itemPool.Release(rewardSlotGo);
        }

        _rewardItemDict.Clear();
        _itemPool.Clear();
    }
    private void RepositionReward()
    {
        // The table is repositioned at once, before the scroll view resets, so the scroll bounds
        // match the new rows.
        _rewardTable.repositionNow = true;
        _rewardTable.Reposition();
        _rewardScrollView.ResetPosition();
    }
    #endregion
    private MerlinTrialsRewardSlot GenerateRewardSlot(long itemId, int count)
    {
        // Each slot comes from the pool as a child of the table and is filled with the reward's id
        // and count.
        GameObject go = _itemPool.AddChild(_rewardTable.gameObject);
        go.SetActive(true);
        MerlinTrialsRewardSlot item = go.GetComponent<MerlinTrialsRewardSlot>();
        item.SetData(itemId, count, false);
        return item;
    }
}
