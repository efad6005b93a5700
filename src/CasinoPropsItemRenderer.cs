/*
 * Renders one casino prop row for an item. It resolves the item and its shop entry from either id,
 * shows the icon, the owned count and the price, and switches between a use panel and a buy panel.
 * While the row is live, item and user data-change events refresh it. SetShopItemData or
 * SetItemData subscribes to those events, and Dispose unsubscribes.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using UI;

public class CasinoPropsItemRenderer : MonoBehaviour
{
	public Icon item;
	public GameObject useContent;
	public GameObject buyContent;
	public UILabel price;
	public UILabel count;
	public Color normalColor = Color.white;

	/// <summary>
	/// Stops repeated Set*Data calls from subscribing twice; RemoveEventHandler clears it.
	/// </summary>
	private bool init;

	private long item_id;

    private long shop_id;

	public void SetShopItemData(long shopItem)
	{
		// Disposes the previous icon before the row is filled again.
		Clear ();

		shop_id = shopItem;
		ShopStaticInfo _shop = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shop_id);
		item_id = _shop.Item_InternalId;

		Initialize ();

		UpdateUI ();
	}
	
	public void SetItemData(long item_interId)
	{
		item_id = item_interId;

		// With no shop entry, shop_id is 0, which hides the price and the buy panel in Refresh.
		ShopStaticInfo _shop = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId (item_interId);
		if(_shop!=null)
		{
			shop_id = _shop.internalId;
		}
		else
		{
			shop_id = 0;
		}

		Initialize ();

		UpdateUI ();
	}

	void Initialize()
	{
		AddEventHandler ();

	}

	public void Dispose()
	{
		Clear ();

		RemoveEventHandler ();
	}

	public void OnUseItem()
	{
		//check requirement
		if(!ItemBag.Instance.CheckCanUse(item_id))
		{
			// Players who can't use the item get a toast with its required level, and nothing is
			// used.
			ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);
			
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add ("num", info.RequireLev.ToString());
			
			string toast = I2.Loc.ScriptLocalization.GetWithPara ("toast_item_requirement_tip", para);
			UIManager.inst.toast.Show(toast, null, 3);
			return;
		}

		long itemCount = ItemBag.Instance.GetItemCount (item_id);

		// With exactly one owned, the item is used at once; any other count opens the use-or-buy
		// popup with the item id.
		if (itemCount == 1) {
			ItemBag.Instance.UseItem (item_id);
		} else {
			ItemUseOrBuyPopup.Parameter p = new ItemUseOrBuyPopup.Parameter();
			p.item_id = item_id;
			
			UIManager.inst.OpenPopup("ItemUseOrBuyPopup", p);
		}
	}

	public void OnBuyAndUseItem()
	{
		//check requirement
		if(!ItemBag.Instance.CheckCanUse(item_id))
		{
			ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);
			
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add ("num", info.RequireLev.ToString());
			
			string toast = I2.Loc.ScriptLocalization.GetWithPara ("toast_item_requirement_tip", para);
			UIManager.inst.toast.Show(toast, null, 3);
			return;
		}

		// Gold is checked first so the popup, given the shop id, only opens when the price is
		// affordable.
		int shop_price = ItemBag.Instance.GetShopItemPrice(shop_id);
		//check whether has enough gold
		if (PlayerData.inst.hostPlayer.Currency < shop_price)
		{
			OperationTrace.TraceClickGetMoreButton(name);
			Utils.ShowNotEnoughGoldTip();
			return;
		}


		ItemUseOrBuyPopup.Parameter p = new ItemUseOrBuyPopup.Parameter();
		p.shop_id = shop_id;
		
		UIManager.inst.OpenPopup("ItemUseOrBuyPopup", p);
	}

	void Clear()
	{
		item.Dispose ();
	}

	private void AddEventHandler()
	{
		if (!init)
		{
			init = true;
			DBManager.inst.DB_Item.onDataChanged += OnDataChange;
			DBManager.inst.DB_Item.onDataRemoved += OnDataChange;
			DBManager.inst.DB_User.onDataChanged += OnUerDataChange;
		}
	}

	void UpdateUI()
	{
		ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(item_id);
		item.SetData (info.ImagePath, new string[] { info.LocName, info.LocDescription });

		Refresh ();
	}

	private void OnUerDataChange(long user_id)
	{
		if (user_id == PlayerData.inst.uid)
		{
			Refresh();
		}
	}

	void Refresh()
	{
		long itemCount = ItemBag.Instance.GetItemCount (item_id);

		// Both panels start hidden. The use panel shows when any items are owned; otherwise the
		// buy panel shows only with a shop entry. The price label shows only when the price is
		// above 0 and turns red when currency is below it.
		NGUITools.SetActive (useContent, false);
		NGUITools.SetActive (buyContent, false);

		count.text = itemCount.ToString ();

		int shop_price = 0;
		if(shop_id>0)
		{
			shop_price = ItemBag.Instance.GetShopItemPrice(shop_id);
		}

		price.text = shop_price.ToString ();
		if (PlayerData.inst.hostPlayer.Currency >= shop_price)
		{
			price.color = normalColor;
		}
		else
		{
			price.color = Color.red;
		}
		NGUITools.SetActive (price.gameObject, shop_price>0);
		if (itemCount <= 0)
		{
			NGUITools.SetActive (buyContent, shop_id>0);
		}
		else
		{
			NGUITools.SetActive (useContent, true);
		}
	}
	
	private void OnDataChange(long item_id)
	{
		// Only this row's item triggers a refresh; the parameter shadows the field, hence
		// this.item_id.
		if(this.item_id ==  item_id)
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
