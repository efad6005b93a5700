/*
 * Holds the listing picked on the buy page together with its catalog, and shows the item's icon,
 * name, lowest price and amount. A buy tap sends one purchase at that lowest price. Each UpdateUI
 * resets the amount to 1, and nothing in this class changes it afterwards. ClearBuyGoodData hides
 * the view and drops the listing.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

/// <summary>
/// The picked listing of the trading hall: the item, its prices on sale (lowest first) and an
/// amount to buy at the lowest price (TradingHallPayload.BuyGood).
/// </summary>
public class TradingHallBuyGoodView : MonoBehaviour
{
    public UITexture itemIcon;
    public UILabel itemName;
    public UILabel priceLabel;
    public UILabel amountLabel;
    public UIButton buyBtn;

    private TradingHallData.BuyGoodData _data;
    private TradingHallCatalog _catalog;
    private long _amount = 1;

    public void UpdateUI(TradingHallData.BuyGoodData data, TradingHallCatalog catalog)
    {
        _data = data;
        _catalog = catalog;
        _amount = 1;
        // A null listing hides the view and leaves the labels as they were.
        gameObject.SetActive(data != null);
        if (data == null)
            return;
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(data.ItemId);
        if (info != null)
        {
            if (itemIcon != null)
                BuilderFactory.Instance.HandyBuild(itemIcon, info.ImagePath, null);
            if (itemName != null)
                Utils.SetItemName(itemName, info.internalId);
        }
        Refresh();
    }

    /// <summary>Lowest unit price on sale (0 when nothing is on sale).</summary>
    int LowestPrice()
    {
        // Keys of ItemSaleUnitPrices are unit prices, and only those with a positive value count;
        // 0 stands for none. Example: {30: 0, 25: 4, 40: 2} gives 25.
        int lowest = 0;
        foreach (KeyValuePair<int, int> price in _data.ItemSaleUnitPrices)
            if (price.Value > 0 && (lowest == 0 || price.Key < lowest))
                lowest = price.Key;
        return lowest;
    }

    void Refresh()
    {
        int price = LowestPrice();
        if (priceLabel != null)
            priceLabel.text = Utils.FormatThousands(price.ToString());
        if (amountLabel != null)
            amountLabel.text = _amount.ToString();
        if (buyBtn != null)
            buyBtn.isEnabled = price > 0;
    }

    public void OnBuyClicked()
    {
        // The price is read again at tap time from the held listing, not from the label.
        int price = LowestPrice();
        if (_data == null || price <= 0)
            return;
        TradingHallPayload.Instance.BuyGood(_data.ExchangeId, price, _amount, _catalog, null);
    }

    public void ClearBuyGoodData()
    {
        _data = null;
        _catalog = null;
        gameObject.SetActive(false);
    }
}
