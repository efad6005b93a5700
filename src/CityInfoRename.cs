/*
 * Lets the player rename their city by spending a rename shop item. On show, SetDetails puts the
 * current name in the input, shows how many items are owned and the price, and picks which of the
 * two action buttons is visible; both buttons start disabled. Each edit restarts a CheckName
 * coroutine. It rejects an unchanged name, or one outside 3–15 characters, at once. Otherwise it
 * waits one second and asks the server whether the name is free. The server reply enables the
 * visible button, and the name is applied locally only after a use or buy succeeds.
 */
using UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityInfoRename : Dialog {
	/// <summary>
	/// One shop item id is shared by the count, price, use and buy calls, so all of them refer to
	/// the same item.
	/// </summary>
	private const string CHANGE_NAME_SHOPITEM_ID = "shopitem_city_rename";

	public UILabel mPropsOwnedValue;
	public UILabel mCharsRemainingValue;
	public UILabel mEnterNameLabel;
	public UIInput mCityNameInput;
	public UILabel mUseBtnValue;
	public UILabel mGetAndUseBtnValue;
	public UILabel mCityNameInputLabel;

	public UIButton mUseBtn;
	public UIButton mGetAndUseBtn;
	public UISprite mBusySprite;
	public UISprite mStatusSprite;
	public UILabel mErrorMsg;
	public UILabel mNormalMsg;

	/// <summary>
	/// Handle of the running CheckName coroutine. It is set to null when the coroutine finishes or
	/// exits early, so OnInputChanged only stops a live one.
	/// </summary>
	IEnumerator _CR;
	/// <summary>
	/// Owned count read in SetDetails. It decides which button is visible and which one
	/// CheckCityCallback enables.
	/// </summary>
	long _itemsAvailable;
	/// <summary>
	/// Set briefly while SetDetails writes the current name into the input, so the change event
	/// raised by that write does not start a name check.
	/// </summary>
	bool _ignoreInput = false;

	public void SetDetails()
	{
		_ignoreInput = true;
		mCityNameInput.value = CityManager.inst.GetName();
		// After 0.1 seconds the flag clears, so the player's own edits are checked from then on.
		Utils.ExecuteInSecs(0.1f, () => { _ignoreInput = false;});

		_itemsAvailable = ItemBag.Instance.GetItemCountByShopID(CHANGE_NAME_SHOPITEM_ID);
		int price = ItemBag.Instance.GetShopItemPrice(CHANGE_NAME_SHOPITEM_ID);
			
		mPropsOwnedValue.text = I2.Loc.ScriptLocalization.Get("id_own_colon") + "[aaaaaa]" + _itemsAvailable.ToString();

		// With at least one owned item only the use button shows. At zero, only the buy-and-use
		// button shows, labelled with the price.
		if (_itemsAvailable > 0) {
			mUseBtn.gameObject.SetActive(true);
			mGetAndUseBtn.gameObject.SetActive(false);
		} else {
			mUseBtn.gameObject.SetActive(false);
			mGetAndUseBtn.gameObject.SetActive(true);
		}

		mUseBtnValue.text = "1";
		mGetAndUseBtnValue.text = Utils.FormatThousands(price.ToString());

		mCharsRemainingValue.text = "0/15";
		mStatusSprite.spriteName = "red_cross";
		mBusySprite.gameObject.SetActive(false);
		// Both buttons stay disabled until a server check approves a name.
		mUseBtn.isEnabled = false;
		mGetAndUseBtn.isEnabled = false;
        mCharsRemainingValue.gameObject.SetActive(false);
        mStatusSprite.gameObject.SetActive(false);
        mErrorMsg.gameObject.SetActive(false);

    }

    public void OnCloseBtn()
    {
        UIManager.inst.BackToPreDlg();
    }

    public void OnInputChanged()
    {
        if (_ignoreInput) {
            return;
        }

        mCharsRemainingValue.gameObject.SetActive(true);
        mStatusSprite.gameObject.SetActive(true);
        mErrorMsg.gameObject.SetActive(false);
        mStatusSprite.spriteName = "red_cross";
		// The counter shows the current length against the limit of 15, e.g. "Rome" gives "4/15".
		mCharsRemainingValue.text = string.Format("{0}/15", mCityNameInputLabel.text.Length);
		mUseBtn.isEnabled = false;
		mGetAndUseBtn.isEnabled = false;
		mNormalMsg.gameObject.SetActive(true);
		mErrorMsg.gameObject.SetActive(false);
		// Stopping the previous check means only the latest text reaches the server. Rapid typing
		// keeps restarting the one-second wait.
		if (_CR != null) {
			StopCoroutine(_CR);
		}

		StartCoroutine(_CR = CheckName());
	}

	IEnumerator CheckName()
	{
		mStatusSprite.spriteName = "red_cross";
		// Rejected without a server call: the current name unchanged, or a length outside 3 to 15,
		// e.g. "Al" (2) or any 16-character name.
		if (mCityNameInputLabel.text == CityManager.inst.GetName() || mCityNameInputLabel.text.Length < 3 || mCityNameInputLabel.text.Length > 15)
        {
            mCharsRemainingValue.gameObject.SetActive(true);
            mStatusSprite.gameObject.SetActive(true);
            mStatusSprite.spriteName = "red_cross";
			mUseBtn.isEnabled = false;
			mGetAndUseBtn.isEnabled = false;
			_CR = null;

			yield break;
		}

		// This delay debounces typing. If another edit arrives first, the coroutine is stopped
		// before any request is sent.
		yield return new WaitForSeconds(1.0f);
		mStatusSprite.gameObject.SetActive(false);
		mBusySprite.gameObject.SetActive(true);
		MessageHub.inst.GetPortByAction ("City:checkCityNameAvailable").SendRequest (Utils.Hash ("name", mCityNameInputLabel.text),CheckCityCallback, true);
		_CR = null;
	}

	/// <summary>
	/// On success a green tick appears and only the button matching the owned count is enabled.
	/// Otherwise a red cross shows, and the localized text for the reply's errmsg key replaces the
	/// normal message.
	/// </summary>
	void CheckCityCallback(bool ret, object data){
        if (ret) {
			mStatusSprite.gameObject.SetActive(true);
			mBusySprite.gameObject.SetActive(false);
			mStatusSprite.spriteName = "green_tick";
			if (_itemsAvailable > 0) {
				mUseBtn.isEnabled = true;
			} else {
				mGetAndUseBtn.isEnabled = true;
			}
		} else {
			//exist
			mStatusSprite.gameObject.SetActive(true);
			mBusySprite.gameObject.SetActive(false);
			mStatusSprite.spriteName = "red_cross";
			mNormalMsg.gameObject.SetActive(false);
			mErrorMsg.gameObject.SetActive(true);
			Hashtable hash = data as Hashtable;
			mErrorMsg.text = I2.Loc.ScriptLocalization.Get(hash["errmsg"].ToString());
		}
	}

	public void OnUseBtnPressed()
	{
			bool buy = false;
			// The request carries buy=false and the typed name. The item bag performs the request
			// and reports back through the callback.
			Hashtable ht = Utils.Hash ("buy", buy, "name", mCityNameInput.value);
			// The name is applied locally only inside the completion callback, and only when ret
			// reports success.
			ItemBag.Instance.UseItemByShopItemID (CHANGE_NAME_SHOPITEM_ID, ht, (bool ret, object data) => {
				if (!ret) {
					return;
				}
				CityManager.inst.SetCityName(mCityNameInput.value);
				UIManager.inst.BackToPreDlg ();
				UIManager.inst.toast.Show(Utils.XLAT("toast_city_name_change_success"), null, 3f);
			});
		}

		public void OnGetAndUseBtnPressed()
		{
			bool buy = true;
			Hashtable ht = Utils.Hash ("buy", buy, "name",mCityNameInput.value);
			// Same flow as the use button, but the item is bought as part of the request, with
			// buy=true.
			ItemBag.Instance.BuyAndUseShopItem (CHANGE_NAME_SHOPITEM_ID, ht, (bool ret, object data) => {
				if (!ret) {
					return;
				}
				CityManager.inst.SetCityName(mCityNameInput.value);
				UIManager.inst.BackToPreDlg ();
				UIManager.inst.toast.Show(Utils.XLAT("toast_city_name_change_success"), null, 3f);
			}
			);
		}

		public override void OnShow (UIControler.UIParameter orgParam)
		{
			// SetDetails runs on every show, so counts, price and button states are refreshed each
			// time the dialog opens.
			base.OnShow (orgParam);
			SetDetails ();
		}
	}
