/*
 * Offers one dragon shadow item for real-money purchase: shows its icon, name and description, and
 * puts the store's localized price on the Buy button. OnShow reads the item from a Parameter and
 * looks up its IAP entry by item ID; OnHide removes the Buy handler. Buying closes the popup and
 * starts the store purchase with the IAP entry's IDs and group name.
 */
using System;
using UI;
using UnityEngine;

public class DragonPhantomUsePopup : UI.Popup
{
    public class Parameter : PopupParameter
    {
        public ItemStaticInfo itemInfo;
    }

    [Serializable]
    private class Panel
    {
        public ItemIconRenderer IconItem;
        public UILabel LabelTitle;
        public UILabel LabelDesc;
        public UIButton ButtonBuy;
    }

    private ItemStaticInfo itemInfo;
    private IAPDragonPhantom iapInfo;

    [SerializeField]
    private Panel panel;

    public override void OnShow(UIControler.UIParameter orgParam = null)
    {
        base.OnShow(orgParam);

        // Expects the popup to be opened with a Parameter carrying the item to sell.
        Parameter param = orgParam as Parameter;

        itemInfo = param.itemInfo;
        panel.IconItem.SetData(itemInfo.internalId, string.Empty, false, 0);
        panel.LabelTitle.text = itemInfo.LocName;
        panel.LabelDesc.text = itemInfo.LocDescription;

        // The IAP entry supplies the product and pay IDs for the price and the purchase.
        iapInfo = ConfigManager.inst.DB_IAPDragonPhantom.GetByItemID(itemInfo.internalId);
         
        string localizedPrice = PaymentManager.Instance.GetFormattedPrice(iapInfo.productId, iapInfo.pay_id);
        // The price label is the first UILabel found under the Buy button.
        panel.ButtonBuy.GetComponentInChildren<UILabel>().text = localizedPrice;

        UIEventListener.Get(panel.ButtonBuy.gameObject).onClick = OnBuy;
    }

    public override void OnHide(UIControler.UIParameter orgParam = null)
    {
        base.OnHide(orgParam);

        UIEventListener.Get(panel.ButtonBuy.gameObject).onClick = null;
    }

    public void OnCloseBtnClicked()
    {
        UIManager.inst.ClosePopup(ID);
    }

    private void OnBuy(GameObject go)
    {
        UIManager.inst.ClosePopup(ID);
        // The purchase is started after the popup is closed, and the purchase callback closes it
        // again.
        IAPStorePackagePayload.Instance.BuySpecialProduct(iapInfo.internalId, iapInfo.productId, iapInfo.id, iapInfo.IapGroupName, delegate { UIManager.inst.ClosePopup(ID); });
    }
}
