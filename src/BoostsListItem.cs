/*
 * One row in the boost item list; it shows an item with its owned count and offers Use when owned
 * or Buy when not. SetShopItem has to come before SetItem, since SetItem redraws and the redraw
 * needs the shop entry for the price, and to find the item when none is set. The first SetItem
 * also subscribes to item database changes and to both buttons; Clear undoes this so a pooled row
 * can be reused. Buying a boost whose type is already running first asks to replace it. Otherwise
 * the row checks the player's currency, buys and uses one item, and sends the owning dialog back
 * to the menu.
 */
using System;
using UnityEngine;
using DB;
using UI;
using I2.Loc;

public class BoostsListItem : MonoBehaviour
{
    public UILabel ownNum;
    public UIButton buyBtn;
    public UIButton useBtn;

    public UILabel itemPrice;

    public UILabel useBtnDes;

    ShopStaticInfo shopInfo = null;
    public Icon icon;
    ItemStaticInfo item;
    
    /// <summary>
    /// Marks the per-frame price subscription so it is added once and removed in
    /// RemoveEventHandler.
    /// </summary>
    bool isAddedEventHandler = false;
    /// <summary>
    /// Guards the one-time subscription in SetItem; RemoveEventHandler resets it so a reused row
    /// subscribes again.
    /// </summary>
    bool isInit = false;

    public BoostsItemsDlg owner;
    public void SetItem(ItemStaticInfo info)
    {
        item = info;
        UpdateUI();
        if (!isInit)
        {
            isInit = true;
            AddEventHandler();
        }
    }

    public void SetShopItem(ShopStaticInfo info)
    {
        shopInfo = info;
    }

    void AddEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged += OnItemChangeHandler;
        DBManager.inst.DB_Item.onDataRemoved += OnItemChangeHandler;

        EventDelegate.Add(buyBtn.onClick, OnBuyHandler);
        EventDelegate.Add(useBtn.onClick, OnUseItemHandler);
    }

    void OnBuyHandler()
    {
        // A row without a shop entry cannot be bought.
        if (shopInfo == null)
            return;
        BuyAndUserConfirmHandler();
    }

    //购买和使用的确认框
    void BuyAndUserConfirmHandler()
    {
        BoostStaticInfo boost = ConfigManager.inst.DB_Boosts.GetBoostByItemInternalId(item.internalId);
        // A running boost of the same type brings up the replace warning, where only the right
        // button goes on to buy and use.
        bool isStart = Utils.CheckBoostIsStart(boost.Type);
        string des = ScriptLocalization.Get("boost_replace_warning", true);
        if (isStart)
        {
            string buyBtText = ScriptLocalization.Get("shop_buy_yesbtlabel", true);
            string useBtText = ScriptLocalization.Get("shop_buy_nobtlabel", true);
            string title = ScriptLocalization.Get("shop_buy_useTitle", true);

            UIManager.inst.OpenPopup("DoubleButtonPopup",
            new DoubleButtonPopup.Parameter
            {
                setType = DoubleButtonPopup.SetType.LEFT_RIGHT_BUTTON,
                title = title,
                leftButtonText = useBtText,
                leftButtonClickEvent = null,
                rightButtonText = buyBtText,
                rightButtonClickEvent = BackConfirm,
                description = des
            });
        }
        else
        {
            int pay = ItemBag.Instance.GetShopItemPrice(shopInfo.internalId);
            // Too little currency closes the list and shows the not-enough-gold tip instead of
            // buying; e.g. a price of 200 with 150 held stops here.
            if (pay > PlayerData.inst.hostPlayer.Currency)
            {   
                OperationTrace.TraceClickGetMoreButton(name);
                CloseWindow();

                Utils.ShowNotEnoughGoldTip();
                return;
            }
            // One unit is bought and used in a single call, then the list closes.
            ItemBag.Instance.BuyAndUseShopItem(shopInfo.internalId, 1);
            CloseWindow();
        }
    }
    
    void OnUseItemHandler()
    {
        ItemBaseUse itemBaseUse = ItemBaseUse.Create(this.item.internalId);
        // The window closes in the use callback whatever its result.
        itemBaseUse.UseItem((ret, data) => CloseWindow());
    }

    void CloseWindow()
    {
        // A cleared row has no owner, so nothing closes.
        if (owner != null)
        {
            owner.OnBackBtPress();
        }
    }
    void BackConfirm()
    {
        ItemBag.Instance.BuyAndUseShopItem(shopInfo.internalId, 1);
        CloseWindow();
    }

    void OnItemChangeHandler(long internalId)
    {
        // Database events for other items are ignored.
        if (internalId == item.internalId)
        {
            UpdateUI();
        }
    }

    void UpdateUI()
    {
        if(item == null)
            item = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
        
        long cnt = ItemBag.Instance.GetItemCount(item.internalId);

        IconData iconData =
            new IconData(item.ImagePath, new string[] {item.LocName, item.LocDescription, string.Format("x{0}", cnt)});
        iconData.Data = item.internalId;
        icon.FeedData(iconData);

        // The price is written only while none is owned; a price of 0 or less shows the free
        // label.
        if (cnt <= 0 && shopInfo != null)
        {
            if (shopInfo.Price <= 0)
            {
                itemPrice.text = ScriptLocalization.Get("shop_buy_free", true);
            }
            else
            {
                int itemprice = ItemBag.Instance.GetShopItemPrice(shopInfo.ID);
                Utils.SetPriceToLabel(itemPrice, itemprice);

            }
        }

        // The owned count picks which button shows: use above 0, buy otherwise.
        if (cnt > 0)
        {
            ownNum.color = ItemStore.NonZeroColor;
            buyBtn.gameObject.SetActive(false);
            useBtn.gameObject.SetActive(true);
            useBtnDes.text = Utils.XLAT("item_uppercase_use_button");
        }
        else
        {
            ownNum.color = ItemStore.ZeroColor;
            buyBtn.gameObject.SetActive(true);
            useBtn.gameObject.SetActive(false);
        }

        if (shopInfo != null)
        {
            // A limited-time discount that is still running starts a per-frame price refresh,
            // added at most once per row.
            if (shopInfo.Discount_In_Limit_Time != 0 &&
                shopInfo.Limit_Discount_End_Time > NetServerTime.inst.ServerTimestamp && !isAddedEventHandler)
            {
                isAddedEventHandler = true;
                Oscillator.Instance.updateEvent += Process;
            }
        }
    }

    void Process(double time)
    {
        // Each frame the price label is rewritten as plain digits, not through SetPriceToLabel as
        // in UpdateUI.
        if (shopInfo.Price <= 0)
        {
            itemPrice.text = ScriptLocalization.Get("shop_buy_free", true);
        }
        else
        {
            itemPrice.text = ItemBag.Instance.GetShopItemPrice(shopInfo.ID).ToString();
        }
    }
    
    void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnItemChangeHandler;
        DBManager.inst.DB_Item.onDataRemoved -= OnItemChangeHandler;

        EventDelegate.Remove(buyBtn.onClick, OnBuyHandler);
        EventDelegate.Remove(useBtn.onClick, OnUseItemHandler);

        // Cleared so the next SetItem on this pooled row subscribes again.
        isInit = false;
        
        if (isAddedEventHandler)
        {
            isAddedEventHandler = false;
            if (Oscillator.IsAvailable)
                Oscillator.Instance.updateEvent -= Process;
        }
    }
    
    public void Clear()
    {
        RemoveEventHandler();
        // The icon is disposed and the owner dropped after unsubscribing, so a late click or data
        // event cannot close the dialog.
        icon.Dispose();
        owner = null;
    }
}
