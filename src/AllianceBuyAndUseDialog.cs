/*
 * Shows one alliance shop entry with its icon, localized name and description, and how many the
 * player owns, and lets the player buy one or use one. Show stores the entry and refreshes. While
 * the object is enabled, every item-database update or removal refreshes it again, so the owned
 * count and the Use button follow purchases and uses.
 */
using System;

using I2.Loc;
using UnityEngine;


/** 
 *  @class  AllianceBuyAndUseDialog
 */
public class AllianceBuyAndUseDialog : MonoBehaviour
{
    public UILabel m_ItemName;
    public UILabel m_Description;
    public UILabel m_Loyalty;
    public UILabel m_OwnCount;

    public UITexture m_Icon;
    public Texture2D m_MissingIcon;

    public UIButton m_UseButton;

    Color32 GOLD_COLOR = new Color32(246, 203, 1, 255);


    private ShopStaticInfo info;

    void OnEnable()
    {
        // Any item id triggers a refresh, not just this entry's item. OnDisable removes the
        // handlers, so a hidden dialog does no work.
        DB.DBManager.inst.DB_Item.onDataUpdated += OnConsumableCountChanged;
        DB.DBManager.inst.DB_Item.onDataRemoved += OnConsumableCountChanged;
    }

    void OnDisable()
    {
        DB.DBManager.inst.DB_Item.onDataUpdated -= OnConsumableCountChanged;
        DB.DBManager.inst.DB_Item.onDataRemoved -= OnConsumableCountChanged;
    }

    void OnConsumableCountChanged(long itemId)
    {
        UpdateNewUI();
    }

    public void Show(ShopStaticInfo info)
    {
        gameObject.SetActive(true);
        this.info = info;

        UpdateNewUI();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnClose()
    {
        Hide();
    }

    public void OnBuy()
    {
        var user = DB.DBManager.inst.DB_User.Get(PlayerData.inst.uid);

        // The purchase goes through only when ItemBag allows it for this entry, and always buys
        // one unit.
        if (ItemBag.Instance.CheckCanBuyShopItem(info.ID, true))
        {
            ItemBag.Instance.BuyAllianceGift(info.ID, 1);
        }
    }

    public void OnUse()
    {
        ItemBag.Instance.UseItem(info.Item_InternalId, 1, null);
    }

    void UpdateNewUI()
    {
        var item = ConfigManager.inst.DB_Items.GetItem(info.Item_InternalId);

        BuilderFactory.Instance.HandyBuild(m_Icon, string.Format("Texture/ItemIcons/ui_{0}", item.ID), null, true);

        m_ItemName.text = ScriptLocalization.Get(item.Loc_Name_Id, true);
        m_Description.text = ScriptLocalization.Get(item.Loc_Description_Id, true);

        uint rgbGold = Utils.GetRGBFromColor32(GOLD_COLOR);

        long ownstorecount = ItemBag.Instance.GetShopStaticQuanlity(info.ID);
        // The count is wrapped in NGUI color markup, [hex]text[-], so only the number shows in
        // gold.
        m_OwnCount.text = String.Format("Own: [{0}]{1}[-]", rgbGold.ToString("X2"), ownstorecount);


        // Use needs at least one owned and the entry marked usable from the store; otherwise the
        // button is disabled.
        if (ownstorecount > 0 && ItemBag.CanShopItemBeUsedInStore(info))
        {
            m_UseButton.isEnabled = true;
        }
        else
        {
            m_UseButton.isEnabled = false;
        }
    }
}
