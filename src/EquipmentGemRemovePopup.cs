/*
 * Shows a socketed gem's icon, level, name, benefits and exp. It offers to destroy the gem,
 * reclaim it with a reclaim item, buy that item and reclaim in one step, or open the refine dialog
 * for it. OnOpen stores the Parameter and fills the view once. Each server action, on success,
 * runs the caller's callback, closes the popup and plays a sound; on failure the popup stays open.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UI;
using UnityEngine;

public class EquipmentGemRemovePopup : Popup
{
	public class Parameter : PopupParameter
	{
		public DB.GemData gemData;

		public DB.InventoryItemData inventoryData;

		public int slotIndex;

		public System.Action callback;
	}

	/// <summary>
	/// Shop id of the reclaim item, used for both the owned count and the purchase price.
	/// </summary>
	public const string SHOP_RECLAIM_GEM = "shopitem_gemstone_reclaim";

	public UITexture m_GemIcon;

	public UILabel m_GemLevel;

	public UILabel m_GemName;

	public UILabel m_GemBenefit;

	public UISlider m_ExpProgress;

	public UILabel m_ExpValue;

	public GameObject m_Reclaim;

	public GameObject m_BuyAndUse;

	public UIGrid grid;

	public UILabel m_Price;

	public UILabel m_Count;

	public UILabel title;

	public HelpBtnComponent bt;

	private Parameter m_Parameter;

	/// <summary>
	/// Clones m_GemBenefit as a template into the grid, one label per benefit; OnShow repositions
	/// the grid after the labels are added.
	/// </summary>
	private UILabel GetBenefitItem()
	{
		GameObject benefitRow = NGUITools.AddChild(grid.gameObject, m_GemBenefit.gameObject);
		UILabel benefitLabel = benefitRow.GetComponent<UILabel>();
		benefitRow.SetActive(true);
		return benefitLabel;
	}

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen(orgParam);
		m_Parameter = orgParam as Parameter;
		string titleKey = "forge_armory_gemstone_remove_title";
		// Dragon knight slots use their own title and help entry.
		if (m_Parameter.gemData.SlotType == GemConstant.SlotType.dragon_knight)
		{
			titleKey = "forge_armory_dk_runestone_remove_title";
			bt.ID = "help_forge_dk_embed_runestone";
		}
		title.text = Utils.XLAT(titleKey);
		UpdateUI();
	}

	public override void OnShow(UIControler.UIParameter orgParam = null)
	{
		base.OnShow(orgParam);
		grid.Reposition();
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose(orgParam);
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(base.ID);
	}

	public void OnDestroyPressed()
	{
		string title = Utils.XLAT("toast_confirm_destroy_title");
		string description = Utils.XLAT("toast_confirm_destroy");
		string btnOkStr = ScriptLocalization.Get("id_uppercase_confirm", true);
		string btnCancelStr = ScriptLocalization.Get("id_uppercase_cancel", true);
		// Destroy runs only after the player confirms; cancel passes no action.
		UIManager.inst.ShowConfirmationBox(title, description, btnOkStr, btnCancelStr, ChooseConfirmationBox.ButtonState.both, DoDestory, null);
	}

	private void DoDestory()
	{
		GemManager.Instance.Destroy(m_Parameter.inventoryData, m_Parameter.slotIndex, delegate(bool ret, object data)
		{
			if (ret)
			{
				if (m_Parameter.callback != null)
				{
					m_Parameter.callback();
				}
				OnClosePressed();
				AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_destroy");
			}
		});
	}

	public void OnReclaimPressed()
	{
		GemManager.Instance.Reclaim(m_Parameter.inventoryData, m_Parameter.slotIndex, delegate(bool ret, object data)
		{
			if (ret)
			{
				if (m_Parameter.callback != null)
				{
					m_Parameter.callback();
				}
				OnClosePressed();
				AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_reclaim");
			}
		});
	}

	public void OnBuyAndUsePressed()
	{
		// If the reclaim item can't be bought, the player is sent to the store and the popup
		// closes.
		if (!CanBuy())
		{
			OperationTrace.TraceClickGetMoreButton(base.name);
			Utils.ShowIAPStore();
			OnClosePressed();
		}
		else
		{
			GemManager.Instance.BuyAndReclaim(m_Parameter.inventoryData, m_Parameter.slotIndex, delegate(bool ret, object data)
			{
				if (ret)
				{
					if (m_Parameter.callback != null)
					{
						m_Parameter.callback();
					}
					OnClosePressed();
					AudioManager.Instance.StopAndPlaySound("sfx_city_gemstone_reclaim");
				}
			});
		}
	}

	/// <summary>
	/// Closes this popup first, then opens the refine dialog for the same gem and slot type.
	/// </summary>
	public void OnAddExpPressed()
	{
		UIManager.inst.ClosePopup(base.ID);
		EquipmentGemRefineDlg.Parameter parameter = new EquipmentGemRefineDlg.Parameter();
		parameter.gemId = m_Parameter.gemData.ID;
		parameter.slotType = m_Parameter.gemData.SlotType;
		UIManager.inst.OpenDlg("Gem/EquipmentGemRefineDlg", parameter);
	}

	private void UpdateUI()
	{
		ConfigEquipmentGemInfo data = ConfigManager.inst.DB_EquipmentGem.GetData(m_Parameter.gemData.ConfigId);
		BuilderFactory.Instance.HandyBuild(m_GemIcon, data.IconPath);
		m_GemLevel.text = Utils.XLAT("id_lv") + " " + data.level;
		ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(data.itemID);
		m_GemName.text = item.LocName;
		List<Benefits.BenefitValuePair> benefitsPairs = data.benefits.GetBenefitsPairs();
		for (int i = 0; i < benefitsPairs.Count; i++)
		{
			Benefits.BenefitValuePair benefitValuePair = benefitsPairs[i];
			PropertyDefinition propertyDefinition = ConfigManager.inst.DB_Properties[benefitValuePair.internalID];
			string propName = propertyDefinition.Name;
			string propValue = propertyDefinition.ConvertToDisplayString(benefitValuePair.value, true);
			UILabel benefitItem = GetBenefitItem();
			benefitItem.text = propName + " " + propValue;
		}
		long exp = m_Parameter.gemData.Exp;
		long expReqToNext = data.expReqToNext;
		// Exp is shown as a fraction of the next level's requirement; e.g. 300 of 1200 fills a
		// quarter of the bar and reads 300/1200. A requirement of 0 or less reads as maxed.
		m_ExpProgress.value = exp / (float)expReqToNext;
		m_ExpValue.text = ((expReqToNext > 0 ) ? $"{exp}/{expReqToNext}" : Utils.XLAT("id_uppercase_maxed"));
		long itemCountByShopID = ItemBag.Instance.GetItemCountByShopID(SHOP_RECLAIM_GEM);
		// Owning at least one reclaim item shows the plain Reclaim button; owning none shows Buy
		// and Use with the count in red.
		m_Reclaim.SetActive(itemCountByShopID > 0);
		m_BuyAndUse.SetActive(itemCountByShopID == 0);
		m_Count.color = ((itemCountByShopID > 0) ? Color.white : Color.red);
		int shopItemPrice = ItemBag.Instance.GetShopItemPrice(SHOP_RECLAIM_GEM);
		m_Price.text = shopItemPrice.ToString();
		// The price turns red when the shop check says the item can't be bought.
		m_Price.color = ((CanBuy()) ? Color.white : Color.red);
	}

	private bool CanBuy()
	{
		return ItemBag.Instance.CheckCanBuyShopItem(SHOP_RECLAIM_GEM);
	}
}
