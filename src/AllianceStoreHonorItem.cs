/*
 * Shows one honor-store stock entry and gates its purchase. The AllianceStoreData supplies the
 * quantity, and its dataKey.itemId is looked up as the shop config's internal id to get the icon,
 * name and honor price. The price turns red when the player's honor is below it. A click opens the
 * honor purchase dialog with both records, or toasts that honor is insufficient.
 */
using UnityEngine;
using UI;

public class AllianceStoreHonorItem : MonoBehaviour
{
    public UITexture m_ItemIcon;
    public UILabel m_ItemPrice;
    public UILabel m_ItemName;
    public UILabel m_ItemQuantity;
    public Transform m_border;
    public UITexture m_backgroud;
    public long _itemId;
    private DB.AllianceStoreData m_StoreData;
    private AllianceShopInfo m_ShopInfo;

    public void SetData(DB.AllianceStoreData allianceStoreData)
    {
        m_StoreData = allianceStoreData;
        // dataKey.itemId is used as the shop entry's internal id. The shop entry's ItemId is the
        // item used for the name, background and tooltip.
        m_ShopInfo = ConfigManager.inst.DB_AllianceShop.GetByInternalId(allianceStoreData.dataKey.itemId);
        UpdateUI();
    }

    public void UpdateUI()
    {
        BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_ShopInfo.ImageIconPath, null);
        Utils.SetItemName(m_ItemName, m_ShopInfo.ItemId);
        Utils.SetItemBackground(m_backgroud, m_ShopInfo.ItemId);
        m_ItemPrice.text = Utils.FormatThousands(m_ShopInfo.HonorPrice.ToString());
        m_ItemPrice.color = CanBuy() ? new Color(0xF4 / 255f, 0xCA / 255f, 0x01 / 255f) : Color.red;
        m_ItemQuantity.text = Utils.FormatThousands(m_StoreData.quantity.ToString());
        _itemId = m_ShopInfo.ItemId;
    }
    public void OnClickHandler()
    {
        Utils.ShowItemTip(_itemId, m_border, 0, 0);
    }
    public void OnReleaseHandler()
    {
        Utils.StopShowItemTip();
    }
    public void OnPressHandler()
    {
        Utils.DelayShowTip(_itemId, m_border, 0, 0);
    }

    public void OnItemClick()
    {
        if (CanBuy())
        {
            AllianceHonorBuyDialog.Parameter parameter = new AllianceHonorBuyDialog.Parameter();
            parameter.allianceShopInfo = m_ShopInfo;
            // The dialog receives both the config entry and the live stock record.
            parameter.allianceStoreData = m_StoreData;
            UIManager.inst.OpenPopup("AllianceHonorBuyDialog", parameter);
        }
        else
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_honor"));
        }
    }

    private bool CanBuy()
    {
        // Equal honor counts as enough: a price of 500 with 500 honor can buy.
        return m_ShopInfo.HonorPrice <= PlayerData.inst.userData.currency.honor;
    }
}
