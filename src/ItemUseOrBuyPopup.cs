/*
 * Lets the player pick a count of one item and then use or buy it. OnOpen finds the item and shop
 * entry, sets the count range and fills the labels. The minus and plus buttons move the count
 * within that range, and Refresh redraws the count and the total price. The action either hands
 * the count to onSelectItemsCallBack, or sends the matching ItemBag request, after an optional
 * confirmation. NeedsBuying is computed again on each use, so whether a use turns into buy-and-use
 * follows the chosen count.
 */
using System;
using System.Collections;
using UnityEngine;
using UI;

/// <summary>
/// Uses (Type.UseItem) or buys (Type.BuyItem) a chosen number of one item. The item comes from
/// item_id or from the shop entry shop_id. The count runs from 1 (0 with canZero) up to maxCount,
/// or for use up to the owned count. With onSelectItemsCallBack the popup only reports the chosen
/// count; otherwise it sends the use/buy through ItemBag (using an item the player lacks buys and
/// uses it), reports the result to onUseOrBuyCallBack and closes on success.
/// </summary>
public class ItemUseOrBuyPopup : Popup
{
    public class Parameter : PopupParameter
    {
        public enum Type
        {
            UseItem,
            BuyItem
        }

        public Type type = Type.UseItem;
        public long item_id;
        public long shop_id;
        public long maxCount;
        public int price;
        public bool canZero;
        public string titleText;
        public string descText;
        public string buttonText;
        public Hashtable useParams;
        public bool needConfirm;
        public string confirmContent;
        public Action<bool, object> onUseOrBuyCallBack;
        public Action<long, long> onSelectItemsCallBack;
    }

    /// <summary>
    /// This cap applies when maxCount is not set and the player either buys or owns none of the
    /// item to use.
    /// </summary>
    private const long DEFAULT_MAX_BUY = 99;

    public UITexture itemIcon;
    public UILabel titleLabel;
    public UILabel descLabel;
    public UILabel ownedLabel;
    public UILabel countLabel;
    public UILabel priceLabel;
    public GameObject priceRoot;
    public UILabel buttonLabel;
    public UIButton minusButton;
    public UIButton plusButton;
    public UIButton actionButton;
    public UIButton closeButton;

    private Parameter _param;
    private ItemStaticInfo _itemInfo;
    private ShopStaticInfo _shopInfo;
    private long _count;
    private long _minCount;
    private long _maxCount;

    public long Count
    {
        get { return _count; }
    }

    public override void OnCreate(UIParameter orgParam = null)
    {
        base.OnCreate(orgParam);
        // The handlers are cleared before being added, so a reused popup object doesn't call the
        // same handler twice.
        minusButton.onClick.Clear();
        EventDelegate.Add(minusButton.onClick, OnMinusPressed);
        plusButton.onClick.Clear();
        EventDelegate.Add(plusButton.onClick, OnPlusPressed);
        actionButton.onClick.Clear();
        EventDelegate.Add(actionButton.onClick, OnActionPressed);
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
        _shopInfo = _param.shop_id > 0 ? ConfigManager.inst.DB_Shop.GetShopDataByInternalId(_param.shop_id) : null;
        // An explicit item_id wins over the shop entry's item. Without a shop_id, the shop entry
        // is looked up from the item so that buying stays possible.
        long itemInternalId = _param.item_id > 0 ? _param.item_id : (_shopInfo != null ? _shopInfo.Item_InternalId : 0);
        _itemInfo = ConfigManager.inst.DB_Items.GetItem(itemInternalId);
        if (_shopInfo == null && itemInternalId > 0)
        {
            _shopInfo = ConfigManager.inst.DB_Shop.GetShopInfoByItemInternalId(itemInternalId);
        }

        long owned = ItemBag.Instance.GetItemCount(itemInternalId);
        _minCount = _param.canZero ? 0 : 1;
        if (_param.maxCount > 0)
        {
            _maxCount = _param.maxCount;
        }
        else if (_param.type == Parameter.Type.UseItem && owned > 0)
        {
            _maxCount = owned;
        }
        else
        {
            _maxCount = DEFAULT_MAX_BUY;
        }
        // The count starts at 1 even with canZero, unless the cap is lower. For example, with
        // maxCount 5 it starts at 1, and the minus button can then go down to 0.
        _count = Math.Min(Math.Max(1, _minCount), _maxCount);

        if (_itemInfo != null)
        {
            titleLabel.text = string.IsNullOrEmpty(_param.titleText) ? _itemInfo.LocName : _param.titleText;
            descLabel.text = string.IsNullOrEmpty(_param.descText) ? _itemInfo.LocDescription : _param.descText;
            BuilderFactory.Instance.HandyBuild(itemIcon, _itemInfo.ImagePath, null, true, false, string.Empty);
        }
        ownedLabel.text = owned.ToString();
        buttonLabel.text = !string.IsNullOrEmpty(_param.buttonText) ? _param.buttonText
            : Utils.XLAT(NeedsBuying ? "id_uppercase_buy" : "id_uppercase_use");
        Refresh();
    }

    public override void OnClose(UIParameter orgParam = null)
    {
        base.OnClose(orgParam);
        BuilderFactory.Instance.Release(itemIcon);
    }

    /// <summary>
    /// Buying is needed for Type.BuyItem, or for a use when the player has fewer than chosen.
    /// </summary>
    private bool NeedsBuying
    {
        get
        {
            if (_param.type == Parameter.Type.BuyItem)
            {
                return true;
            }
            // A count of 0 is compared as 1. With 2 owned and 3 chosen, the use becomes a
            // buy-and-use.
            return _itemInfo == null || ItemBag.Instance.GetItemCount(_itemInfo.internalId) < Math.Max(1, _count);
        }
    }

    private int UnitPrice
    {
        get
        {
            if (_param.price > 0)
            {
                return _param.price;
            }
            // An explicit price wins. Otherwise the shop's current price is used, and with no shop
            // entry the price is 0.
            return _shopInfo == null ? 0 : ItemBag.Instance.GetShopItemPrice(_shopInfo.internalId);
        }
    }

    private void Refresh()
    {
        countLabel.text = _count.ToString();
        bool buying = NeedsBuying;
        NGUITools.SetActive(priceRoot, buying);
        // The total is unit price times count, computed as a long. For example, 200 × 3 gives 600.
        // The price row is only visible while buying.
        priceLabel.text = Utils.FormatThousands((UnitPrice * _count).ToString());
    }

    public void OnMinusPressed()
    {
        _count = Math.Max(_minCount, _count - 1);
        Refresh();
    }

    public void OnPlusPressed()
    {
        _count = Math.Min(_maxCount, _count + 1);
        Refresh();
    }

    public void OnActionPressed()
    {
        if (_param.onSelectItemsCallBack != null)
        {
            long itemId = _itemInfo == null ? _param.item_id : _itemInfo.internalId;
            // The callback is read before the popup closes and called after it, so the caller gets
            // the item id and count once the popup is gone. Even a count of 0 is reported this
            // way.
            Action<long, long> select = _param.onSelectItemsCallBack;
            UIManager.inst.ClosePopup(ID, null);
            select(itemId, _count);
            return;
        }
        // A real use or buy with count 0 does nothing.
        if (_count <= 0)
        {
            return;
        }
        if (_param.needConfirm && !string.IsNullOrEmpty(_param.confirmContent))
        {
            // The confirmation text gets the count as its first parameter. Send runs only if the
            // player confirms.
            UIManager.inst.ShowConfirmationBox(Utils.XLAT("id_uppercase_confirm"), Utils.XLAT(_param.confirmContent, 0, _count),
                Utils.XLAT("id_uppercase_confirm"), Utils.XLAT("id_uppercase_cancel"), ChooseConfirmationBox.ButtonState.OKAndCANCEL, Send);
            return;
        }
        Send();
    }

    private void Send()
    {
        bool buying = NeedsBuying;
        if (buying)
        {
            // This return also means that the BuyItem branch below, which has no price of its own,
            // always has a shop entry.
            if (_shopInfo == null && _param.price <= 0)
            {
                return;
            }
            // The gold check uses the same total as the shown price.
            if (PlayerData.inst.userData.currency.gold < UnitPrice * _count)
            {
                Utils.ShowNotEnoughGoldTip();
                return;
            }
        }
        if (_param.type == Parameter.Type.BuyItem && _param.price > 0)
        {
            // A price of its own is the seven-day store's (the day's discount): bought from that store.
            ItemBag.Instance.BuySevenDayItem(_param.item_id, _count, null, OnResult);
        }
        else if (_param.type == Parameter.Type.BuyItem)
        {
            ItemBag.Instance.BuyShopItem(_shopInfo.internalId, _count, null, OnResult);
        }
        else if (buying)
        {
            ItemBag.Instance.BuyAndUseShopItem(_shopInfo.internalId, _count, _param.useParams, OnResult);
        }
        else
        {
            // Reaching this branch means NeedsBuying was false, which requires a non-null
            // _itemInfo.
            ItemBag.Instance.UseItem(_itemInfo.internalId, _count, _param.useParams, OnResult);
        }
    }

    private void OnResult(bool ret, object data)
    {
        // The popup closes only on success, but the caller's callback hears about both outcomes.
        if (ret)
        {
            UIManager.inst.ClosePopup(ID, null);
        }
        if (_param.onUseOrBuyCallBack != null)
        {
            _param.onUseOrBuyCallBack(ret, data);
        }
    }

    public void OnClosePressed()
    {
        UIManager.inst.ClosePopup(ID, null);
    }
}
