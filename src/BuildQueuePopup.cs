/*
 * Popup for buying extra build queue time with one fixed shop item. UpdateUI chooses between the
 * limit panel, which shows the needed and remaining time from the parameter, and the normal panel;
 * DrawBtn then fills the effect and price labels. Buying checks the player's currency again before
 * calling the item bag, and the popup closes in both outcomes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BuildQueuePopup : UI.Popup
{
    public class Parameter : UI.Popup.PopupParameter
    {
        public bool showLimit;
        public string needTimeString;
        public string remainTimeString;
        public int buyCount;
    }

    public List<BuildQueueShopItem> shopItems;
    public GameObject normal;
    public GameObject buildLimit;
    public UILabel needTime;
    public UILabel remainTime;
    public UISprite[] checks;
    public UILabel effectTimeLabel;
    public UILabel goldCostLabel;

    List<string> items = new List<string> { "shopitem_build_queue_middle" };
    int buyCount = 1;
    public override void OnOpen(UI.UIControler.UIParameter orgParam)
    {
        base.OnOpen(orgParam);
        UpdateUI(orgParam as Parameter);
    }

    public override void OnHide(UI.UIControler.UIParameter orgParam)
    {
        base.OnHide(null);
    }

    public void UpdateUI(Parameter param)
    {
        if (param != null && param.showLimit)
        {
            buildLimit.SetActive(true);
            normal.SetActive(false);
            needTime.text = param.needTimeString;
            remainTime.text = param.remainTimeString;
        }
        else
        {
            buildLimit.SetActive(false);
            normal.SetActive(true);

        }
        DrawBtn();
    }

    private void DrawBtn()
    {
        ShopStaticInfo shopInfo = ConfigManager.inst.DB_Shop.GetShopData(items[0]);
        ItemStaticInfo itemInfo = ConfigManager.inst.DB_Items.GetItem(shopInfo.Item_InternalId);
        // Effect and price scale with buyCount, which stays 1 here; the price label turns red when
        // it exceeds the player's currency and yellow otherwise.
        effectTimeLabel.text = FormatTimeDDHH((int)itemInfo.Value * buyCount);
        int costPrice = ItemBag.Instance.GetShopItemPrice(items[0]) * buyCount;
        goldCostLabel.text = costPrice.ToString();
        if (costPrice > PlayerData.inst.hostPlayer.Currency)
        {
            goldCostLabel.color = Color.red;
        }
        else
        {
            goldCostLabel.color = Color.yellow;
        }
    }

    public void OnBuyQueueBtnClick()
    {
        int costPrice = ItemBag.Instance.GetShopItemPrice(items[0]) * buyCount;
        // The price from DrawBtn is recomputed at click time; when it cannot be paid the click is
        // traced, the popup closes and the not-enough-gold tip appears instead of a purchase.
        if (costPrice > PlayerData.inst.hostPlayer.Currency)
        {
            OperationTrace.TraceClickGetMoreButton(name);
            OnCloseBtnClicked();
            Utils.ShowNotEnoughGoldTip();
            return;
        }
        ItemBag.Instance.BuyAndUseShopItem(items[0], null, null, buyCount);
        OnCloseBtnClicked();
    }

    public void OnToggleChange()
    {

    }

    /// <summary>
    /// Index of the first check sprite with alpha above 0, falling back to 0: alphas 0, 1, 1 give
    /// 1, and no visible sprite gives 0.
    /// </summary>
    int SelectedIndex
    {
        get
        {
            var idx = 0;
            for (int i = 0; i < checks.Length; i++)
            {
                if (checks[i].alpha > 0)
                {
                    idx = i;
                    break;
                }
            }
            return idx;
        }
    }

    public void OnCloseBtnClicked()
    {
        UI.UIManager.inst.ClosePopup(ID, null);
    }

    string FormatTimeDDHH(int time)
    {
        return Utils.XLAT("id_2_days") + " /";
    }
}
