/*
 * A list row for one VIP shop item. The caller sets the shop entry, then the item. UpdateUI
 * resolves the item from the shop entry when none was given, then shows the owned count, the name,
 * the description and the icon, and chooses the buy or use button based on the count. The first
 * SetItem subscribes to item data changes and button clicks. Clear removes these subscriptions, so
 * the row can be reused from a pool. While a limited-time discount is running, the price label is
 * rewritten on every Oscillator update.
 */
using UnityEngine;
using I2.Loc;
using UI;
using DB;

public class VIPListItem : MonoBehaviour {
	public UILabel itemName;
	public UITexture itemIcon;
	public UILabel itemDesc;
	public UILabel ownNum;
	public UIButton buyBtn;
	public UIButton useBtn;
	public UILabel itemPrice;
	public Texture missingIcon;
	
	private ShopStaticInfo shopInfo;
	private ItemStaticInfo item;
	
	private bool isAddedEventHandler;
	private bool isInit;
	private System.Action callback;

	public void SetItem(ItemStaticInfo info, System.Action callback)
	{
		item = info;
		this.callback = callback;
		UpdateUI();
		// isInit stops repeated SetItem calls on a reused row from subscribing twice;
		// RemoveEventHandler resets it.
		if (!isInit) {
			isInit= true;
			AddEventHandler();
		}
	}
	
	public void SetShopItem(ShopStaticInfo info)
	{
		shopInfo = info;
	}
	
	private void AddEventHandler()
	{
		DBManager.inst.DB_Item.onDataChanged += OnItemChangeHandler;
		DBManager.inst.DB_Item.onDataRemoved += OnItemChangeHandler;
		
		EventDelegate.Add(buyBtn.onClick, OnBuyHandler);
		EventDelegate.Add(useBtn.onClick, OnUseItemHandler);
	}

	void OnBuyHandler()
	{		
		int price = ItemBag.Instance.GetShopItemPrice(shopInfo.ID);
		// If the price exceeds the player's currency, the row shows the not-enough-gold tip and
		// stops. Otherwise it opens the buy popup for this shop entry.
		if (price > PlayerData.inst.hostPlayer.Currency) {
			OperationTrace.TraceClickGetMoreButton(this.name);
			Utils.ShowNotEnoughGoldTip();
			CloseWindow();
			return;
		}

		ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
		param.shop_id = shopInfo.internalId;
		UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
	}
	
	void BuyAndUserConfirmHandler()
	{
		long consume = ItemBag.Instance.GetShopItemPrice(shopInfo.Item_InternalId);
		if (PlayerData.inst.hostPlayer.Currency < consume)
		{
			OperationTrace.TraceClickGetMoreButton(this.name);
			Utils.ShowNotEnoughGoldTip();
			return;
		}
		
		ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
		param.shop_id = shopInfo.internalId;
		UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
	}
	
	void OnUseItemHandler()
	{
		ItemUseOrBuyPopup.Parameter param = new ItemUseOrBuyPopup.Parameter();
		param.shop_id = shopInfo.internalId;
		// The same popup is opened in use mode for an item that is already owned.
		param.type = ItemUseOrBuyPopup.Parameter.Type.UseItem;
		UIManager.inst.OpenPopup("ItemUseOrBuyPopup", param);
	}

	void BackConfirm ()
	{
		ItemBag.Instance.UseItem(item.ID, null, OnUseOrBuyCallback, 1);
		CloseWindow();
	}

	void OnUseOrBuyCallback (bool ret, object data)
	{
		// The callback runs only when the call succeeded and a callback was set; both dialogs
		// above pass null.
		if (ret && callback != null)
			callback();
	}

	void CloseWindow ()
	{
	}
	
	private void OnItemChangeHandler(long internalId)
	{
		// Only changes to this row's own item trigger a refresh.
		if(internalId == item.internalId)
		{
			UpdateUI();
		}
	}
	
	void UpdateUI()
	{
		if (item == null) {
			// A row created with a null item takes its item from the shop entry, so shopInfo must
			// be set first.
			item = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
		}
		DB.ConsumableItemData itemData = DBManager.inst.DB_Item.Get(item.internalId);
		long ownNumber = ItemBag.Instance.GetItemCount(item.internalId);
		ownNum.text = string.Format("x{0}", ownNumber);

		string itemName = ScriptLocalization.Get(item.Loc_Name_Id, true);
		string itemDesc = ScriptLocalization.Get(item.Loc_Description_Id, true);
		this.itemName.text = itemName;
		this.itemDesc.text = itemDesc;
		
		string path = string.Format("Texture/ItemIcons/{0}", item.ID);
		BuilderFactory.Instance.HandyBuild(itemIcon, path, null, true, false, string.Empty);

		// The price label is set only when none are owned. A free entry (Price 0 or less) shows
		// the localized "free" text. With some owned, the label keeps its old text and the use
		// button replaces buy.
		if (ownNumber <= 0) {
			if (shopInfo.Price <= 0) {
				itemPrice.text = ScriptLocalization.Get("shop_buy_free", true);
			} else {
				Utils.SetPriceToLabel(itemPrice, ItemBag.Instance.GetShopItemPrice(shopInfo.ID));
			}
		}
		
		if (ownNumber > 0)
		{
			ownNum.color = ItemStore.NonZeroColor;
			buyBtn.gameObject.SetActive(false);
			useBtn.gameObject.SetActive(true);
		}
		else
		{
			ownNum.color = ItemStore.ZeroColor;
			buyBtn.gameObject.SetActive(true);
			useBtn.gameObject.SetActive(false);
		}

		// A ticking price update is added once, only while a discount is set and its end time is
		// still after the server time.
		if (shopInfo != null && shopInfo.Discount_In_Limit_Time != 0 && shopInfo.Limit_Discount_End_Time > NetServerTime.inst.ServerTimestamp && !isAddedEventHandler)
		{
			isAddedEventHandler = true;
			Oscillator.Instance.updateEvent += Process;
		}
	}

	void Process (double time)
	{
		// Each tick rewrites the price as a plain number; it does not use SetPriceToLabel as
		// UpdateUI does.
		if (shopInfo.Price <= 0) {
			itemPrice.text = ScriptLocalization.Get("shop_buy_free", true);
		}
		else {
			itemPrice.text = ItemBag.Instance.GetShopItemPrice(shopInfo.ID).ToString();
		}
	}
	
	void RemoveEventHandler()
	{
		DBManager.inst.DB_Item.onDataChanged -= OnItemChangeHandler;
		DBManager.inst.DB_Item.onDataRemoved -= OnItemChangeHandler;
		EventDelegate.Remove(buyBtn.onClick, OnBuyHandler);
		EventDelegate.Remove(useBtn.onClick, OnUseItemHandler);
		isInit = false;
		
		if (isAddedEventHandler) {
			isAddedEventHandler = false;
			// Unsubscribing is skipped when no Oscillator instance is available.
			if (Oscillator.IsAvailable) {
				Oscillator.Instance.updateEvent -= Process;
			}
		}
	}
	
	public void Clear()
	{
		RemoveEventHandler();
		BuilderFactory.Instance.Release(itemIcon);
	}
}
