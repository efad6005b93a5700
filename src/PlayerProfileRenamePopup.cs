/*
 * Lets the player rename their profile by spending a rename item, or buying one with currency,
 * once the server confirms the name is available. SetDetails resets the form on every open. Each
 * edit goes through OnInputChanged, which stops any pending CheckName coroutine and starts a new
 * one, so a name check is sent only after one second without further edits. CheckCityCallback then
 * enables whichever of the two buttons SetDetails made visible. The button handlers send the use
 * or buy-and-use request and close the popup on success, which runs the opener's close callback.
 */
using System.Text; 
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UI;
using UnityEngine;

public class PlayerProfileRenamePopup : Popup {

	/// <summary>
	/// Shop id of the rename item, used to look up the owned count, the price and the item to
	/// consume.
	/// </summary>
	private const string COST_SHOPITEM_NAME = "shopitem_player_rename";
	/// <summary>
	/// Denominator of the counter; OnInputChanged puts the UTF-8 byte count over it, so "ab" shows
	/// 2/10 while one three-byte character counts as 3.
	/// </summary>
	private const int MAX_LETTER_NUM		= 10;

	public UILabel		mPropsOwnedValue;
	public UILabel		mCharsRemainingValue;
	public UILabel		mEnterNameLabel;

	public UIInput		mPlayerNameInput;

	public UILabel		mUseBtnValue;
	public UILabel		mGetAndUseBtnValue;
	public UILabel		mPlayerNameInputLabel;

	public UIButton		mUseBtn;
	public UIButton		mGetAndUseBtn;

	public UISprite		mBusySprite;
	public UISprite		mStatusSprite;

	public UILabel		mErrorMsg;

	public UITexture	mRenameImage;

	public UILabel 		leastLabel;
	public UILabel 		tipLabel;
	public UILabel title;

	/// <summary>
	/// The pending CheckName coroutine, kept so a newer edit can stop it; set back to null once a
	/// request is sent or the name is empty.
	/// </summary>
	private IEnumerator _CR = null;
	/// <summary>
	/// Owned rename item count read in SetDetails; it decides which button is shown and which one
	/// the check reply enables.
	/// </summary>
	private long 		_itemsAvailable;
	private bool		_ignoreInput = false;

	private System.Action closeCallBack;

	public override void OnOpen(UIControler.UIParameter orgParam)
	{
		base.OnOpen (orgParam);

		Parameter param = orgParam as Parameter;
		if (param != null)
		{
			closeCallBack = param.closeCallBack;
		}

		SetDetails ();
	}

	public override void OnClose(UIControler.UIParameter orgParam)
	{
		base.OnClose (orgParam);

		// Runs the opener's callback once and then clears it, and re-enables both buttons because
		// a handler may have disabled one before closing.
		if (closeCallBack != null) {
			closeCallBack ();
		}

		mUseBtn.isEnabled = true;
		mGetAndUseBtn.isEnabled = true;

		closeCallBack = null;
	}

	public void OnCloseBtnClick()
	{
		UIManager.inst.ClosePopup (ID);
	}

	public void SetDetails()
	{
		// Raised while the field is cleared so that OnInputChanged returns early and no check
		// starts for the reset; lowered again after 0.1 seconds.
		_ignoreInput = true;

		mPlayerNameInput.value = string.Empty;
		Utils.ExecuteInSecs (0.1f, () =>
			{
				_ignoreInput = false;	
			});

		leastLabel.text = Utils.XLAT ("rename_leastchar");
		tipLabel.text = Utils.XLAT ("rename_tips");
		title.text = Utils.XLAT ("rename_name");

		_itemsAvailable	= ItemBag.Instance.GetItemCountByShopID (COST_SHOPITEM_NAME);

		int moneyCost		= ItemBag.Instance.GetShopItemPrice (COST_SHOPITEM_NAME);

		ShopStaticInfo si = ConfigManager.inst.DB_Shop.GetShopData (COST_SHOPITEM_NAME);
		ItemStaticInfo ii = ConfigManager.inst.DB_Items.GetItem (si.Item_InternalId);
		BuilderFactory.Instance.HandyBuild (mRenameImage, ii.ImagePath, null, true, false, string.Empty);

		mPropsOwnedValue.text = _itemsAvailable.ToString ();
        // Only one of the two buttons is visible: the use button when at least one item is owned,
        // the buy-and-use button otherwise.
        if(_itemsAvailable>0)
        {
            mUseBtn.gameObject.SetActive(true);
            mGetAndUseBtn.gameObject.SetActive(false);
        }else
        {
            mUseBtn.gameObject.SetActive(false);
            mGetAndUseBtn.gameObject.SetActive(true);
        }
		mUseBtnValue.text = "1";
		
		mGetAndUseBtnValue.SetPriceToLabel (moneyCost);
		mCharsRemainingValue.text = "0/" + MAX_LETTER_NUM;
		mStatusSprite.spriteName = "red_cross";

		mBusySprite.gameObject.SetActive (false);

		// Both stay disabled until CheckCityCallback reports that the name is available.
		mUseBtn.isEnabled = false;
		mGetAndUseBtn.isEnabled = false;

		mCharsRemainingValue.gameObject.SetActive (false);
		mStatusSprite.gameObject.SetActive (false);

		mErrorMsg.gameObject.SetActive (false);

		mPlayerNameInput.onValidate = InputValidator;
	}

    /// <summary>
    /// Per-character filter: returning the character keeps it and returning zero drops it, so only
    /// UTF-16 surrogate halves, which form characters outside the Basic Multilingual Plane such as
    /// many emoji, are refused.
    /// </summary>
    private char InputValidator(string text, int charIndex, char addedChar)
	{
		if (isValidateCharacter (addedChar))
		{
			return addedChar;
		}
		else
		{
			return (char)0;
		}
	}

	private bool isValidateCharacter(char codePoint)
	{
		return char.GetUnicodeCategory (codePoint) != UnicodeCategory.Surrogate;
	}

	public void OnCloseBtn()
	{
		this.gameObject.SetActive (false);
	}

	public void OnInputChanged()
	{
		if (_ignoreInput)
			return;
		
		mCharsRemainingValue.gameObject.SetActive (true);
		mStatusSprite.gameObject.SetActive (true);

		mErrorMsg.gameObject.SetActive (false);

		// Square brackets become full-width brackets and newlines are removed before the name is
		// counted and checked.
		mPlayerNameInput.value = mPlayerNameInput.value.Replace ("[", "【");
		mPlayerNameInput.value = mPlayerNameInput.value.Replace ("]", "】");
        mPlayerNameInput.value = mPlayerNameInput.value.Replace("\n", string.Empty);

        var ss =  UTF8Encoding.UTF8.GetBytes (mPlayerNameInput.value);

		mStatusSprite.spriteName = "red_cross";
		mCharsRemainingValue.text = string.Format ("{0}/" + MAX_LETTER_NUM, ss.Length);

		mCharsRemainingValue.gameObject.SetActive (false);

		mUseBtn.isEnabled		= false;
		mGetAndUseBtn.isEnabled	= false;

		mErrorMsg.gameObject.SetActive (false);

		// Stopping the previous check means that only the last edit in a one-second window reaches
		// the server.
		if (_CR != null)
		{
			StopCoroutine (_CR);
		}

		StartCoroutine (_CR = CheckName());
	}

	IEnumerator CheckName()
	{
		mStatusSprite.spriteName = "red_cross";

		// An empty input label ends the check with the indicators hidden and both buttons
		// disabled, and no request is sent.
		if(mPlayerNameInputLabel.text == string.Empty)
		{
			mCharsRemainingValue.gameObject.SetActive (false);
			mStatusSprite.gameObject.SetActive (false);

			mUseBtn.isEnabled = false;
			mGetAndUseBtn.isEnabled = false;
			_CR = null;

			yield break;
		}

		// Debounce delay; another edit during this wait stops the coroutine before it sends
		// anything.
		yield return new WaitForSeconds (1.0f);

		mStatusSprite.gameObject.SetActive (false);
		mBusySprite.gameObject.SetActive (true);

		// The availability check is sent with the current value, and its reply arrives in
		// CheckCityCallback.
		MessageHub.inst.GetPortByAction ("City:checkCityNameAvailable").SendRequest ( Utils.Hash (
			"name", mPlayerNameInput.value
			), CheckCityCallback, true);
		
		_CR = null;
	}

	void CheckCityCallback( bool ret, object data )
	{
		if (ret) 
		{
			mStatusSprite.gameObject.SetActive (true);
			mBusySprite.gameObject.SetActive (false);

			mStatusSprite.spriteName = "green_tick";

			if (_itemsAvailable > 0) {
				mUseBtn.isEnabled = true;
			} 
			else {
				mGetAndUseBtn.isEnabled = true;
			}
		} 
		else 
		{
			mStatusSprite.gameObject.SetActive (true);
			mBusySprite.gameObject.SetActive (false);

			mStatusSprite.spriteName = "red_cross";
			mErrorMsg.gameObject.SetActive (true);

			// The error code picks the message: one specific code has its own localized entry
			// keyed by that code, and every other failure, including a missing code left at 0,
			// shows the generic invalid-name text.
			Hashtable hash = data as Hashtable;
			long errno = 0;
			DB.DatabaseTools.UpdateData (hash, "errno", ref errno);
			switch (errno)
			{
			case 1300051:
				mErrorMsg.text = I2.Loc.ScriptLocalization.Get ("exception_" + 1300051);
				return;

			default:
				mErrorMsg.text = I2.Loc.ScriptLocalization.Get ("rename_invalid_player_name");
				return;
			}
		}
	}

	public void OnUseBtnPressed()
	{
		// A name with forbidden words stops here and leaves the button enabled.
		if (IllegalWordsUtils.WarningIllegalWords (mPlayerNameInput.value))
			return;
		// With buy set to false, the request consumes an owned item instead of buying one.
		bool buy = false;
		
		long itemId = ConfigManager.inst.DB_Shop.GetShopData (COST_SHOPITEM_NAME).Item_InternalId;
		
		// Disabled against repeat presses while the request is pending, and re-enabled only if it
		// fails.
		mUseBtn.isEnabled = false;
		
		var param = Utils.Hash (
			"buy", buy,
			"name", mPlayerNameInput.value);

		ItemBag.Instance.UseItem (itemId, 1, param, (bool ret, object orgData) => {
			if (!ret) {
				mUseBtn.isEnabled = true;
				return;
			}
			UIManager.inst.toast.Show (Utils.XLAT ("toast_player_profile_name_change"));
			OnCloseBtnClick ();
		});
	}

	public void OnGetAndUseBtnPressed()
	{
		if (IllegalWordsUtils.WarningIllegalWords (mPlayerNameInput.value))
			return;
		bool buy = true;

		mGetAndUseBtn.isEnabled = false;

		var param = Utils.Hash (
			"buy", buy,
			"name", mPlayerNameInput.value);

		int price = ItemBag.Instance.GetShopItemPrice (COST_SHOPITEM_NAME);
		// With too little currency the popup shows the not-enough-gold tip and closes; OnClose
		// re-enables the button disabled above.
		if (price > PlayerData.inst.hostPlayer.Currency)
		{
			OperationTrace.TraceClickGetMoreButton (gameObject.name);
			Utils.ShowNotEnoughGoldTip();
			OnCloseBtnClick ();
			return;
		}

		ItemBag.Instance.BuyAndUseShopItem (COST_SHOPITEM_NAME, param,
           (bool ret2, object orgData2) => {
				if (!ret2) {
					mGetAndUseBtn.isEnabled = true;
					return;
				}
				OnCloseBtnClick ();
				UIManager.inst.toast.Show (Utils.XLAT ("toast_player_profile_name_change"));
		}, 1);
	}

	/// <summary>
	/// Lets the opener pass a callback that OnClose runs once.
	/// </summary>
	public class Parameter : Popup.PopupParameter
	{
		public System.Action closeCallBack;
	}
}
