/*
 * Drives one card of the festival shop. It shows a reward, its rarity and its price in the shop
 * currency. It enables the buy button when the held amount covers the price, and it reports clicks
 * through onBuyClick with its 1-based index. When handed a different reward or a flip request, it
 * plays its TweenScale forward, swaps content when that finishes, then plays it back and shows the
 * rarity label. Release returns its textures and marks the card as uninitialised, so the next
 * Setup shows content at once.
 */
using UnityEngine;
using UI;
using DB;
using System;

public class ActivityFestivalShopSlot : MonoBehaviour
{
    [System.Serializable]
    protected class Panel
    {
        public TweenScale tweenScale;
        public UILabel itemName;
        public UITexture itemIcon;
        public UILabel itemCount;
        public UILabel rarity_special;
        public UILabel rarity_rare;
        public UITexture itemCostIcon;
        public UILabel itemCostCount;
        public UIButton BT_Buy;
        public UITexture itemBg;
    }

    //activityId unique with slotItemId, but site must be unique, so slot_id is need
    long activityId = -1;
    /// <summary>
    /// -1 means uninitialised; Release sets it and Setup reads it.
    /// </summary>
    long slotItemId = -1;
    /// <summary>
    /// The reward waiting to be shown when the collapse tween finishes.
    /// </summary>
    long newSlotItemId = -1;
    int index = 0;
    /// <summary>
    /// Set only on the first-time path so SetupImd shows the rarity label at once; on the flip path
    /// the label appears after the tween.
    /// </summary>
    bool initFlag = false;
    /// <summary>
    /// Price of this card: the reward's cost times the group's cost rate.
    /// </summary>
    int itemCostCount = 0;

    [SerializeField]
    Panel panel;

    public Action<int> onBuyClick;
    /// <summary>
    /// Currency held, set by the popup before Setup so SetupImd can check affordability.
    /// </summary>
    public long currentCount = 0;
    long _itemId;

    /// <summary>
    /// Takes one of three paths. First use shows content at once, an unchanged reward with no flip
    /// request does nothing, and anything else flips the card.
    /// </summary>
    public void Setup(int inIndex, long inActivityId, long inSlotItemId, bool needRevert = false)
    {
        index = inIndex;
        //initialize
        if (slotItemId == -1 || activityId == -1)
        {
            activityId = inActivityId;
            initFlag = true;
            SetupImd(inSlotItemId);
        }
        //same slot
        else if (slotItemId == inSlotItemId && activityId == inActivityId && needRevert == false)
        {
            return;
        }
        //different do turn over animator
        else
        {
            activityId = inActivityId;
            newSlotItemId = inSlotItemId;
            // The true argument registers the handler for one firing only, so each flip runs
            // OnTweenEnd once.
            EventDelegate.Add(panel.tweenScale.onFinished, OnTweenEnd, true);
            panel.tweenScale.PlayForward();
            panel.rarity_rare.gameObject.SetActive(false);
            panel.rarity_special.gameObject.SetActive(false);
        }
    }

    public void OnIconClick()
    {
        Utils.ShowItemTip(_itemId, panel.itemBg.transform);
    }

    public void OnIconPress()
    {
        Utils.DelayShowTip(_itemId, panel.itemBg.transform);
    }

     public void OnIconRelease()
    {
        Utils.StopShowItemTip();
    }

    /// <summary>
    /// Looks up the reward and the activity's exchange group in config and fills every label and
    /// icon. Example: a cost of 5 with a rate of 10 shows a price of 50, and Check then enables
    /// buying only when 50 or more are held.
    /// </summary>
    public void SetupImd(long inSlotItemId)
    {
        slotItemId = inSlotItemId;
        var itemData = ConfigManager.inst.DB_FestivalExchangeReward.GetData(slotItemId);
        var itemInfo = ConfigManager.inst.DB_Items.GetItem(itemData.itemRewardId);
        _itemId = itemData.itemRewardId;
        Utils.SetItemName(panel.itemName, itemInfo.internalId);
        BuilderFactory.Instance.Build(panel.itemIcon, itemInfo.ImagePath, null, false, false, true, string.Empty);
        panel.itemCount.text = itemData.itemRewardValue.ToString();

        var activityData = ConfigManager.inst.DB_FestivalActives.GetData(activityId);
        var exchangeGroupData = ConfigManager.inst.DB_FestivalExchange.GetData(activityData.exchange_group_id);
        itemInfo = ConfigManager.inst.DB_Items.GetItem(exchangeGroupData.itemCostId);
        BuilderFactory.Instance.Build(panel.itemCostIcon, itemInfo.ImagePath, null, true, false, true, string.Empty);
        Utils.SetItemBackground(panel.itemBg, _itemId);

        itemCostCount = itemData.cost * exchangeGroupData.itemCostRate;
        panel.itemCostCount.text = itemCostCount.ToString();
        Check(currentCount);

        panel.rarity_rare.gameObject.SetActive(false);
        panel.rarity_special.gameObject.SetActive(false);
        if( initFlag )
        {
            initFlag = false;
            if(itemData.type == "rare")
            {
                panel.rarity_rare.gameObject.SetActive(true);
            }
            else if(itemData.type == "special")
            {
                panel.rarity_special.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Example: 49 held against a price of 50 leaves the button disabled.
    /// </summary>
    public void Check(long count)
    {
        panel.BT_Buy.isEnabled = count >= itemCostCount;
    }

    public void Release()
    {
        if (panel.itemIcon.mainTexture != null)
        {
            BuilderFactory.Instance.Release(panel.itemIcon);
        }
        if (panel.itemCostIcon.mainTexture != null)
        {
            BuilderFactory.Instance.Release(panel.itemCostIcon);
        }

        activityId = -1;
        slotItemId = -1;
    }

    /// <summary>
    /// Runs when the collapse ends. It fills in the new reward while the card is flat, plays the
    /// tween back, and shows the rarity label through another one-shot handler when the expand
    /// finishes.
    /// </summary>
    public void OnTweenEnd()
    {
        SetupImd(newSlotItemId);
        EventDelegate.Add(panel.tweenScale.onFinished, () => {

            var itemData = ConfigManager.inst.DB_FestivalExchangeReward.GetData(slotItemId);
            if(itemData.type == "rare")
            {
                panel.rarity_rare.gameObject.SetActive(true);
            }
            else if(itemData.type == "special")
            {
                panel.rarity_special.gameObject.SetActive(true);
            }
        }, true);
        panel.tweenScale.PlayReverse();
    }

    /// <summary>
    /// index is 1-based, as set by Setup.
    /// </summary>
    public void OnBuyClick()
    {
        if(onBuyClick != null)
        {
            onBuyClick(index);
        }
    }

    /// <summary>
    /// Binds fields from fixed child paths in the editor. to.y is set to 0 so that playing forward
    /// collapses the card vertically.
    /// </summary>
    public void Reset()
    {
        var t = transform;
        var itemObj = t.gameObject;
        panel.tweenScale = itemObj.GetComponent<TweenScale>();
        panel.tweenScale.to.y = 0;

        itemObj = t.Find("IconName").gameObject;
        panel.itemName = itemObj.GetComponent<UILabel>();
        itemObj = t.Find("ItemIcon").gameObject;
        panel.itemIcon = itemObj.GetComponent<UITexture>();
        itemObj = t.Find("itemCount").gameObject;
        panel.itemCount = itemObj.GetComponent<UILabel>();
        itemObj = t.Find("rarity_rare").gameObject;
        panel.rarity_rare = itemObj.GetComponent<UILabel>();
        itemObj = t.Find("rarity_special").gameObject;
        panel.rarity_special = itemObj.GetComponent<UILabel>();
        
        itemObj = t.Find("btn_buy").gameObject;
        panel.BT_Buy = itemObj.GetComponent<UIButton>();
        panel.BT_Buy.onClick.Clear();
        EventDelegate.Add(panel.BT_Buy.onClick, OnBuyClick);
        itemObj = t.Find("btn_buy/icon").gameObject;
        panel.itemCostIcon = itemObj.GetComponent<UITexture>();
        itemObj = t.Find("btn_buy/price").gameObject;
        panel.itemCostCount = itemObj.GetComponent<UILabel>();
    }
}
