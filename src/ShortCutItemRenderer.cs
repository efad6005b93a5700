/*
 * Shows one shortcut row for an item, found either by shop id through SetShopItemData or by item
 * id through SetItemData, which looks up a matching shop entry and uses 0 when there is none. Each
 * setter feeds the icon and calls Refresh. Refresh shows the owned count and price, then shows the
 * use content when some are owned, or the buy content when none are owned and a shop entry exists.
 * The row subscribes once to item and user data events so it refreshes when its item or the local
 * player's data change, and Dispose releases the icon and unsubscribes. Using or buying first
 * checks the item's level requirement and shows a toast when it is not met.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;
using DB;

public class ShortCutItemRenderer : MonoBehaviour {
    public Icon item;
    public GameObject useContent;
    public GameObject buyContent;
    public UILabel price;
    public UILabel count;

    public Color normalColor = Color.white;
    /// <summary>
    /// True while subscribed to the data events, so repeated setup calls do not add the handlers
    /// twice.
    /// </summary>
    private bool init = false;

    private long item_id;
    /// <summary>
    /// Shop entry for the item. A value of 0 means there is none, which hides the price and the buy
    /// content.
    /// </summary>
    private long shop_id;
    public void SetShopItemData(long shopItem)
    {
        // Disposes the icon before the new data is fed in.
        Clear();
        shop_id = shopItem;
        var shopInfo = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shop_id);
        item_id = shopInfo.Item_InternalId;
        Init();
        UpdateUI();
    }

    public void SetItemData(long item_interId)
    {
        item_id = item_interId;
        ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(item_interId);
        if(shopInfo != null)
        {
            shop_id = shopInfo.internalId;
        }
        else
        {
            shop_id = 0;
        }
        Init();
        UpdateUI();
    }

    void Init()
    {
        AddEventHandler();
    }

    public void Dispose()
    {
        Clear();
        RemoveEventHandler();
    }

    public void OnUseItem() {
        if (!ItemBag.Instance.CheckCanUse(item_id))
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);
            // The toast fills the num placeholder with the item's required level.
            Dictionary<string, string> dicParameters = new Dictionary<string, string>();
            dicParameters.Add("num", info.RequireLev.ToString());
            string Item_requirement = ScriptLocalization.GetWithPara("toast_item_requirement_tip",dicParameters , true);
            UIManager.inst.toast.Show(Item_requirement, null);
            return;
        }
        long count = ItemBag.Instance.GetItemCount(item_id);
        // A single owned unit is used directly; any other count opens the use-or-buy popup for the
        // item.
        if (count == 1)
        {
            ItemBag.Instance.UseItem(item_id, 1);
        }
        else { 
            ItemUseOrBuyPopup.Parameter parameter = new ItemUseOrBuyPopup.Parameter();
            parameter.item_id = item_id;
            UIManager.inst.OpenPopup("ItemUseOrBuyPopup", parameter);
        }
    }

    public void OnBuyAndUseItem() { 
        if (!ItemBag.Instance.CheckCanUse(item_id))
        {
            ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);
            Dictionary<string, string> dicParameters = new Dictionary<string, string>();
            dicParameters.Add("num", info.RequireLev.ToString());
            string Item_requirement = ScriptLocalization.GetWithPara("toast_item_requirement_tip", dicParameters, true);
            UIManager.inst.toast.Show(Item_requirement, null);
            return;
        }
      
        // Example: a price of 200 with 150 currency shows the not-enough-gold tip; with 200 or
        // more, the buy popup opens for the shop entry.
        int price = ItemBag.Instance.GetShopItemPrice(shop_id);
        if (PlayerData.inst.hostPlayer.Currency < price)
        {
            OperationTrace.TraceClickGetMoreButton(this.name);
            Utils.ShowNotEnoughGoldTip();
        }
        else
        {
            ItemUseOrBuyPopup.Parameter parameter = new ItemUseOrBuyPopup.Parameter();
            parameter.shop_id = shop_id;
            UIManager.inst.OpenPopup("ItemUseOrBuyPopup", parameter);
        }
    }

    private void Clear() {
        item.Dispose();
    }

    private void AddEventHandler() { 
        // Only the first call subscribes; RemoveEventHandler resets the flag.
        if(init == false){
            init = true;
            DBManager.inst.DB_Item.onDataChanged += OnDataChange;
            DBManager.inst.DB_Item.onDataRemoved += OnDataChange;
        DBManager.inst.DB_User.onDataChanged += OnUerDataChange;
        }
    }

    private void UpdateUI() {
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);

        // The icon gets the item's image, name and description, with the item id attached as its
        // data.
        IconData icon = new IconData(info.ImagePath, new string[] { info.LocName, info.LocDescription });
        icon.Data = item_id;
        item.FeedData(icon);
        Refresh();
    }

    private void OnUerDataChange(long user_id) { 
        // User data changes for other players are ignored.
        if(user_id == PlayerData.inst.uid)
        {
            Refresh();
        }
    }

    private void Refresh() {
        long itemCount = ItemBag.Instance.GetItemCount(item_id);
        // Both contents are hidden first, so at most one of them is shown by the end.
        NGUITools.SetActive(useContent, false);
        NGUITools.SetActive(buyContent, false);
        count.text = itemCount.ToString();
        int singlePrice = 0;
        if (shop_id > 0)
        {
            singlePrice = ItemBag.Instance.GetShopItemPrice(shop_id);
        }
      
        price.text = singlePrice.ToString();
        // The price turns red when the player cannot afford one unit. With no shop entry,
        // singlePrice stays 0 and the label is hidden below.
        if (PlayerData.inst.hostPlayer.Currency >= singlePrice)
        {
            price.color = normalColor;    
        }
        else {
            price.color = Color.red;
        }
        NGUITools.SetActive(price.gameObject, singlePrice > 0);
        
        // Example: 0 owned with shop_id 12 shows the buy content, 0 owned with shop_id 0 shows
        // neither, and 3 owned shows the use content.
        if (itemCount <= 0)
        {
            NGUITools.SetActive(buyContent, shop_id > 0);
        }
        else { 
            NGUITools.SetActive(useContent, true);
        }
        
    }

    /// <summary>
    /// Both item changes and item removals reach this handler, and it refreshes only when the id
    /// matches this row's item.
    /// </summary>
    private void OnDataChange(long item_id) {
        if(this.item_id == item_id)
        {
            Refresh();
        }
    }

    private void RemoveEventHandler()
    {
        DBManager.inst.DB_Item.onDataChanged -= OnDataChange;
        DBManager.inst.DB_Item.onDataRemoved -= OnDataChange;
        DBManager.inst.DB_User.onDataChanged -= OnUerDataChange;
        init = false;
    }
}
