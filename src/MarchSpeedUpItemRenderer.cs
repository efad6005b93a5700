/*
 * Shows one march speed-up shop item and forwards button presses to the owning popup. The shop
 * item id is set on the component; Initialize resolves it to shop and item config, stores the
 * callback and draws. Both buttons call the same callback with the shop entry, passing false to
 * use an owned item and true to buy and use one.
 */
using System;
using UnityEngine;

public class MarchSpeedUpItemRenderer : MonoBehaviour
{

    public UILabel m_ItemName;
    public UILabel m_ItemDesc;
    public UILabel m_ItemOwned;
    public UILabel m_ItemPrice;
    public UITexture m_ItemIcon;
    public UIButton m_BuyButton;
    public GameObject m_FreePanel;
    public GameObject m_GoldPanel;

    public string m_ShopItemID;

    ShopStaticInfo m_ShopItem;
    ItemStaticInfo m_ItemInfo;

    System.Action<ShopStaticInfo, bool> m_Callback;
    
    public void Initialize(System.Action<ShopStaticInfo, bool> callback)
    {
        m_Callback = callback;
        m_ShopItem = ConfigManager.inst.DB_Shop.GetShopData(m_ShopItemID);
        m_ItemInfo = ConfigManager.inst.DB_Items.GetItem(m_ShopItem.Item_InternalId);
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (m_ItemInfo != null)
        {
            m_ItemName.text = m_ItemInfo.LocName;
            m_ItemDesc.text = m_ItemInfo.LocDescription;
            BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_ItemInfo.ImagePath, null, true, false, string.Empty);
            // The free panel shows while the player owns at least one. At zero the gold panel with
            // the price shows instead, and the price turns red when the player's gold is below it.
            long price = ItemBag.Instance.GetShopItemPrice(m_ShopItem.internalId);
            m_ItemPrice.text = Utils.FormatThousands(price.ToString());
            long owned = ItemBag.Instance.GetItemCountByShopID(m_ShopItem.ID);
            m_ItemOwned.text = Utils.FormatThousands(owned.ToString());
            m_FreePanel.SetActive(owned > 0);
            m_GoldPanel.SetActive(owned == 0);
            long playerGold = PlayerData.inst.userData.currency.gold;
            if (playerGold >= price)
            {
                m_ItemPrice.color = Color.white;
            }
            else {
                m_ItemPrice.color = Color.red;
            }
        }
    }

    public void OnUse()
    {
        if (m_Callback != null)
        {
            m_Callback(m_ShopItem, false);
        }
    }

    public void OnBuyAndUse()
    {
        if (m_Callback != null)
        {
            m_Callback(m_ShopItem, true);
        }   
    }
}
