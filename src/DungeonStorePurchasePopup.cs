/*
 * Popup for buying a chosen quantity of one store entry. OnShow works out the highest count index
 * that the player's currency and the stock allow, then sets up the slider, input field and labels.
 * The slider, the plus and minus buttons and the text input all write _exchangeCount, which stays
 * between 1 and MaxSize + 1. The exchange button sends that count to the server, and on success it
 * updates the shop status and plays the reward collection animation before the popup closes.
 */
using System;
using System.Collections;
using UnityEngine;
using UI;

public class DungeonStorePurchasePopup : Popup
{
	[SerializeField]
	private UILabel _labelTitle,
		_labelMaxBuyCount,
		_labelItemCount,
		_labelItemDescription;

	[SerializeField]
	private ItemIconRenderer _itemIcon;

	[SerializeField]
	private UITexture _currencyIcon;

	[SerializeField]
	private UILabel _currencyCount;

	[SerializeField]
	private UIButton _buttonExchange;
	[SerializeField]
	private UIProgressBar _progressBar;
	[SerializeField]
	private UILabel _labelInputCount;
	[SerializeField]
	private UIInput _inputExchangeCount;

	private ShopCommonMain _shopInfo;
	/// <summary>
	/// Quantity to buy, shared by the slider, input and exchange handlers; each handler clamps it
	/// to 1 through MaxSize + 1.
	/// </summary>
	private int _exchangeCount;

	/// <summary>
	/// False while a plus or minus button is held and the tween drives the slider, so OnInputChange
	/// does not write the slider value back during that time.
	/// </summary>
	private bool _autoFix = true;

	/// <summary>
	/// The proxy's MaxSize is zero-based: MaxSize 4 means at most 5 items can be bought, which is
	/// why the labels and clamps add one.
	/// </summary>
	private ProgressBarTweenProxy _proxy = new ProgressBarTweenProxy();
	private int _proxyMinSize = 1;

	public override void OnShow(UIControler.UIParameter orgParam)
	{
		base.OnShow(orgParam);

		var param = orgParam as Parameter;

		if (null != param)
		{
			_shopInfo = param.shopInfo;
		}

		// MaxSize starts as the affordable count minus one; e.g. 50 currency at a price of 10
		// gives MaxSize 4, and the label shows /5.
		if (null != _shopInfo && _shopInfo.req_value > 0f)
		{
			// Inital value limit.
			_proxy.MaxSize = (CurrencyCount / _shopInfo.req_value) - 1;

			// There is certain item limit, adjust.
			long shopItemLeftCount = ShopCommonPayload.Instance.GetShopItemLeftCount(_shopInfo.internalId);

			// A negative left count means the stock is unlimited. Otherwise the stock also caps
			// the count, e.g. 3 left caps MaxSize at 2.
			if (shopItemLeftCount >= 0)
			{
				_proxy.MaxSize = Math.Min(_proxy.MaxSize, shopItemLeftCount - 1);
			}

			// Little bit hackish.
			if (_proxy.MaxSize < 0)
			{
				// MaxSize is below zero when nothing can be bought; MinSize is lowered to match,
				// the slider is disabled and both counts show 0.
				_proxy.MinSize = _proxy.MaxSize;
				_progressBar.enabled = false;
				_currencyCount.text = _labelInputCount.text = "0";
			}
			else
			{
				_progressBar.value = 0f;
				_inputExchangeCount.value = "0";
			}

			// Update UI.
			_labelMaxBuyCount.text = string.Format("/{0}", (_proxy.MaxSize + 1).ToString());

			// Exchange is enabled while stock remains or the stock is unlimited, marked by -1.
			_buttonExchange.isEnabled = (0 < shopItemLeftCount) || (-1 == shopItemLeftCount);
		}

		UpdateUI();
	}

	public override void OnHide(UIControler.UIParameter orgParam)
	{
		base.OnHide(orgParam);
	}

	/// <summary>
	/// Currency the player holds for this entry: Merlin coins for the merlin trials shop group,
	/// otherwise the bag count of the required item.
	/// </summary>
	private long CurrencyCount
	{
		get
		{
            ShopCommonGroup group = ConfigManager.inst.DB_ShopCommonGroup.Get(_shopInfo.group_id);
            if(group != null)
            {
                switch (group.id)
                {
                    case "merlin_trials_shop":
                    {
                        return PlayerData.inst.userData.MerlinCoin;
                    }
                }
            }
            return ItemBag.Instance.GetItemCount(_shopInfo.req_item_id);
		}
	}

	#region Callback
	public void OnSliderValueChanged()
	{
		// Maps the slider position from 0 to 1 onto counts. With MaxSize 4 and value 0.5, round(2)
		// + 1 gives 3 items, and the clamp keeps the result within 1 to 5.
		_exchangeCount = Mathf.RoundToInt(_proxy.MaxSize * _progressBar.value) + _proxyMinSize;
		_exchangeCount = (int)Mathf.Clamp(_exchangeCount, 1, _proxy.MaxSize + 1);

		_labelInputCount.text = _exchangeCount.ToString();
		_currencyCount.text = (_exchangeCount * _shopInfo.req_value).ToString();

		_inputExchangeCount.value = _exchangeCount.ToString();
	}

	public void OnSliderSubtractBtnDown()
	{
		// There is nothing to decrease when only one count is possible or the count is already 1.
		if (0 == _proxy.MaxSize || 1 >= _exchangeCount)
		{
			return;
		}

		// The tween moves the slider from here on, so OnInputChange must not set it as well.
		_autoFix = false;

		_proxy.Slider = _progressBar;
		_proxy.Play(-1);
	}

	public void OnSliderSubtractBtnUp()
	{
		// Early exit.
		if (0 == _proxy.MaxSize)
		{
			return;
		}

		_autoFix = true;

		_proxy.Stop();
	}

	public void OnSliderPlusBtnDown()
	{
		// Early exit.
		if (0 == _proxy.MaxSize)
		{
			return;
		}

		_autoFix = false;

		_proxy.Slider = _progressBar;
		_proxy.Play(1);
	}

	public void OnSliderPlusBtnUp()
	{
		// Early exit.
		if (0 == _proxy.MaxSize)
		{
			return;
		}

		_autoFix = true;

		_proxy.Stop();
	}

	public void OnInputChange()
	{
		if (null == _shopInfo)
		{
			return;
		}

		try
		{
			// Text that is not a number falls back to 0 and is clamped up to 1. A number too large
			// for an int becomes int.MaxValue and is clamped down to MaxSize + 1.
			int inputValue = Convert.ToInt32(_inputExchangeCount.value);
			_exchangeCount = Mathf.Clamp(inputValue, 1, (int)_proxy.MaxSize + 1);
		}
		catch (FormatException)
		{
			_exchangeCount = 0;
		}
		catch (OverflowException)
		{
			_exchangeCount = int.MaxValue;
		}
		finally
		{
			_exchangeCount = Mathf.Clamp(_exchangeCount, 1, (int)_proxy.MaxSize + 1);

			// Update the progress bar at the same time unless it's simluated.
			if (_autoFix && 0 < _proxy.MaxSize)
			{
				// Inverse of the slider mapping: count 3 with MaxSize 4 puts the slider at 0.5.
				// The MaxSize check above keeps this from dividing by zero.
				_progressBar.value = (float)(_exchangeCount - 1) / _proxy.MaxSize;
			}

			// Stay on the safe side.
			_inputExchangeCount.value = _exchangeCount.ToString();
			// Both labels and the price are redrawn from the clamped count, e.g. 3 items at a
			// price of 10 show 30.
			_labelInputCount.text = _exchangeCount.ToString();
			_currencyCount.text = (_exchangeCount * _shopInfo.req_value).ToString();
		}
	}

	public void OnClosePressed()
	{
		UIManager.inst.ClosePopup(ID, null);
	}

	public void OnExchangePressed()
	{
		if (null == _shopInfo)
		{
			return;
		}

		// Disabled at once so repeated taps send no further requests; the popup closes after any
		// reply.
		_buttonExchange.isEnabled = false;

		Hashtable postData = new Hashtable();
		postData["shop_id"] = _shopInfo.internalId;
		postData["amount"] = _exchangeCount;
		postData["uid"] = PlayerData.inst.uid;

		// Buy.
		MessageHub.inst.GetPortByAction("CommonShop:buy").SendRequest(postData, (bool ret, object data) =>
		{
			if (ret)
			{
				// On success the server reply updates the shop item status before the reward is
				// shown.
				ShopCommonPayload.Instance.DecodeShopItemStatus(data as Hashtable);

				ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(_shopInfo.item_id);
				ItemRewardInfo.Data reward = new ItemRewardInfo.Data();
				reward.icon = itemStaticInfo.ImagePath;
				// The shown amount is purchases times units per entry, e.g. 3 purchases of x5 show
				// 15.
				reward.count = _exchangeCount * _shopInfo.item_value;

				RewardsCollectionAnimator.Instance.Clear();
				RewardsCollectionAnimator.Instance.items.Add(reward);
				RewardsCollectionAnimator.Instance.CollectItems(true);
			}

			// Runs whether or not the purchase succeeded.
			OnClosePressed();
		}, true);
	}
	#endregion

	private void UpdateUI()
	{
		if (null == _shopInfo)
		{
			return;
		}

		_itemIcon.SetData(_shopInfo.item_id, string.Empty, true);
		_labelItemCount.text = string.Format("x{0}", _shopInfo.item_value.ToString());

		ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(_shopInfo.item_id);
		if (null != info)
		{
			_labelTitle.text = info.LocName;
			_labelItemDescription.text = info.LocDescription;
		}

        // The currency icon follows the same group rule as CurrencyCount; if the group is not
        // found, the icon is left unchanged.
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
                default:
                    {
                        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(_shopInfo.req_item_id);
                        BuilderFactory.Instance.HandyBuild(_currencyIcon, itemInfo.ImagePath, null, true);
                        break;
                    }
            }
        }
	}

	public class Parameter : Popup.PopupParameter
	{
		public ShopCommonMain shopInfo;
	}
}
