/*
 * A standalone panel version of city renaming, with a 12-character counter. Closing it deactivates
 * the panel. SetDetails fills the input, owned count and price, and picks the visible button. Each
 * edit restarts CheckName, which rejects only an unchanged name locally. Otherwise it waits one
 * second and asks the server. The server reply enables the matching button, and using or buying
 * applies the name only on success.
 */
using UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RenameCity : MonoBehaviour
{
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
	/// Handle of the running CheckName coroutine, cleared when it ends, so OnInputChanged only
	/// stops a live one.
	/// </summary>
	IEnumerator _CR;
	long _itemsAvailable;
	/// <summary>
	/// Set briefly while SetDetails writes the current name, so that write does not trigger a name
	/// check.
	/// </summary>
	bool _ignoreInput = false;

	public void SetDetails()
	{
		_ignoreInput = true;
		mCityNameInput.value = CityManager.inst.GetName();
		Utils.ExecuteInSecs(0.1f, () => { _ignoreInput = false;});

		mEnterNameLabel.text = Utils.XLAT ("ENTER_CITY_NAME_DESC");

		_itemsAvailable = ItemBag.Instance.GetItemCountByShopID(CHANGE_NAME_SHOPITEM_ID);
		int price = ItemBag.Instance.GetShopItemPrice (CHANGE_NAME_SHOPITEM_ID);
			
		mPropsOwnedValue.text = "OWN: [aaaaaa]" + _itemsAvailable.ToString();

		// One or more owned items show the use button; zero shows the buy-and-use button with the
		// price.
		if (_itemsAvailable > 0) {
			mUseBtn.gameObject.SetActive(true);
			mGetAndUseBtn.gameObject.SetActive(false);
		} else {
			mUseBtn.gameObject.SetActive(false);
			mGetAndUseBtn.gameObject.SetActive(true);
		}

		mUseBtnValue.text = "1";
		mGetAndUseBtnValue.text = Utils.FormatThousands(price.ToString());

		// The counter here is measured against 12, e.g. "Rome" gives "4/12".
		mCharsRemainingValue.text = "0/12";
		mStatusSprite.spriteName = "red_cross";
		mBusySprite.gameObject.SetActive(false);
		mUseBtn.isEnabled = false;
		mGetAndUseBtn.isEnabled = false;
        mCharsRemainingValue.gameObject.SetActive(false);
        mStatusSprite.gameObject.SetActive(false);
        mErrorMsg.gameObject.SetActive(false);

    }

    //Called on button event
    public void OnCloseBtn()
    {
        // Closing only deactivates the panel. Calling SetDetails again resets its fields and
        // buttons.
        this.gameObject.SetActive(false);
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
		mCharsRemainingValue.text = string.Format("{0}/12", mCityNameInputLabel.text.Length);
		mUseBtn.isEnabled = false;
		mGetAndUseBtn.isEnabled = false;
		mNormalMsg.gameObject.SetActive(true);
		mErrorMsg.gameObject.SetActive(false);
        // Stopping the previous check leaves only the latest text pending, and each edit restarts
        // the one-second wait.
        if (_CR != null) {
			StopCoroutine(_CR);
        }
        
		StartCoroutine(_CR = CheckName());
	}
	
	IEnumerator CheckName()
	{
		mStatusSprite.spriteName = "red_cross";
		// Only an unchanged name is rejected locally, and then the counter and status are hidden.
		// Length is not checked here, so any other text waits one second and goes to the server.
		if (mCityNameInputLabel.text == CityManager.inst.GetName())
        {
            mCharsRemainingValue.gameObject.SetActive(false);
            mStatusSprite.gameObject.SetActive(false);
			mUseBtn.isEnabled = false;
			mGetAndUseBtn.isEnabled = false;
            _CR = null;

            yield break;
        }

        yield return new WaitForSeconds(1.0f);
        mStatusSprite.gameObject.SetActive(false);
        mBusySprite.gameObject.SetActive(true);
		MessageHub.inst.GetPortByAction("City:checkCityNameAvailable").SendRequest(Utils.Hash("name", mCityNameInputLabel.text), CheckCityCallback, true);
        _CR = null;
    }

	/// <summary>
	/// On success a green tick shows and only the button matching the owned count is enabled. On
	/// failure a red cross shows, and the localized errmsg key from the reply replaces the normal
	/// message.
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
			Hashtable ht = Utils.Hash ("buy", buy, "name", mCityNameInput.value);
			// The use path looks up the internal id of the "item_city_rename" item record and uses
			// one of that item, instead of going through the shop item id.
			long itemId = ConfigManager.inst.DB_Items.GetItem("item_city_rename").internalId;
			// On success the name is set locally, the panel is hidden and a toast shows for 3
			// seconds. On failure the panel stays open.
			ItemBag.Instance.UseItem(itemId, 1, ht, (bool ret, object data) =>{if (!ret) return;CityManager.inst.SetCityName(mCityNameInput.value);this.gameObject.SetActive(false);UIManager.inst.toast.Show(Utils.XLAT("CITY_RENAMED_TOAST_MSG"), null, 3f);});
	}
	
	public void OnGetAndUseBtnPressed()
	{
		bool buy = true;
		Hashtable ht = Utils.Hash ("buy", buy, "name", mCityNameInput.value);
		// On success this path sets the name and then returns to the previous dialog through
		// UIManager, rather than hiding the panel.
		ItemBag.Instance.BuyAndUseShopItem (CHANGE_NAME_SHOPITEM_ID, ht, (bool arg1, object arg2) => {if (!arg1) return;CityManager.inst.SetCityName(mCityNameInput.value);UIManager.inst.BackToPreDlg();UIManager.inst.toast.Show(Utils.XLAT("CITY_RENAMED_TOAST_MSG"), null, 3f);});
	}
}
