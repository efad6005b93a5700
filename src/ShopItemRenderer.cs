/*
 * Renders one shop entry in a list of icons. SetData fills the name, price and background from the
 * shop record whose internal id is carried in the icon data, and the renderer keeps a selected
 * state shown by a highlight sprite. A click toggles selection and reports to OnSelectedHandler.
 * Buying first compares the shop price with the player's currency, then either passes the shop id
 * to OnCustomBuy or opens the buy popup.
 */
using UnityEngine;
using System;
using UI;

public class ShopItemRenderer : Icon
{
    public UIButton buyButton;
    public UILabel priceLabel;
    public UISprite selectedBg;
    private bool _selected = false;
    public Action<ShopItemRenderer> OnSelectedHandler;
    public Action<long> OnCustomBuy;
    public UITexture background;
    /// <summary>
    /// When false, clicking an entry that is already selected does nothing, so it cannot be toggled
    /// off that way.
    /// </summary>
    public bool CanRevert = true;
    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            // Only a real change touches the highlight sprite.
            if (_selected != value)
            {
                _selected = value;
                NGUITools.SetActive(selectedBg.gameObject, _selected);
            }
        }
    }

    /// <summary>
    /// Points every drag component under this entry at the given scroll view, so dragging on the
    /// entry scrolls the list.
    /// </summary>
    public void SetScrollView(UIScrollView scroll)
    {
        UIDragScrollView[] arr;
        arr = gameObject.GetComponentsInChildren<UIDragScrollView>();
        foreach(UIDragScrollView item in arr)
        {
            item.scrollView = scroll;
        }
    }

    public void OnViewDetailHandler()
    {
        if(CanRevert == false && Selected == true)
        {
            return;
        }
        IconData icon = data as IconData;
        long shopId = (long)icon.Data;
        Selected = !Selected;
        if (OnSelectedHandler != null)
        {
            OnSelectedHandler(this);
        }
    }

    public void OnBuyHandler()
    {
        int price = ItemBag.Instance.GetShopItemPrice(Shop_ID);
        // Example: a price of 500 with 300 currency shows the not-enough-gold tip and stops before
        // either purchase path.
        if (price > PlayerData.inst.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(this.name);
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        // A custom buy callback replaces the default popup entirely.
        if (OnCustomBuy != null)
        {
            OnCustomBuy(Shop_ID);
            return;
        }

        ItemUseOrBuyPopup.Parameter parameter = new ItemUseOrBuyPopup.Parameter();
        parameter.shop_id = Shop_ID;
        parameter.type = ItemUseOrBuyPopup.Parameter.Type.BuyItem;
        UIManager.inst.OpenPopup("ItemUseOrBuyPopup", parameter);
    }

    /// <summary>
    /// Reads the shop id from the icon data and returns 0 when no IconData is set.
    /// </summary>
    public long Shop_ID
    {
        get
        {
            IconData icon = data as IconData;
            if (icon != null)
            {
                return (long)icon.Data;
            }
            else
            {
                return 0;
            }
        }
    }

    public override void SetData(string[] contents, string path, bool useWidgetSetting = true)
    {
        // Runs the base setup before data and labels[0] are read below.
        base.SetData(contents, path, useWidgetSetting);
        IconData icon = data as IconData;
        long shopId = (long)icon.Data;
        ShopStaticInfo info = ConfigManager.inst.DB_Shop.GetShopDataByInternalId(shopId);
        int price = ItemBag.Instance.GetShopItemPrice(info.ID);
        UILabel name = labels[0];
        Utils.SetItemName(name, info.Item_InternalId);
        Utils.SetPriceToLabel(priceLabel, price);
        Utils.SetItemBackground(background, info.Item_InternalId);
        NGUITools.SetActive(selectedBg.gameObject, false);
    }

    public override void Dispose()
    {
        // Dropping the selection callback stops a reused renderer from reporting to its previous
        // listener.
        base.Dispose();
        OnSelectedHandler = null;
    }
}
