/*
 * Renames the player's dragon, paid for with a rename shop item. SetDetails runs on every show: it
 * fills the input with the current name and shows how many items are owned. It shows the Use
 * button when the item is owned, and otherwise the Get-and-Use button with its gold price, both
 * starting disabled. OnInputChanged enables them only when the typed name is 3 to 15 UTF-8 bytes
 * long and differs from the stored name. Either button sends the new name through the item bag and
 * closes the popup when the request returns.
 */
using UI;
using UnityEngine;
using System.Collections;
using System.Text;
using I2.Loc;
using DB;

public class DragonRenamePopup : Popup
{
    /// <summary>
    /// One shop item id drives the owned count, the price, and both the use and buy-and-use
    /// requests.
    /// </summary>
    private const string CHANGE_NAME_SHOPITEM_ID = "shopitem_dragon_rename";
    private const string ICON_PATH = "Texture/ItemIcons/item_dragon_rename";

    public UILabel mPropsOwnedValue;
    public UILabel mCharsRemainingValue;
    public ExtendUIInput mCityNameInput;
    public UILabel mUseBtnValue;
    public UILabel mGetAndUseBtnValue;
    public UILabel mCityNameInputLabel;
    public UIButton mUseBtn;
    public UIButton mGetAndUseBtn;
    public UISprite mStatusSprite;
    public UITexture icon;

    private long _itemsAvailable;

    public void SetDetails()
    {
        //init sprite icon texture
        BuilderFactory.Instance.HandyBuild(icon, ICON_PATH, null);

        mCityNameInput.value = DBManager.inst.DB_Dragon.Datas[PlayerData.inst.uid].Name;
        _itemsAvailable = ItemBag.Instance.GetItemCountByShopID(CHANGE_NAME_SHOPITEM_ID);
        int cost = ItemBag.Instance.GetShopItemPrice(CHANGE_NAME_SHOPITEM_ID);

        //Assign owned item amount
        mPropsOwnedValue.text = ScriptLocalization.Get("id_own_colon", true) + "[aaaaaa]" + _itemsAvailable.ToString();

        //Shows the use button if the user has the item
        if (_itemsAvailable > 0)
        {
            mUseBtn.gameObject.SetActive(true);
            mGetAndUseBtn.gameObject.SetActive(false);
        }
        else
        {
            mUseBtn.gameObject.SetActive(false);
            mGetAndUseBtn.gameObject.SetActive(true);
        }

        //set get/use button gold cost
        mGetAndUseBtnValue.text = Utils.FormatThousands(cost.ToString());

        //Char remaining text
        byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(mCityNameInputLabel.text);
        // Counts bytes, not characters: "dragon" shows 6/15, while five 3-byte CJK characters
        // already show 15/15.
        mCharsRemainingValue.text = string.Format("{0}/15", utf8Bytes.Length);

        // Both buttons start disabled until an edit passes OnInputChanged, so the unchanged name
        // cannot be submitted.
        mStatusSprite.spriteName = "red_cross";
        mUseBtn.isEnabled = false;
        mGetAndUseBtn.isEnabled = false;
    }

    public void OnCloseBtn()
    {
        UIManager.inst.ClosePopup(ID);
    }

    public void OnInputChanged()
    {
        // CheckName reads the label text, while the comparison with the stored name uses the input
        // value.
        if (CheckName() && mCityNameInput.value != DBManager.inst.DB_Dragon.Datas[PlayerData.inst.uid].Name)
        {
            mStatusSprite.spriteName = "green_tick";
            mUseBtn.isEnabled = true;
            mGetAndUseBtn.isEnabled = true;
        }
        else
        {
            mStatusSprite.spriteName = "red_cross";
            mUseBtn.isEnabled = false;
            mGetAndUseBtn.isEnabled = false;
        }

        //Update chars remaining
        var cityName = mCityNameInputLabel.text;
        int bytesCountUTF8 = 0;
        // Empty text skips encoding and shows 0/15.
        if (cityName.Length > 0)
        {
            byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(cityName);
            bytesCountUTF8 = utf8Bytes.Length;
        }
        mCharsRemainingValue.text = string.Format("{0}/15", bytesCountUTF8);
    }

    private bool CheckName()
    {
        var nickname = mCityNameInputLabel.text;
        if (nickname.Length == 0)
            return false;
        byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(nickname);
        // Both ends of the byte range are inclusive: "abc" (3 bytes) passes and "ab" (2) fails;
        // five 3-byte characters (15) pass, but six (18) fail.
        return utf8Bytes.Length >= 3 && utf8Bytes.Length <= 15;
    }

    public void OnUseBtnPressed()
    {
        // A true result from the illegal-word check stops the request before anything is sent.
        if (IllegalWordsUtils.WarningIllegalWords(mCityNameInput.value)) return;
        bool isBuy = false;
        // The buy flag is false here and true in OnGetAndUseBtnPressed, so the request data shows
        // which path sent it.
        Hashtable postData = Utils.Hash("buy", isBuy, "name", mCityNameInput.value);
        ItemBag.Instance.UseItemByShopItemID(CHANGE_NAME_SHOPITEM_ID, postData, (bool ret, object data) =>
        {
            // The popup closes whatever the result, because ret is not checked.
            OnCloseBtn();
        });
    }

    public void OnGetAndUseBtnPressed()
    {
        if (IllegalWordsUtils.WarningIllegalWords(mCityNameInput.value)) return;
        int cost = ItemBag.Instance.GetShopItemPrice(CHANGE_NAME_SHOPITEM_ID);
        // The price is checked against the player's currency before sending. When the player has
        // too little, the code logs the click, shows the not-enough-gold tip and closes the popup
        // without making a request.
        if (cost > PlayerData.inst.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(this.name);
            Utils.ShowNotEnoughGoldTip();
            OnCloseBtn();
            return;
        }

        bool isBuy = true;
        Hashtable postData = Utils.Hash("buy", isBuy, "name", mCityNameInput.value);
        ItemBag.Instance.BuyAndUseShopItem(CHANGE_NAME_SHOPITEM_ID, postData, (bool ret, object data) =>
        {
            OnCloseBtn();
        });
    }

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        // Refilled on each show, so the owned count, price and button state reflect the current
        // data.
        SetDetails();
    }
}
