/*
 * Drives one row of an item store that shows either a shop offer, set through SetShopStaticInfo,
 * or an owned consumable, set through SetItemData. Both setters redraw through UpdateUINew, which
 * resolves the item's static info and shows the owned count, name, icon and price. While a
 * limited-time discount is still running, UpdateUINew also subscribes Process to the Oscillator
 * update event so the price label refreshes on each tick. Clear undoes that subscription, releases
 * the icon texture and drops the shop info. SwitchLocation picks the buy or the use button
 * depending on whether the row sits in the store or the bag.
 */
using System;
using UnityEngine;
using DB;
using I2.Loc;

public class ShopItemUI : MonoBehaviour
{
	public UITexture itemIconTexture;//图片
	public UILabel itemName;//名称
	public UILabel itemPrice;//价格
	public UILabel ownNum;//拥有数量
	public UIButton buyBtn;//购买按钮
	public UIButton useBtn;

	public Action<ShopItemUI> onItemClicked;

    /// <summary>
    /// Keeps Process from being subscribed to the Oscillator more than once; Clear resets it.
    /// </summary>
    private bool isAddedEventHandler = false;

    /// <summary>
    /// Record given to SetItemData; UpdateUINew also falls back to it for the owned count when the
    /// bag has no record.
    /// </summary>
    private DB.ConsumableItemData _data = null;
    /// <summary>
    /// With shop info set, looks the owned record up fresh on every read, so it reflects current
    /// bag contents and is null when nothing is owned. Without shop info, it is the record given
    /// to SetItemData.
    /// </summary>
    public DB.ConsumableItemData item
    {
        get
        {
            if(this.ShopStaticInfo != null)
            {
                ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(this.ShopStaticInfo.Item_InternalId);
                DB.ConsumableItemData itemData = DBManager.inst.DB_Item.Get(itemInfo.internalId);
                return itemData;
            }
            return _data;
        }
    }

    public ShopStaticInfo ShopStaticInfo { get; protected set; }

    public long GetQuantity()
    {
        if (item != null)
        {
            return item.quantity;
        }
        return 0;
    }

    /// <summary>
    /// Returns an empty string when the row has no shop info.
    /// </summary>
    public string GetCategory()
    {
        if (this.ShopStaticInfo != null)
        {
            return this.ShopStaticInfo.Category;
        }
        return string.Empty;
    }

    public void SetShopStaticInfo(ShopStaticInfo info)
    {
        this.ShopStaticInfo = info;
        UpdateUINew();
    }

	public void Clear()
	{
        if(isAddedEventHandler)
        {
            isAddedEventHandler = false;
            // Skips the unsubscribe when the Oscillator is not available.
            if (Oscillator.IsAvailable)
            {
                Oscillator.Instance.updateEvent -= Process;
            }
        }
        BuilderFactory.Instance.Release(itemIconTexture);
        this.ShopStaticInfo = null;
	}

    public void SetItemData(DB.ConsumableItemData data)
    {
        _data = data;
        UpdateUINew();
    }

    /// <summary>
    /// Shop info wins over _data when choosing the item, so one of the two must be set before this
    /// runs.
    /// </summary>
    private void UpdateUINew()
    {
        long itemID = 0;
        DB.ConsumableItemData itemData = null;
        if(this.ShopStaticInfo != null)
        {
            itemID = this.ShopStaticInfo.Item_InternalId;
        }
        else
        {
            itemID = _data.internalId;
        }
        
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(itemID);
        itemData = DBManager.inst.DB_Item.Get(itemInfo.internalId);
        // When the bag has no record, the given _data supplies the count; with only shop info set,
        // the count falls to 0.
        if(itemData == null)
        {
            itemData = _data;
        }
        if(itemData == null)
        {
            itemData = _data;
        }
        long ownedCount = 0;
        if(itemData != null)
        {
            ownedCount = itemData.quantity;
        }
        ownNum.text = string.Format("x{0}", ownedCount);
        itemName.text = ScriptLocalization.Get(itemInfo.Loc_Name_Id, true);
        string path = itemInfo.ImagePath;
        // Shop rows use the shop's own image under Texture/ItemIcons instead of the item's image
        // path.
        if(this.ShopStaticInfo != null)
        {
            path = "Texture/ItemIcons/" + this.ShopStaticInfo.Image;
        }
        BuilderFactory.Instance.HandyBuild(itemIconTexture, path,null, true);
        
        if (this.ShopStaticInfo != null)
        {
            // A price of zero or less shows the localized free text instead of a number.
            if (this.ShopStaticInfo.Price <= 0)
            {
                itemPrice.text = ScriptLocalization.Get("shop_buy_free", true);
            }
            else
            {
                itemPrice.text = ItemBag.Instance.GetShopItemPrice(this.ShopStaticInfo.ID).ToString();
            }
            
            // Subscribes once while the discount flag is set and its end time is later than the
            // server time; Process then keeps the label current.
            if (this.ShopStaticInfo.Discount_In_Limit_Time != 0 && this.ShopStaticInfo.Limit_Discount_End_Time > NetServerTime.inst.ServerTimestamp)
            {
                if(isAddedEventHandler == false)
                {
                    isAddedEventHandler = true;
                    Oscillator.Instance.updateEvent += Process;
                }
            }
        }
        else
        {
            itemPrice.text = string.Empty;
            // Without shop info there is no price to refresh, so any earlier Process subscription
            // is dropped.
            if (Oscillator.IsAvailable)
            {
                Oscillator.Instance.updateEvent -= Process;
            }
        }
        // Any positive count uses NonZeroColor; zero uses ZeroColor.
        if(ownedCount > 0)
        {
            ownNum.color = ItemStore.NonZeroColor;
        }
        else
        {
            ownNum.color = ItemStore.ZeroColor;
        }
    }

    /// <summary>
    /// Called on every Oscillator update while subscribed and repeats the price logic of
    /// UpdateUINew; the time argument is not read.
    /// </summary>
    private void Process(double time)
    {
        if(this.ShopStaticInfo.Price <= 0)
        {
            itemPrice.text = ScriptLocalization.Get("shop_buy_free", true);
        }
        else
        {
            itemPrice.text = ItemBag.Instance.GetShopItemPrice(this.ShopStaticInfo.ID).ToString();
        }
    }

	public void OnBuyClicked()
	{
		// One unit is bought only when the bag's check passes.
		if(ItemBag.Instance.CheckCanBuyShopItem(this.ShopStaticInfo.ID,true))
		{
            ItemBag.Instance.BuyShopItem(ShopStaticInfo.internalId,1);
		}

	}
    public void OnItemClicked()
    {
        if(onItemClicked != null)
            onItemClicked(this);
    }

    /// <summary>
    /// Store mode shows only the buy button. Bag mode shows only the use button, enabled only when
    /// at least one unit is owned and the item is usable there.
    /// </summary>
    public void SwitchLocation(bool toStore)
    {
        if (toStore)
        {
            SetUseButtonActive(false);
            buyBtn.gameObject.SetActive(true);
        }
        else
        {
            SetUseButtonActive(true);
            buyBtn.gameObject.SetActive(false);
            // A row set through SetItemData has no shop info; its own item's bag rule applies.
            if(this.GetQuantity() <= 0 || (this.ShopStaticInfo != null ? ItemBag.CanShopItemBeUsedInStore(this.ShopStaticInfo) : ItemBag.CanUseInItemBag(this.item.internalId)) == false)
            {
                SetUseButtonEnable(false);
            }
            else
            {
                SetUseButtonEnable(true);
            }
        }
    }

    private void SetUseButtonActive(bool active)
    {
        if(this.useBtn != null)
        {
            this.useBtn.gameObject.SetActive(active);
        }
    }

    private void SetUseButtonEnable(bool enable)
    {
        if (this.useBtn != null)
        {
            this.useBtn.isEnabled = enable;
        }
    }

    /// <summary>
    /// Uses one unit of the owned record. With shop info set, item is looked up fresh, so nothing
    /// happens when none is owned.
    /// </summary>
    public void OnUse()
    {
        if(item != null)
        {
            ItemBag.Instance.UseItem(item.internalId, 1);
        }
    }

    /// <summary>
    /// Needs shop info to be set; buys and uses one unit in a single call.
    /// </summary>
    public void OnBuyAndUse()
    {
        ItemBag.Instance.BuyAndUseShopItem(ShopStaticInfo.internalId, 1);
    }
}
