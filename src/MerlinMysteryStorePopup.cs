/*
 * Runs the Merlin mystery shop popup: a countdown to the shop's end, a table of purchasable
 * entries, and a detail panel with the reward list of the pressed entry. OnShow stores the trial
 * id from its parameter, subscribes to the once-per-second tick and builds the table; pressing an
 * entry fills the panel and reward grid through OnItemPressed. One GameObjectPool serves both the
 * entry table and the reward grid, and each builder reinitializes it with its own prefab before
 * creating slots. OnHide empties the panel, both lists and the tick subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using UI;

public class MerlinMysteryStorePopup : Popup
{
    public class Parameter : Popup.PopupParameter
    {
        /// <summary>
        /// Id of the trial whose own IAP list is shown; 0 or less means the whole mystery shop
        /// list.
        /// </summary>
        public int merlinTrialsMainId;
    }

    [SerializeField]
    private UILabel _labelExpiredTime;

    [SerializeField]
    private ItemIconRenderer _itemIcon;

    [SerializeField]
    private UILabel _labelItemName;

    [SerializeField]
    private UILabel _labelItemDescription;

    [SerializeField]
    private UILabel _labelNoSelectedHint;

    [SerializeField]
    private UISprite _spriteSelectedFrame;

    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private UnityEngine.GameObject _itemPrefab;

    [SerializeField]
    private UIScrollView _rewardScrollView;
    [SerializeField]
    private UIGrid _rewardGrid;
    [SerializeField]
    private UnityEngine.GameObject _rewardItemPrefab;

    private int _merlinTrialsMainId;
    private Dictionary<int, MerlinMysterySlot> _itemDict = new Dictionary<int, MerlinMysterySlot>();
    private Dictionary<long, MerlinTrialsRewardSlot> _rewardItemDict = new Dictionary<long, MerlinTrialsRewardSlot>();
    private GameObjectPool _itemPool = new GameObjectPool();

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // If the parameter is missing or of another type, the id from the previous show is kept.
        Parameter parameter = orgParam as Parameter;
        if (null != parameter)
        {
            _merlinTrialsMainId = parameter.merlinTrialsMainId;
        }

        AddEventHandler();
        // Draws the countdown at once instead of waiting for the first tick.
        OnSecond(0);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);
        HideLeftContent();
        ClearReward();
        ClearData();
        RemoveEventHandler();
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void AddEventHandler()
    {
        Oscillator.Instance.secondEvent += OnSecond;
    }

    private void RemoveEventHandler()
    {
        Oscillator.Instance.secondEvent -= OnSecond;
    }

    private void OnSecond(int time)
    {
        // The remaining time is the end time minus the current server time; for example, an end of
        // 1000 and a server time of 400 are formatted as 600.
        _labelExpiredTime.text = Utils.FormatTime(MerlinTrialsHelper.inst.GetMysteryShopEndTime() - NetServerTime.inst.ServerTimestamp, true, false, true);
    }

    private void UpdateUI()
    {
        // GenerateSlot does not initialize the pool, so the pool must be pointed at the entry
        // prefab here before any slot is made.
        _itemPool.Initialize(_itemPrefab, _table.gameObject);

        ClearData();

        var merlinTrialShopSet = ConfigManager.inst.DB_MerlinTrialsShopSpecific.GetInfoList();
        // A known trial id swaps in that trial's IAP list; an unknown id falls back to the full
        // list.
        if (_merlinTrialsMainId > 0)
        {
            var mainInfo = ConfigManager.inst.DB_MerlinTrialsMain.Get(_merlinTrialsMainId);
            if (null != mainInfo)
            {
                merlinTrialShopSet = mainInfo.MerlinTrialsIapInfoList;
            }
        }
        
        if (null != merlinTrialShopSet)
        {
            for (int i = 0; i < merlinTrialShopSet.Count; i++)
            {
                var item = GenerateSlot(merlinTrialShopSet[i]);
                _itemDict.Add(i, item);
            }
        }
        
        Reposition();

        _labelNoSelectedHint.text = Utils.XLAT("trial_mystery_shop_no_good");
        // No entry is selected after a rebuild, so the panel shows only the hint.
        HideLeftContent();
    }

    private void HideLeftContent()
    {
        NGUITools.SetActive(_labelNoSelectedHint.gameObject, true);
        NGUITools.SetActive(_spriteSelectedFrame.gameObject, false);
        NGUITools.SetActive(_itemIcon.gameObject, false);
        NGUITools.SetActive(_labelItemName.gameObject, false);
        NGUITools.SetActive(_labelItemDescription.gameObject, false);
    }

    private void ShowLeftContent(MerlinTrialsShopSpecificInfo shopInfo)
    {
        // With a null shopInfo, the icon and labels are still shown holding whatever they last
        // displayed, and the reward grid ends up empty.
        if (null != shopInfo)
        {
            _itemIcon.SetData(shopInfo.ImagePath, string.Empty);
            _labelItemName.text = shopInfo.Name;
            _labelItemDescription.text = shopInfo.Description;
        }
        NGUITools.SetActive(_labelNoSelectedHint.gameObject, false);
        NGUITools.SetActive(_spriteSelectedFrame.gameObject, true);
        NGUITools.SetActive(_itemIcon.gameObject, true);
        NGUITools.SetActive(_labelItemName.gameObject, true);
        NGUITools.SetActive(_labelItemDescription.gameObject, true);

        ShowReward(shopInfo);
    }

    private void ShowReward(MerlinTrialsShopSpecificInfo shopInfo)
    {
        // The pool is pointed at the reward prefab because it was last set up for entry slots;
        // GenerateRewardSlot relies on this.
        _itemPool.Initialize(_rewardItemPrefab, _rewardGrid.gameObject);

        ClearReward();

        if (null != shopInfo &&
            null != shopInfo.rewards &&
            null != shopInfo.rewards.rewards)
        {
            foreach (KeyValuePair<string, int> pair in shopInfo.rewards.rewards)
            {
                long itemId = 0;
                int amount = pair.Value;
                // Reward keys are item ids stored as text; a key that fails to parse gives id 0.
                long.TryParse(pair.Key, out itemId);

                var item = GenerateRewardSlot(itemId, amount);
                if (!_rewardItemDict.ContainsKey(itemId))
                {
                    _rewardItemDict.Add(itemId, item);
                }
            }
        }

        RepositionReward();
    }

    private void ClearReward()
    {
        foreach (var item in _rewardItemDict)
        {
            UnityEngine.GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _rewardItemDict.Clear();
        _itemPool.Clear();
    }

    private void RepositionReward()
    {
        _rewardGrid.repositionNow = true;
        _rewardGrid.Reposition();
        _rewardScrollView.ResetPosition();
    }

    private MerlinTrialsRewardSlot GenerateRewardSlot(long itemId, int count)
    {
        var item = _itemPool.AddChild(_rewardGrid.gameObject);
        item.SetActive(true);
        var slot = item.GetComponent<MerlinTrialsRewardSlot>();
        slot.SetData(itemId, count, false);
        return slot;
    }

    private void OnItemPressed(MerlinTrialsShopSpecificInfo shopInfo)
    {
        ShowLeftContent(shopInfo);
    }

    private void ClearData()
    {
        foreach (var item in _itemDict)
        {
            // The callback is removed before release, so a pooled slot handed out again does not
            // call OnItemPressed twice.
            item.Value.OnItemPressCallback -= OnItemPressed;
            UnityEngine.GameObject go = item.Value.gameObject;
            go.SetActive(false);
            _itemPool.Release(go);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    private void Reposition()
    {
        _table.repositionNow = true;
        _table.Reposition();
        _scrollView.ResetPosition();
    }

    private MerlinMysterySlot GenerateSlot(MerlinTrialsShopSpecificInfo shopInfo)
    {
        var item = _itemPool.AddChild(_table.gameObject);
        item.SetActive(true);
        var slot = item.GetComponent<MerlinMysterySlot>();
        slot.SetData(shopInfo);
        slot.OnItemPressCallback += OnItemPressed;
        return slot;
    }
}
