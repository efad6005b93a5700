/*
 * Shows the item that finishes the current dungeon run and how many the player owns, and lets the
 * player either use one or buy one with gold. UpdateUI looks up the item and its shop entry and
 * stores them; both button handlers depend on those stored values and return when they are
 * missing. Both buttons are enabled only while the knight is inside the dungeon. A successful use
 * or purchase through ItemUseOrBuyPopup closes this popup.
 */
using UI;
using DB;
using UnityEngine;

public class DragonKnightDungeonFinishPopup : UI.Popup
{
	public UILabel itemName;
	public UILabel itemDesc;
	public UILabel itemCountText;
	public UITexture itemTexture;
	public UIButton useItemButton;
	public UIButton useGoldButton;
	public UILabel useGoldAmount;

	private ItemStaticInfo _itemStaticInfo;
	private ShopStaticInfo _shopStaticInfo;
	
	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		
		UpdateUI();
	}
	
	public void OnCloseBtnPressed()
	{
		UIManager.inst.ClosePopup(ID);
	}
	
	/// <summary>
	/// Shows a level-requirement toast when the item can't be used yet. With at least one in the
	/// bag, the item is used directly and the popup closes. With none, ItemUseOrBuyPopup opens for
	/// a single item, and its callback closes this popup on success.
	/// </summary>
	public void OnUseItemBtnPressed()
	{
		if(_itemStaticInfo == null)
		{
			return;
		}
		
		if (!ItemBag.Instance.CheckCanUse(_itemStaticInfo.internalId))
		{
			System.Collections.Generic.Dictionary<string, string> param = new System.Collections.Generic.Dictionary<string, string>();
			param.Add("num", _itemStaticInfo.RequireLev.ToString());
			string wording = I2.Loc.ScriptLocalization.GetWithPara("toast_item_requirement_tip", param, true);
			UIManager.inst.toast.Show(wording, null, 3f);
			return;
		}
		
		long itemCount = ItemBag.Instance.GetItemCount(_itemStaticInfo.internalId);
		if (itemCount >= 1)
		{
			ItemBag.Instance.UseItem(_itemStaticInfo.internalId);
			OnCloseBtnPressed();
		}
		else
		{
			ItemUseOrBuyPopup.Parameter parameter = new ItemUseOrBuyPopup.Parameter();
			parameter.item_id = _itemStaticInfo.internalId;
			parameter.onUseOrBuyCallBack += OnUseOrBuyCallback;
			parameter.maxCount = 1;
			UIManager.inst.OpenPopup("ItemUseOrBuyPopup", parameter);
		}
	}
	
	/// <summary>
	/// Runs the same requirement check as the item button, then compares gold with the shop price.
	/// If gold is short, it logs the get-more click and shows the not-enough-gold tip. Otherwise it
	/// opens ItemUseOrBuyPopup on the shop entry for one purchase.
	/// </summary>
	public void OnUseGoldBtnPressed()
	{
		if(_itemStaticInfo == null || _shopStaticInfo == null)
		{
			return;
		}
		
		if (!ItemBag.Instance.CheckCanUse(_itemStaticInfo.internalId))
		{
			System.Collections.Generic.Dictionary<string, string> param = new System.Collections.Generic.Dictionary<string, string>();
			param.Add("num", _itemStaticInfo.RequireLev.ToString());
			string wording = I2.Loc.ScriptLocalization.GetWithPara("toast_item_requirement_tip", param, true);
			UIManager.inst.toast.Show(wording, null, 3f);
			return;
		}
		
		if (PlayerData.inst.hostPlayer.Currency < _shopStaticInfo.Price)
		{
			OperationTrace.TraceClickGetMoreButton(name);
			Utils.ShowNotEnoughGoldTip();
			return;
		}
		
		ItemUseOrBuyPopup.Parameter parameter = new ItemUseOrBuyPopup.Parameter();
		parameter.shop_id = _shopStaticInfo.internalId;
		parameter.onUseOrBuyCallBack += OnUseOrBuyCallback;
		parameter.maxCount = 1;
		UIManager.inst.OpenPopup("ItemUseOrBuyPopup", parameter);
	}

	private void OnUseOrBuyCallback(bool ret, object data)
	{
		if(ret)
		{
			OnCloseBtnPressed();
		}
	}
	
	private void UpdateUI()
	{
		DragonKnightData dragonKnightData = DBManager.inst.DB_DragonKnight.GetDragonKnightData(0);
		if (dragonKnightData == null)
		{
			return;
		}
		_itemStaticInfo = ConfigManager.inst.DB_Items.GetItem("item_dungeon_finish");
		if (_itemStaticInfo != null)
		{
			itemName.text = _itemStaticInfo.LocName;
			itemDesc.text = _itemStaticInfo.LocDescription;
			BuilderFactory.Instance.HandyBuild(itemTexture, _itemStaticInfo.ImagePath, null);
			ConsumableItemData consumableItemData = DBManager.inst.DB_Item.Get(_itemStaticInfo.internalId);
			if(consumableItemData != null)
			{
				itemCountText.text = consumableItemData.quantity.ToString();
				// Exactly one of the two buttons is shown: the use button when quantity is above
				// zero, otherwise the gold button. A missing item record counts as zero.
				NGUITools.SetActive(useItemButton.gameObject, consumableItemData.quantity > 0);
				NGUITools.SetActive(useGoldButton.gameObject, consumableItemData.quantity <= 0);
			}
			else
			{
				itemCountText.text = "0";
				NGUITools.SetActive(useItemButton.gameObject, false);
				NGUITools.SetActive(useGoldButton.gameObject, true);
			}
			_shopStaticInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(_itemStaticInfo.internalId);
			if(_shopStaticInfo != null)
			{
				useGoldAmount.text = _shopStaticInfo.Price.ToString();
				// The price turns red when gold is short. This check reads userData, while the
				// gold button handler compares hostPlayer.Currency.
				if(PlayerData.inst.userData.currency.gold < _shopStaticInfo.Price)
				{
					useGoldAmount.color = Color.red;
				}
			}	
		}
		
		useItemButton.isEnabled = useGoldButton.isEnabled = dragonKnightData.IsInDungeon;
	}
}
