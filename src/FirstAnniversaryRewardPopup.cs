/*
 * Shows one day's anniversary sign-in reward in a popup and lets the player claim it. OnShow takes
 * the day's info and a claim callback from a Parameter, prepares the item pool and calls UpdateUI.
 * UpdateUI fills in the greeting, enables the claim button only when the day's state is CAN_GET,
 * and builds one pooled icon for each valid reward entry in the table. Claiming sends the day to
 * SuperLoginPayload; on success the callback gets the day number, the reward animation plays, the
 * popup closes and a trace is recorded. OnHide returns the icons to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UI;

public class FirstAnniversaryRewardPopup : Popup
{
    private SuperLoginMainInfo _mainInfo;
    private System.Action<int> _giftReceived;
    /// <summary>
    /// Icons currently shown, keyed by display order 0..n-1. ClearData empties it so that UpdateUI
    /// can rebuild it without adding a key twice, which Dictionary.Add would reject.
    /// </summary>
    private Dictionary<int, ItemIconRenderer> _itemDict = new Dictionary<int, ItemIconRenderer>();
    private GameObjectPool _itemPool = new GameObjectPool();

    [SerializeField]
    private UIButton _receiveGiftButton;
    [SerializeField]
    private ItemIconRenderer _giftItemIcon;
    [SerializeField]
    private UILabel _giftGreetings;
    [SerializeField]
    private UIScrollView _scrollView;
    [SerializeField]
    private UITable _table;
    [SerializeField]
    private GameObject _itemPrefab;
    [SerializeField]
    private GameObject _itemRoot;
    [SerializeField]
    public UILabel _title;

    public class Parameter : Popup.PopupParameter
    {
        public SuperLoginMainInfo mainInfo;
        public System.Action<int> onGiftReceived;
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);

        // A parameter of another type, or null, leaves _mainInfo and _giftReceived as they were
        // after the previous show.
        Parameter data = orgParam as Parameter;
        if (data != null)
        {
            _mainInfo = data.mainInfo;
            _giftReceived = data.onGiftReceived;
        }
        // The pool is set up on every show, before UpdateUI asks it for icons.
        _itemPool.Initialize(_itemPrefab, _itemRoot);
        UpdateUI();
    }

    public override void OnHide(UIControler.UIParameter orgParam)
    {
        base.OnHide(orgParam);

        ClearData();
    }

    public class BIStep
    {
        public string value;
        public string key = string.Empty;
    }
    public class BIDataFormat
    {
        public BIStep d_c1;
        public BIStep d_c2;
        public BIStep d_c3;
    }
    /// <summary>
    /// Sends one analytics event whose JSON carries the server timestamp in d_c1, while d_c2 and
    /// d_c3 stay null.
    /// </summary>
    private void PushClaimRewardBI()
    {
        BIStep serverTime = new BIStep();
        serverTime.value = NetServerTime.inst.ServerTimestamp.ToString();
        serverTime.key = "claim_ann_2_signup_reward";

        BIDataFormat data = new BIDataFormat();
        data.d_c1 = serverTime;

        string jsonData = Utils.Object2Json(data);
        NetWorkDetector.Instance.PushBI("anniversary_2_signup_claim_reward", jsonData);
    }

    public void OnCloseBtnPressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    public void OnClaimBtnPressed()
    {
        if (_mainInfo == null)
        {
            return;
        }

        // The group id sent is the payload's AnniversaryGroupType, not a value taken from
        // _mainInfo. ReceiveDailyReward calls back only on success, so a failed claim leaves the
        // popup open and nothing changes.
        SuperLoginPayload.Instance.ReceiveDailyReward(_mainInfo.day, SuperLoginPayload.Instance.AnniversaryGroupType, delegate (bool ret, object datd) {
            if (ret)
            {
                if (_giftReceived != null)
                {
                    _giftReceived(_mainInfo.day);
                }

                // Order: the caller hears about the claimed day first, then the animation is
                // queued, then the popup closes. The trace still reads _mainInfo after the close,
                // and OnHide's ClearData does not reset that field.
                ShowGiftReceivedEffect();
                OnCloseBtnPressed();
                #region Add Trace
                Hashtable tracePoint2 = new Hashtable();
                tracePoint2.Add("day", _mainInfo.day);
                tracePoint2.Add("group_id", SuperLoginPayload.Instance.AnniversaryGroupType);
                OperationTrace.TraceRank(ClickArea.Ann2SignUpRewardPicked, tracePoint2);
                #endregion
            }
        });
    }

    void ShowGiftReceivedEffect()
    {
        if (_mainInfo == null || _mainInfo.Rewards == null)
        {
            return;
        }

        // The shared animator is cleared first so that it collects only this claim's items.
        RewardsCollectionAnimator.Instance.Clear();
        if (_mainInfo.Rewards.rewards != null)
        {
            foreach (var kvp in _mainInfo.Rewards.rewards)
            {
                //kvp.Key is item id, kvp.value is item count
                long itemId = 0;
                // A key that is not a number parses to 0, so it is skipped just like a zero or
                // negative id.
                long.TryParse(kvp.Key, out itemId);
                if (itemId > 0)
                {
                    var info = new Item2RewardInfo.Data();
                    info.itemid = itemId;
                    info.count = kvp.Value;
                    RewardsCollectionAnimator.Instance.items2.Add(info);
                }
            }
        }
        RewardsCollectionAnimator.Instance.CollectItems2(false);
    }

    void UpdateUI()
    {
        // The title is set even when there is no day info to show.
        _title.text = Utils.XLAT("event_2_year_celebration_calendar_gift_title");

        if (_mainInfo == null)
        {
            return;
        }

        _receiveGiftButton.isEnabled = _mainInfo.RewardState == SuperLoginPayload.DailyRewardState.CAN_GET;
        _giftGreetings.text = _mainInfo.Description;

        // Old icons go back to the pool before new ones are made, so repeated calls do not stack
        // icons.
        ClearData();
        if (_mainInfo.Rewards != null && _mainInfo.Rewards.rewards != null)
        {
            int index = 0;
            foreach (var kvp in _mainInfo.Rewards.rewards)
            {
                //kvp.Key is item id, kvp.value is item count                
                long itemId = 0;
                long.TryParse(kvp.Key, out itemId);
                if (itemId > 0)
                {
                    var itemInfo = CreateItemRenderer(itemId, kvp.Value);
                    // index advances only for accepted entries. For rewards {"1001": 5, "x": 2},
                    // one icon is made at key 0 and shows 5.
                    _itemDict.Add(index++, itemInfo);
                }
            }
        }

        Reposition();
    }

    void ClearData()
    {
        foreach (KeyValuePair<int, ItemIconRenderer> kvp in _itemDict)
        {
            var item = kvp.Value.gameObject;
            // Each icon is hidden before it returns to the pool.
            item.SetActive(false);
            _itemPool.Release(item);
        }
        _itemDict.Clear();
        _itemPool.Clear();
    }

    void Reposition()
    {
        // Sets the flag and also lays out the table right away, so newly added icons are
        // positioned immediately.
        _table.repositionNow = true;
        _table.Reposition();
    }

    private ItemIconRenderer CreateItemRenderer(long itemId, int itemCount)
    {
        // The pooled object is parented under the table so that Reposition lays it out with the
        // others.
        GameObject itemObj = _itemPool.AddChild(_table.gameObject);
        itemObj.SetActive(true);

        ItemIconRenderer itemIcon = itemObj.GetComponent<ItemIconRenderer>();
        itemIcon.SetData(itemId, string.Empty, true, 0);

        // The count goes into an optional child label named AmountValue. If that child or its
        // UILabel is missing, the count is not written.
        Transform tf = itemObj.transform.FindChild("AmountValue");
        if (tf)
        {
            UILabel label = tf.GetComponent<UILabel>();
            if (label)
            {
                label.text = itemCount.ToString();
            }
        }
        return itemIcon;
    }
}
