/*
 * Draws one store entry in a list: the item, its price and currency icon, the lock and unlock
 * condition, the remaining purchases and a refresh countdown that updates every second. SetData
 * stores the entry, subscribes OnSecond to the oscillator's per-second event and draws the static
 * and changing parts, then fills the countdown at once. ClearData is the matching unsubscribe.
 * OnBuy checks the kingdom conquest shop window and the player's currency before it opens the
 * purchase popup.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UI;
using I2.Loc;

public class DungeonStoreRenderer : MonoBehaviour
{
	public ItemIconRenderer _itemIcon;
	public UILabel _itemName;
	public UITexture _currencyIcon;
	public UILabel _currencyCount;
	public UISprite _lock;
	public UIButton _buy;
	public UILabel _unlockCondition;
	public UILabel _leftBuyCount;
    public UILabel _labelRefreshTime;
	public UILabel _fixedItemCount;

	private ShopCommonMain _shopInfo;

    /// <summary>
    /// Reused every second to fill the countdown text and cleared before each use.
    /// </summary>
    Dictionary<string,string> timeParam = new Dictionary<string, string>();
	protected bool IsCostCoin
	{
		get
		{
			// A required item id of zero or below means the price is not paid with an item, so the
			// currency icon is chosen by shop group instead.
			return (null != _shopInfo && _shopInfo.req_item_id <= 0);
		}
	}

	public void SetData(ShopCommonMain shopItem)
	{
		_shopInfo = shopItem;
		AddEventHandler();
		UpdateMainUI();
		UpdateUI();
        OnSecond(0);
	}

	public void ClearData()
	{
		RemoveEventHandler();
	}

	private void AddEventHandler()
	{
        // Removing the handler before adding it keeps a single subscription when SetData is called
        // again on the same renderer.
        Oscillator.Instance.secondEvent -= OnSecond;
        Oscillator.Instance.secondEvent += OnSecond;
	}

	private void RemoveEventHandler()
	{
		Oscillator.Instance.secondEvent -= OnSecond;
	}

    void OnSecond(int time)
    {
        if (_shopInfo == null)
            return;
        long shopRefreshTime = ShopCommonPayload.Instance.GetShopItemRefreshTime(_shopInfo.internalId);
        // A refresh time of zero or below hides the countdown. Otherwise the countdown shows the
        // time left from the current server time to the refresh time.
        if (shopRefreshTime > 0)
        {
            timeParam.Clear();
            timeParam.Add("0", Utils.FormatTime(shopRefreshTime - NetServerTime.inst.ServerTimestamp, true, false, true));
            _labelRefreshTime.text = ScriptLocalization.GetWithPara("tower_shop_refreshes_in_status", timeParam, true);
            NGUITools.SetActive(_labelRefreshTime.gameObject, true);
        }
        else
        {
            NGUITools.SetActive(_labelRefreshTime.gameObject, false);
        }
    }

	private void UpdateMainUI()
	{
		_itemIcon.SetData(_shopInfo.item_id, string.Empty, false);
		
		// Cost.
		ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(_shopInfo.item_id);

		if (!IsCostCoin)
		{
			// By item.
			ItemStaticInfo costInfo = ConfigManager.inst.DB_Items.GetItem(_shopInfo.req_item_id);
			BuilderFactory.Instance.HandyBuild(_currencyIcon, costInfo.ImagePath, null, true);
		}
		else
		{
            // For prices not paid with an item, only the merlin trials group sets an icon; other
            // groups leave the current icon unchanged.
            ShopCommonGroup group = ConfigManager.inst.DB_ShopCommonGroup.Get(_shopInfo.group_id);
            if(group != null)
            {
                switch (group.id)
                {
                    case "merlin_trials_shop":
                        {
                            BuilderFactory.Instance.HandyBuild(_currencyIcon, MerlinTrialsPayload.Instance.MerlinCoinImagePath, null, true);
                            break;
                        }
                }
            }
		}

		_itemName.text = itemStaticInfo.LocName;
		_currencyCount.text = _shopInfo.req_value.ToString();
		_fixedItemCount.text = string.Format("x{0}", _shopInfo.item_value.ToString());

		EquipmentManager.Instance.ConfigQualityLabelWithColor(_itemName, itemStaticInfo.Quality);
	}
	
	public void UpdateUI()
	{
		// The lock and unlock text show only while the condition is unmet, and the buy button only
		// while it is met.
		_lock.gameObject.SetActive(!_shopInfo.MeetCondition);
		_unlockCondition.gameObject.SetActive(!_shopInfo.MeetCondition);
		_unlockCondition.text = _shopInfo.LocCondition;
		
		_buy.gameObject.SetActive(_shopInfo.MeetCondition);

		long costCount = ShopCommonPayload.Instance.GetCostCount(_shopInfo);
		// The price is red when the player holds less than it, and yellow otherwise.
		Color color = (costCount >= _shopInfo.req_value) ? new Color(0.96862745f, 0.8f, 0.003921569f) : Color.red;

		_currencyCount.color = color;
		
		if (true == _shopInfo.MeetCondition)
		{
			// Remaining purchases are shown only for entries with a stock limit, meaning a left
			// count of zero or more; a count of zero gets a different color tag from a positive
			// one.
			if (0 <= ShopCommonPayload.Instance.GetShopItemLeftCount(_shopInfo.internalId))
			{
				NGUITools.SetActive(_leftBuyCount.gameObject, true);
				Dictionary<string, string> param = new Dictionary<string, string>();
				long leftCount = ShopCommonPayload.Instance.GetShopItemLeftCount(_shopInfo.internalId);
				param.Add("0", string.Format(0 < leftCount ? "[C3B35D]{0}[-]" : "[C80000]{0}[-]", leftCount.ToString()));
                _leftBuyCount.text = ScriptLocalization.GetWithPara("id_items_left", param, true);
			}
			else
			{
				NGUITools.SetActive(_leftBuyCount.gameObject, false);
			}
		}
		else
		{
			NGUITools.SetActive(_leftBuyCount.gameObject, false);
		}
	}

	private void HandleMagicStoreCostInsufficient()
	{
		// Show prompt.
		string confirm = ScriptLocalization.Get("exchange_magic_store_insufficient_tokens_description", true);
		string title = ScriptLocalization.Get("id_uppercase_insufficient_items", true);
		String confirmButtonText = ScriptLocalization.Get("id_uppercase_go_to", true);
		String cancleButtonText = ScriptLocalization.Get("id_uppercase_cancel", true);

        UIManager.inst.ShowConfirmationBox(title, confirm, confirmButtonText, cancleButtonText, ChooseConfirmationBox.ButtonState.Normal, () =>
		{
            UIManager.inst.OpenDlg("MagicSelterDlg");
		}, null, null);
	}

	public void OnBuy()
	{
        // Checks run in order: the kingdom conquest window, then the price, then the purchase
        // popup. Each failed check shows a message and returns.
        ShopCommonGroup group = ConfigManager.inst.DB_ShopCommonGroup.Get(_shopInfo.group_id);
        long costCount = ShopCommonPayload.Instance.GetCostCount(_shopInfo);
        if(group != null && group.id == "event_kingdom_conquest_shop")
        {
            RoundData roundData = ActivityManager.Intance.PeakednessBattle.GetRoundData(RoundType.Finals);
            // The kingdom conquest shop sells only after the finals round has ended and up to the
            // event's close time; a missing finals round also blocks buying.
            if(roundData == null || NetServerTime.inst.ServerTimestamp <= roundData.EndTime || NetServerTime.inst.ServerTimestamp > ActivityManager.Intance.PeakednessBattle.CloseTime)
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_shop_not_open"));
                return;
            }
        }

        if (costCount < _shopInfo.req_value)
        {
            // The magic shop shows a confirmation box that leads to another dialog. Kingdom
            // conquest gets its own toast, and other groups get a toast naming the missing
            // currency.
            if(group != null && group.id == "magic_shop")
                HandleMagicStoreCostInsufficient();
            else if(group != null && group.id == "event_kingdom_conquest_shop")
            {
                UIManager.inst.toast.Show(Utils.XLAT("toast_kingdom_conquest_shop_not_enuogh_coin"));
            }
            else
                UIManager.inst.toast.Show(Utils.XLAT("toast_insufficient_items_cannot_buy", "0", ShopCommonPayload.Instance.GetCostPropName(_shopInfo)));
            return;
        }

		DungeonStorePurchasePopup.Parameter param = new DungeonStorePurchasePopup.Parameter();
		param.shopInfo = _shopInfo;
        UIManager.inst.OpenPopup("DragonKnight/DungeonStorePurchasePopup", param);
	}
}
