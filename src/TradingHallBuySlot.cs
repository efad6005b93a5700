/*
 * Shows one listing from its data. On a tap it passes that listing to whatever subscribed to
 * OnCurrentBuySlotClicked. SetData must run first; until then taps do nothing.
 */
using System;
using UnityEngine;

/// <summary>One listing of the trading hall's buy page: item, amount on sale and average price; tapping picks it.</summary>
public class TradingHallBuySlot : MonoBehaviour
{
    public UITexture itemIcon;
    public UITexture itemBackground;
    public UILabel itemName;
    public UILabel countLabel;
    public UILabel priceLabel;

    public event Action<TradingHallData.BuyGoodData> OnCurrentBuySlotClicked;

    private TradingHallData.BuyGoodData _data;

    /// <summary>Index of the listing in the page's list.</summary>
    public int RealIndex { get; private set; }

    public void SetData(TradingHallData.BuyGoodData data, int realIndex)
    {
        _data = data;
        RealIndex = realIndex;
        // data must not be null, since its ItemId is read before any check.
        ItemStaticInfo info = ConfigManager.inst.DB_Items.GetItem(data.ItemId);
        if (info != null)
        {
            if (itemIcon != null)
                BuilderFactory.Instance.HandyBuild(itemIcon, info.ImagePath, null);
            if (itemBackground != null)
                Utils.SetItemBackground(itemBackground, info.internalId);
            if (itemName != null)
                Utils.SetItemName(itemName, info.internalId);
        }
        // Count and price are shown even when the item is not in the config.
        if (countLabel != null)
            countLabel.text = Utils.FormatThousands(data.ItemTotalCount.ToString());
        if (priceLabel != null)
            priceLabel.text = Utils.FormatThousands(data.ItemAveragePrice.ToString());
    }

    public void OnClick()
    {
        // With no subscriber or no data the tap is ignored.
        if (_data != null && OnCurrentBuySlotClicked != null)
            OnCurrentBuySlotClicked(_data);
    }
}
