/*
 * Offers to use one unit of an item. When the player owns some, the button uses one from the bag;
 * when none are owned, it shows the shop price in gold and buys and uses one in a single step.
 * Both paths report to the caller's callback and then close. A buy the player cannot afford
 * instead shows a not-enough-gold tip, closes and calls goldNotEnoughCallback.
 */
using System;
using DB;
using UI;

public class UseOrBuyAndUseItemPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public string titleText;
        public string btnText;
        public string descText;
        public System.Collections.Hashtable param;

        public ItemStaticInfo itemStaticInfo;
        public Action<bool, object> callback;
        /// <summary>
        /// Called after the popup closes when the player lacks the gold for the buy path.
        /// </summary>
        public Action goldNotEnoughCallback;
    }

    public UILabel titleLabel;
    public UILabel itemNameLabel;
    public UILabel itemDescLabel;
    public UITexture itemIconTexture;
    public UILabel desc;
    public UIButton actionBtn;
    public UITexture btnItemIconTexture;
    public UnityEngine.GameObject goldGameobject;
    public UILabel ownedValueLabel;
    public UILabel useValueLabel;
    public UILabel actionBtnLabel;

    private Parameter m_Parameter;

    private ItemStaticInfo itemStaticInfo;
    private ShopStaticInfo shopStaticInfo;

    public override void OnShow(UIControler.UIParameter orgParam)
    {
        base.OnShow(orgParam);
        m_Parameter = orgParam as Parameter;
        itemStaticInfo = m_Parameter.itemStaticInfo;
        // Shop entry for the item; only the buy path reads it, for the price and the shop ID.
        shopStaticInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(itemStaticInfo.internalId);

        UpdateUI();
    }

    private void UpdateUI()
    {
        titleLabel.text = m_Parameter.titleText;
        actionBtnLabel.text = m_Parameter.btnText;

        itemNameLabel.text = itemStaticInfo.LocName;
        itemDescLabel.text = itemStaticInfo.LocDescription;

        // The localized default text is replaced by the caller's descText when that is not empty.
        string descText = Utils.XLAT("item_confirm_buy_description");
        if (!string.IsNullOrEmpty(m_Parameter.descText))
        {
            descText = m_Parameter.descText;
        }

        desc.text = descText;

        long ownedCount = ItemBag.Instance.GetItemCount(itemStaticInfo.internalId);

        // The count is green when at least one is owned and red at zero.
        string ownColor = ownedCount > 0 ? "[00FF00FF]" : "[FF0000FF]";
        ownedValueLabel.text = ownColor + ownedCount + "[-]";

        BuilderFactory.Instance.HandyBuild(itemIconTexture, m_Parameter.itemStaticInfo.ImagePath, null, true);

        // Zero or fewer owned switches the button to the buy path: the button's item icon is
        // hidden and the gold icon and shop price are shown.
        if (ownedCount <= 0)
        {
            btnItemIconTexture.gameObject.SetActive(false);
            goldGameobject.SetActive(true);
            Utils.SetPriceToLabel(useValueLabel, ItemBag.Instance.GetShopItemPrice(shopStaticInfo.ID));
            actionBtn.onClick.Clear();
            actionBtn.onClick.Add(new EventDelegate(OnGetAndUseBtnPressed));
        }
        else
        {
            // With items in hand, the button shows a count of 1 beside the item's own icon.
            useValueLabel.color = UnityEngine.Color.white;
            useValueLabel.text = "1";
            btnItemIconTexture.gameObject.SetActive(true);

            BuilderFactory.Instance.HandyBuild(btnItemIconTexture, m_Parameter.itemStaticInfo.ImagePath, null, true);
            goldGameobject.SetActive(false);
            actionBtn.onClick.Clear();
            actionBtn.onClick.Add(new EventDelegate(OnUseBtnPressed));
        }
    }

    public void OnUseBtnPressed()
    {
        ItemBag.Instance.UseItem(itemStaticInfo.internalId, 1, m_Parameter.param, (ret, data) => { OnUse(ret, data); });
    }

    public void OnGetAndUseBtnPressed()
    {
        int shopItemPrice = ItemBag.Instance.GetShopItemPrice(shopStaticInfo.ID);
        // The shop price is checked against the player's currency before the buy request is sent.
        if (shopItemPrice > PlayerData.inst.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            Utils.ShowNotEnoughGoldTip();
            OnCloseButtonClick();

            if (m_Parameter.goldNotEnoughCallback != null)
            {
                m_Parameter.goldNotEnoughCallback();
            }

            return;
        }

        ItemBag.Instance.BuyAndUseShopItem(shopStaticInfo.ID, m_Parameter.param, (ret, data) => { OnUse(ret, data); }, 1);
    }

    public void OnUse(bool ret, object data)
    {
        if (m_Parameter.callback != null)
        {
            m_Parameter.callback(ret, data);
        }
        OnCloseButtonClick();
    }

    /// <summary>
    /// Releases both textures; the button icon is only built on the use path.
    /// </summary>
    public void OnCloseButtonClick()
    {
        BuilderFactory.Instance.Release(btnItemIconTexture);
        BuilderFactory.Instance.Release(itemIconTexture);
        actionBtn.onClick.Clear();
        UIManager.inst.ClosePopup(ID);
    }
}
