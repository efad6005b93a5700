/*
 * On open, looks up the item by the Parameter's id and the item's shop entry. It shows the item's
 * name, its icon and the owned count, plus the price when none is owned and the shop sells it.
 * Confirm uses an owned item when there is one; otherwise it checks gold against the shop price,
 * buys one, and finishes only on success. Finish closes the popup and then runs onUseCallBack. The
 * item icon is released on close.
 */
using System;
using System.Collections;
using UnityEngine;
using UI;

/// <summary>
/// Confirms an action that consumes one item (e.g. the chat megaphone): shows the item, how many
/// the player owns and, when none is left, its shop price. Confirm closes the popup and runs
/// onUseCallBack; without the item it first buys one.
/// </summary>
public class UseItemConfirmPopUp : Popup
{
    public class Parameter : PopupParameter
    {
        public string itemID;
        public string buttonLabel;
        public Hashtable param;
        public Action onUseCallBack;
    }

    public UITexture itemIcon;
    public UILabel itemNameLabel;
    public UILabel ownedLabel;
    public UILabel priceLabel;
    public GameObject priceRoot;
    public UILabel buttonLabel;
    public UIButton confirmButton;
    public UIButton closeButton;

    private Parameter _param;
    private ItemStaticInfo _itemInfo;
    private ShopStaticInfo _shopInfo;

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        confirmButton.onClick.Clear();
        EventDelegate.Add(confirmButton.onClick, OnConfirmPressed);
        closeButton.onClick.Clear();
        EventDelegate.Add(closeButton.onClick, OnClosePressed);
    }

    public override void OnOpen(UIParameter orgParam = null)
    {
        base.OnOpen(orgParam);
        _param = orgParam as Parameter;
        if (_param == null)
        {
            _param = new Parameter();
        }
        _itemInfo = ConfigManager.inst.DB_Items.GetItem(_param.itemID);
        // With no item config there is no shop entry either, so no price is shown and confirming
        // without the item does nothing.
        _shopInfo = _itemInfo == null ? null : ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(_itemInfo.internalId);
        buttonLabel.text = _param.buttonLabel;
        if (_itemInfo != null)
        {
            itemNameLabel.text = _itemInfo.LocName;
            BuilderFactory.Instance.HandyBuild(itemIcon, _itemInfo.ImagePath, null, true, false, string.Empty);
        }
        long owned = ItemBag.Instance.GetItemCount(_param.itemID);
        ownedLabel.text = owned.ToString();
        // The price section shows only when the owned count is 0 or less and the shop sells the
        // item.
        NGUITools.SetActive(priceRoot, owned <= 0 && _shopInfo != null);
        if (_shopInfo != null)
        {
            // The price label is filled even while its section is hidden.
            priceLabel.text = Utils.FormatThousands(ItemBag.Instance.GetShopItemPrice(_shopInfo.internalId).ToString());
        }
    }

    public override void OnClose(UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        BuilderFactory.Instance.Release(itemIcon);
    }

    public void OnConfirmPressed()
    {
        // The count is read again at press time, so items gained or used since opening are
        // counted.
        if (ItemBag.Instance.GetItemCount(_param.itemID) > 0)
        {
            Finish();
            return;
        }
        if (_shopInfo == null)
        {
            return;
        }
        // Example: gold 40 against a price of 50 shows the not-enough-gold tip and keeps the popup
        // open.
        if (PlayerData.inst.userData.currency.gold < ItemBag.Instance.GetShopItemPrice(_shopInfo.internalId))
        {
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        ItemBag.Instance.BuyShopItem(_shopInfo.internalId, 1, null, delegate(bool ret, object data)
        {
            // A failed purchase leaves the popup open and runs no callback.
            if (ret)
            {
                Finish();
            }
        });
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }

    private void Finish()
    {
        // The callback is taken before closing and run after it, so it always runs with this popup
        // already closed.
        Action callback = _param.onUseCallBack;
        UIManager.inst.ClosePopup(ID, null);
        if (callback != null)
        {
            callback();
        }
    }
}
