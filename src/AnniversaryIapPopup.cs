/*
 * Shows one anniversary package for purchase: its name, gold amounts, localized bonus, a
 * discounted price and a store price, and a grid of reward items built from the package's reward
 * group. Callers pass a Parameter carrying the config entry and optional begin and end callbacks.
 * OnShow fills the view and OnHide destroys the spawned reward items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AnniversaryIapPopup : UI.Popup
{
	public UILabel m_PackageName;

	public UILabel m_GoldCount1;

	public UILabel m_GoldCount2;

	public UILabel m_GoldBonus;

	public UILabel m_Price1;

	public UILabel m_Price2;

	public GameObject m_ItemPrefab;

	public UIScrollView m_ScrollView;

	public UIGrid m_Grid;

	private AnniversaryIapPopup.Parameter _parameter;

	private List<IAPStoreContentRenderer> _itemList = new List<IAPStoreContentRenderer>();

	public override void OnShow(UI.UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);
		this._parameter = (orgParam as AnniversaryIapPopup.Parameter);
		this.UpdateUI();
	}

	public override void OnHide(UI.UIControler.UIParameter OrgParam)
	{
		base.OnHide(OrgParam);
		this.ClearData();
	}

	public void OnClosePressed()
	{
		UI.UIManager.inst.ClosePopup(this.ID, null);
	}

	/// <summary>
	/// Runs the begin callback, starts the store purchase and closes the popup at once. The end
	/// callback fires later from the purchase callback with the package's internal id, read from
	/// the retained parameter.
	/// </summary>
	public void OnBuy()
	{
		if (this._parameter.OnPurchaseBegin != null)
		{
			this._parameter.OnPurchaseBegin();
		}
		IAPStorePackagePayload.Instance.BuySpecialProduct(this._parameter.annvIapMainInfo.internalId, this._parameter.annvIapMainInfo.IapPackageInfo.productId, this._parameter.annvIapMainInfo.name, this._parameter.annvIapMainInfo.IapGroupName, delegate
		{
			if (this._parameter.OnPurchaseEnd != null)
			{
				this._parameter.OnPurchaseEnd(this._parameter.annvIapMainInfo.internalId);
			}
		});
		this.OnClosePressed();
	}

	private void UpdateUI()
	{
		IAPPackageInfo iapPackageInfo = this._parameter.annvIapMainInfo.IapPackageInfo;
		if (iapPackageInfo != null)
		{
			this.m_PackageName.text = this._parameter.annvIapMainInfo.Name;
			UILabel goldLabel2 = this.m_GoldCount2;
			// Both gold labels receive the same text.
			string goldText = I2.Loc.ScriptLocalization.Get("id_gold", true) + " +" + Utils.FormatThousands(iapPackageInfo.gold.ToString());
			this.m_GoldCount1.text = goldText;
			goldLabel2.text = goldText;
			Dictionary<string, string> para = new Dictionary<string, string>();
			para.Add("0", Utils.FormatThousands(iapPackageInfo.bonus_gold.ToString()));
			this.m_GoldBonus.text = I2.Loc.ScriptLocalization.GetWithPara("iap_gold_package_contents_value_description", para, true);
			double num = PaymentManager.Instance.GetRealPrice(iapPackageInfo.productId, iapPackageInfo.pay_id);
			// The real price is scaled by the discount as a percentage. For example, 4.99 with a
			// discount of 200 gives 9.98, shown with two decimals after the currency code.
			num = num * iapPackageInfo.discount / 100.0;
			string currencyCode = PaymentManager.Instance.GetCurrencyCode(iapPackageInfo.productId, iapPackageInfo.pay_id);
			this.m_Price1.text = currencyCode + Utils.FormatThousands(num.ToString("f2"));
			this.m_Price2.text = PaymentManager.Instance.GetFormattedPrice(iapPackageInfo.productId, iapPackageInfo.pay_id);
		}
		this.UpdateData();
	}

	private void ClearData()
	{
		foreach (IAPStoreContentRenderer iapstoreContentRenderer in this._itemList)
		{
			iapstoreContentRenderer.gameObject.SetActive(false);
			// Unparents before Destroy, which only takes effect at frame end, so a grid reposition
			// in the same frame lays out just the new items.
			iapstoreContentRenderer.transform.parent = null;
			global::UnityEngine.Object.Destroy(iapstoreContentRenderer.gameObject);
		}
		this._itemList.Clear();
	}

	private void UpdateData()
	{
		this.ClearData();
		// Without a package entry, the grid is still emptied and repositioned.
		if (this._parameter.annvIapMainInfo.IapPackageInfo != null)
		{
			IAPRewardInfo rewardInfo = ConfigManager.inst.DB_IAPRewards.Get(this._parameter.annvIapMainInfo.IapPackageInfo.reward_group_id);
			this.UpdateData(rewardInfo);
		}
		this.m_Grid.Reposition();
		this.m_ScrollView.ResetPosition();
	}

	private void UpdateData(IAPRewardInfo rewardInfo)
	{
		if (rewardInfo == null || rewardInfo.Rewards == null)
		{
			return;
		}
		List<Reward.RewardsValuePair> rewards = rewardInfo.GetRewards();
		// Orders rewards by ascending item Priority.
		rewards.Sort(new Comparison<Reward.RewardsValuePair>(AnniversaryIapPopup.Compare));
		for (int i = 0; i < rewards.Count; i++)
		{
			Reward.RewardsValuePair rewardsValuePair = rewards[i];
			long internalID = rewardsValuePair.internalID;
			int value = rewardsValuePair.value;
			ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(internalID);
			GameObject itemGo = UnityEngine.Object.Instantiate<GameObject>(this.m_ItemPrefab);
			itemGo.SetActive(true);
			itemGo.transform.parent = this.m_Grid.transform;
			// Reset because reparenting keeps the world scale, which would otherwise shrink or
			// grow the item under the grid.
			itemGo.transform.localScale = Vector3.one;
			IAPStoreContentRenderer itemRenderer = itemGo.GetComponent<IAPStoreContentRenderer>();
			itemRenderer.SetData(itemInfo, value);
			this._itemList.Add(itemRenderer);
		}
	}

	private static int Compare(Reward.RewardsValuePair x, Reward.RewardsValuePair y)
	{
		ItemStaticInfo infoX = ConfigManager.inst.DB_Items.GetItem(x.internalID);
		ItemStaticInfo infoY = ConfigManager.inst.DB_Items.GetItem(y.internalID);
		// Negative when x has the lower Priority, so x sorts first.
		return infoX.Priority - infoY.Priority;
	}

	public class Parameter : UI.Popup.PopupParameter
	{
		public AnniversaryIapMainInfo annvIapMainInfo;

		public Action OnPurchaseBegin;

		public Action<long> OnPurchaseEnd;
	}
}
