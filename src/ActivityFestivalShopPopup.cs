/*
 * Runs the festival exchange shop popup. Show sends "activity:loadItems", and every server reply,
 * whether from loading, buying or refreshing, goes through OnRefreshCallback. That callback
 * decodes the reply into Data and rebuilds the cost header, the refresh buttons and the slot list.
 * Slot cards are cloned from a template when needed and reused across replies. revertFlag and
 * buyItemId are set just before each request so the reply knows which cards to flip and which
 * reward to animate. After the first reply, a per-second tick counts down the refresh cooldown and
 * asks for new items when it runs out, and Hide and OnDisable remove the subscriptions that Show
 * and the callback added.
 */
using DB;
using UI;

using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using System;
using UnityEngine;

public class ActivityFestivalShopPopup : MonoBehaviour
{
    /// <summary>
    /// Scene references, filled by Reset from fixed child paths; slots keeps every card cloned so
    /// far, including hidden ones.
    /// </summary>
    [System.Serializable]
    public class Panel
    {
        public UIButton BT_Back;
        public UIViewport viewPort;
        public UITexture costIcon;
        public UILabel costValue;
        public UILabel refreshTime;
        public UIButton BT_Refresh;
        public UITexture TT_RefreshIcon;
        public UILabel LB_RefreshCost;
        public UIButton BT_FreeRefresh;

        public UIScrollView slotScrollView;
        public UIGrid slotContainer;
        public ActivityFestivalShopSlot orgSlot;
        public List<ActivityFestivalShopSlot> slots = new List<ActivityFestivalShopSlot>();
    }

    /// <summary>
    /// Server and config state for one activity, updated by Decode after each reply.
    /// </summary>
    public class Data
    {
        public struct Param
        {
            public const string ACTIVITY_ID = "items";
            public const string LAST_REFRESH_TIME = "last_sync_time";
            public const string REFRESH_COUNT = "buy_times";
            public const string ITEMS = "items";
        }

        public long activityId;
        public long lastRefreshTime;
        public long refreshCount;
        public FestivalExchangeInfo festivalExchange;
        public ItemStaticInfo item;
        /// <summary>
        /// Reward config ids in server slot order; entry i belongs to slot number i + 1.
        /// </summary>
        public List<long> items = new List<long>();

        /// <summary>
        /// Read from the item database on every access, so it reflects currency spent or gained
        /// after the last reply.
        /// </summary>
        public long itemCount
        {
            get
            {
                return DBManager.inst.DB_Item.GetQuantity(item.internalId);
            }
        }

        /// <summary>
        /// Price of the next refresh, looked up by how many refreshes have been bought; the popup
        /// treats 0 as a free refresh.
        /// </summary>
        public int festivalCost
        {
            get
            {
                return festivalExchange.GetCostByRefreshCount(refreshCount);
            }
        }

        /// <summary>
        /// Config lookups run first, so festivalExchange and item keep their previous values when a
        /// lookup returns null. The items table is read by the keys "1" to "N", where N is its
        /// count; for example, three entries fill items[0..2] from keys "1", "2" and "3".
        /// </summary>
        public void Decode(object res)
        {
            var activityData = ConfigManager.inst.DB_FestivalActives.GetData(activityId);
            if (activityData != null)
            {
                festivalExchange = ConfigManager.inst.DB_FestivalExchange.GetData(activityData.exchange_group_id);
            }
            if (festivalExchange != null)
            {
                item = ConfigManager.inst.DB_Items.GetItem(festivalExchange.itemCostId);
            }


            Hashtable root = res as Hashtable;
            if (root != null)
            {
                DatabaseTools.UpdateData(root, Param.LAST_REFRESH_TIME, ref lastRefreshTime);
                DatabaseTools.UpdateData(root, Param.REFRESH_COUNT, ref refreshCount);

                Hashtable itemData = root[Param.ITEMS] as Hashtable;
                if (itemData != null)
                {
                    // The list is cleared only when the reply carries an items table, so a reply
                    // without one keeps the current list.
                    items.Clear();
                    long itemConfigId = 0;
                    for (int i = 1; i <= itemData.Count; ++i)
                    {
                        DatabaseTools.UpdateData(itemData, i.ToString(), ref itemConfigId);
                        items.Add(itemConfigId);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True while OnSecond is subscribed to the oscillator, which keeps the subscription single.
    /// </summary>
    private bool secondEvent = false;
    /// <summary>
    /// Bit i tells the card at index i to play its flip on the next reply, even if its item did not
    /// change.
    /// </summary>
    private int revertFlag = 0;
    /// <summary>
    /// Reward id of the slot just bought; a nonzero value makes the next successful reply play the
    /// collect animation.
    /// </summary>
    private long buyItemId = 0;

    [SerializeField]
    Panel panel;
    Data data = new Data();
    /// <summary>
    /// Counts the cooldown expiries OnSecond has seen since Show; the third one closes the dialog
    /// instead of requesting again.
    /// </summary>
    int _count = 0;
    private bool _isDestroy;

    public ActivityFestivalShopPopup()
    {
    }

    public void Show(long activityId)
    {
        // Assigned once so the scroll viewport renders through the UI camera.
        if(panel.viewPort.sourceCamera == null)
        {
            panel.viewPort.sourceCamera = UIManager.inst.ui2DCamera;
        }
        gameObject.SetActive(true);
        data.activityId = activityId;
        // Reset so a reopened popup does not inherit a pending buy, a flip mask or an expiry
        // count.
        _count = 0;
        revertFlag = 0;
        buyItemId = 0;
        RequestManager.inst.SendRequest("activity:loadItems", Utils.Hash(), OnRefreshCallback, true);
        // Each Show adds this handler; Hide and OnDisable remove it.
        DBManager.inst.DB_Item.onDataChanged += OnItemUpdate;
    }

    /// <summary>
    /// Lets a reply that arrives after destruction return before it touches released UI.
    /// </summary>
    void OnDestroy()
    {
        _isDestroy = true;
    }

    void OnDisable()
    {
        // The availability checks keep shutdown from reaching into managers that may already be
        // gone.
        if(GameEngine.IsAvailable)
        {
            DBManager.inst.DB_Item.onDataChanged -= OnItemUpdate;
        }
        if (Oscillator.IsAvailable)
        {
            Oscillator.Instance.secondEvent -= OnSecond;
        }
        secondEvent = false;
    }

    /// <summary>
    /// Rechecks every card's buy button, but only when the changed item is the shop currency.
    /// </summary>
    void OnItemUpdate( long itemid )
    {
        if(data.festivalExchange == null)
        {
            return;
        }
        if(data.item == null)
        {
            return;
        }
        if( itemid == data.item.internalId)
        {
            for( int i = 0; i < panel.slots.Count; ++i )
            {
                panel.slots[i].Check( data.itemCount );
            }
        }
    }

    /// <summary>
    /// Releasing the cards also resets their ids, so their next Setup takes the first-time path.
    /// </summary>
    public void Hide()
    {
        for (int i = 0; i < panel.slots.Count; ++i)
        {
            panel.slots[i].Release();
        }
        DBManager.inst.DB_Item.onDataChanged -= OnItemUpdate;
        if (secondEvent)
        {
            secondEvent = false;
            if (Oscillator.IsAvailable)
            {
                Oscillator.Instance.secondEvent -= OnSecond;
            }
        }

        // Icons are released only if they were built, which matches the null checks that rebuild
        // them in OnRefreshCallback.
        if(panel.costIcon.mainTexture != null)
        {
            BuilderFactory.Instance.Release(panel.costIcon);
        }
        if(panel.TT_RefreshIcon.mainTexture != null)
        {
            BuilderFactory.Instance.Release(panel.TT_RefreshIcon);
        }

        gameObject.SetActive(false);
    }

    /// <summary>
    /// A failed reply returns with no UI change and leaves revertFlag and buyItemId for the next
    /// reply.
    /// </summary>
    public void OnRefreshCallback(bool result, object orgSrc)
    {
        if(_isDestroy)
        {
            return;
        }
        if (result)
        {
            data.Decode(orgSrc);

            if( buyItemId != 0)
            {
                // Builds a single collect entry from the bought reward's config: its amount and
                // its item image.
                FestivalExchangeRewardInfo rewardInfo = ConfigManager.inst.DB_FestivalExchangeReward.GetData(buyItemId);
                ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(rewardInfo.itemRewardId);

                ItemRewardInfo.Data inData = new ItemRewardInfo.Data();
                inData.count = rewardInfo.itemRewardValue;
                inData.icon = info.ImagePath;

                RewardsCollectionAnimator.Instance.Clear();
                RewardsCollectionAnimator.Instance.items.Add(inData);
                RewardsCollectionAnimator.Instance.CollectItems(false);
                AudioManager.Instance.PlaySound("sfx_harvest_timed_chest", false);
            }
        }
        else
        {
            return;
        }

        if (panel.costIcon.mainTexture == null)
        {
            // Both icons show the currency item's image and are built once, until Hide releases
            // them.
            BuilderFactory.Instance.Build(panel.costIcon, data.item.ImagePath, null, true, false, true, string.Empty);
        }
        if (panel.TT_RefreshIcon.mainTexture == null)
        {
            BuilderFactory.Instance.Build(panel.TT_RefreshIcon, data.item.ImagePath, null, true, false, true, string.Empty);
        }

        SetTopValue();

        // A zero price shows the free button instead. Otherwise the paid button is enabled only
        // when enough currency is held; for example, 40 held against a cost of 50 leaves it
        // disabled.
        if (data.festivalCost == 0)
        {
            panel.BT_FreeRefresh.gameObject.SetActive(true);
            panel.BT_Refresh.gameObject.SetActive(false);
        }
        else
        {
            panel.BT_FreeRefresh.gameObject.SetActive(false);
            panel.BT_Refresh.gameObject.SetActive(true);
            panel.BT_Refresh.isEnabled = data.itemCount >= data.festivalCost;
        }

        // Existing cards are reused. currentCount is set before Setup because a first-time Setup
        // checks affordability with it. Check is called again because Setup returns early when the
        // card's item is unchanged and not flagged.
        for (int i = 0; i < panel.slots.Count && i < data.items.Count; ++i)
        {
            panel.slots[i].gameObject.SetActive(true);
            panel.slots[i].currentCount = data.itemCount;
            // Example: buying slot 3 sets revertFlag to 4, so only the card at i = 2 is forced to
            // flip here.
            panel.slots[i].Setup(i + 1, data.activityId, data.items[i], (revertFlag & (1 << i)) > 0);
            panel.slots[i].Check(data.itemCount);
        }

        if (panel.slots.Count < data.items.Count)
        { 
            // New cards are cloned from the hidden template. They need no extra Check, because
            // their first-time Setup already runs it.
            for (int i = panel.slots.Count; i < data.items.Count;++i)
            {
                GameObject item = NGUITools.AddChild(panel.slotContainer.gameObject, panel.orgSlot.gameObject);
                // Names 100, 101 and so on have the same number of digits, so sorting them
                // alphabetically keeps slot order.
                item.name = (100+ i).ToString();
                item.SetActive(true);

                ActivityFestivalShopSlot slot = item.GetComponent<ActivityFestivalShopSlot>();
                slot.currentCount = data.itemCount;
                slot.Setup(i + 1, data.activityId, data.items[i], (revertFlag & (1 << i)) > 0);
                slot.onBuyClick += OnBuyClick;
                panel.slots.Add(slot);
            }
            panel.slotContainer.repositionNow = true;
        }

        // Cards beyond the current item count stay in slots but are hidden.
        for (int i = data.items.Count; i < panel.slots.Count; ++i)
        {
            panel.slots[i].gameObject.SetActive(false);
        }

        // Subscribes once. OnSecond unsubscribes before it sends a request, and this branch
        // subscribes again when the reply arrives.
        if(!secondEvent)
        {
            secondEvent = true;
            Oscillator.Instance.secondEvent += OnSecond;
        }
    }

    public void OnSecond(int serverTime)
    {
        // A lastRefreshTime of 0 means no refresh time has been received yet, so nothing ticks.
        if(data != null && data.lastRefreshTime > 0)
        {
            //this time not over yet
            if( data.lastRefreshTime + data.festivalExchange.refreshCd > NetServerTime.inst.ServerTimestamp)
            {   
                // While the cooldown runs, only the countdown text is redrawn.
                SetTopValue(); 
            }
            else
            {
                //if has been two times refreshed and not over yet, close ui,we should request to server correct the data
                ++_count;
                // _count is reset only in Show, so the third expiry since opening, for example
                // from replies whose refresh time is still in the past, calls
                // UIManager.inst.CloseDlg(null).
                if( _count >= 3)
                {
                    UIManager.inst.CloseDlg(null);
                    return;
                }

                //close second event
                if (secondEvent)
                {
                    // Unsubscribed before the request so no more ticks send requests while it is
                    // pending; the reply subscribes again.
                    secondEvent = false;
                    if (Oscillator.IsAvailable)
                    {
                        Oscillator.Instance.secondEvent -= OnSecond;
                    }
                }

                //refresh all the cards
                revertFlag = 1 | 2 | 4 | 8 | 16 | 32;
                // Cleared so the reply to this automatic reload plays no reward animation.
                buyItemId = 0;
                //wait for request back
                RequestManager.inst.SendRequest("activity:loadItems", Utils.Hash(), OnRefreshCallback, true);
            }
        }
    }

    /// <summary>
    /// The countdown is lastRefreshTime + refreshCd - server time; for example, 1000 + 3600 - 2000
    /// gives 2600 for Utils.FormatTime1. It needs item and festivalExchange to be decoded already.
    /// </summary>
    void SetTopValue()
    {
        panel.LB_RefreshCost.text = data.festivalCost.ToString();
        panel.costValue.text = DBManager.inst.DB_Item.GetQuantity(data.item.internalId).ToString();
        panel.refreshTime.text = Utils.FormatTime1(data.lastRefreshTime + data.festivalExchange.refreshCd - NetServerTime.inst.ServerTimestamp);
    }

    public void OnBackClick()
    {
        // Goes back to the festival entrance for the same activity, if the activity dialog is
        // open.
        ActivityMainDlg dlg = UIManager.inst.GetDlg<ActivityMainDlg>("Activity/ActivityMainDlg");
        if(dlg != null)
        {
            dlg.ShowFestivalEntrance(data.activityId);
        }
    }

    /// <summary>
    /// slotIndex is 1-based, as the card passes it. For slot 2, revertFlag becomes 2, buyItemId
    /// becomes items[1], and the server gets slot_id 2.
    /// </summary>
    public void OnBuyClick(int slotIndex)
    {
        revertFlag = 1 << (slotIndex - 1);
        buyItemId = data.items[slotIndex - 1];

        RequestManager.inst.SendRequest("activity:exchange", Utils.Hash(
            "slot_id", slotIndex), OnRefreshCallback, true);
    }

    public void OnRefreshClick()
    {
        //refresh all the cards
        revertFlag = 1 | 2 | 4 | 8 | 16 | 32;
        // The mask covers card indexes 0 to 5; a card at index 6 or later flips only when its item
        // changes.
        buyItemId = 0;
        RequestManager.inst.SendRequest("activity:refresh", Utils.Hash(), OnRefreshCallback, true);
    }

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset. It binds the panel
    /// fields from fixed child paths and wires the free refresh button.
    /// </summary>
    public void Reset()
    {
        GameObject itemObj = null;
        var t = transform;

        itemObj = t.Find("Btn_Full_Screen_Back").gameObject;
        panel.BT_Back = itemObj.GetComponent<UIButton>();

        itemObj = t.Find("top/icon").gameObject;
        panel.costIcon = itemObj.GetComponent<UITexture>();
        // Cleared so the null checks in OnRefreshCallback build the icon on first use.
        panel.costIcon.mainTexture = null;

        itemObj = t.Find("top/price").gameObject;
        panel.costValue = itemObj.GetComponent<UILabel>();

        itemObj = t.Find("top/time/time").gameObject;
        panel.refreshTime = itemObj.GetComponent<UILabel>();

        itemObj = t.Find("top/Btn_Free").gameObject;
        panel.BT_FreeRefresh = itemObj.GetComponent<UIButton>();
        panel.BT_FreeRefresh.onClick.Clear();
        EventDelegate.Add(panel.BT_FreeRefresh.onClick, OnRefreshClick);

        itemObj = t.Find("top/Btn_Refresh").gameObject;
        panel.BT_Refresh = itemObj.GetComponent<UIButton>();
        // Hidden until a reply decides which of the two refresh buttons applies.
        itemObj.SetActive(false);

        itemObj = t.Find("top/Btn_Refresh/cost").gameObject;
        panel.LB_RefreshCost = itemObj.GetComponent<UILabel>();

        itemObj = t.Find("top/Btn_Refresh/icon").gameObject;
        panel.TT_RefreshIcon = itemObj.GetComponent<UITexture>();
        panel.TT_RefreshIcon.mainTexture = null;

        itemObj = t.Find("OrgStoreItemSlot").gameObject;
        panel.orgSlot = itemObj.GetComponent<ActivityFestivalShopSlot>();
        // The template stays hidden; clones are activated in OnRefreshCallback.
        itemObj.SetActive(false);

        itemObj = t.Find("svCamera").gameObject;
        panel.viewPort = itemObj.GetComponent<UIViewport>();

        itemObj = t.Find("Items").gameObject;
        panel.slotScrollView = itemObj.GetComponent<UIScrollView>();

        itemObj = t.Find("Items/Grid").gameObject;
        panel.slotContainer = itemObj.GetComponent<UIGrid>();
    }
}
