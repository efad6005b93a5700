/*
 * Shows one alliance-fund store entry from an AllianceShopInfo and gates its purchase. UpdateUI
 * draws the icon, name, background, price and level requirement. It colours the price by whether
 * the alliance fund covers it, and swaps the price panel for a lock panel when the alliance level
 * is too low. OnItemClick checks alliance level, then fund, then the player's store permission,
 * and toasts the first failure; otherwise it opens the fund purchase dialog. SetData must run
 * before UpdateUI or the tooltip handlers, since they read the stored shop info and item id.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UI;

public class AllianceStoreFundItem : MonoBehaviour
{
    public UITexture m_ItemIcon;
    public UILabel m_ItemPrice;
    public UILabel m_ItemName;
    public UILabel m_LevelLimit;
    public GameObject m_PricePanel;
    public GameObject m_LockPanel;
    public Transform m_border;
    public UITexture m_backgroud;
    private long _itemId;
    private AllianceShopInfo m_ShopInfo;

    public void SetData(AllianceShopInfo shopInfo)
    {
        m_ShopInfo = shopInfo;
        UpdateUI();
    }

    public AllianceShopInfo ShopInfo
    {
        get
        {
            return m_ShopInfo;
        }
    }

    public void UpdateUI()
    {
        BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_ShopInfo.ImageIconPath, null);			
        // A locked item's icon is tinted blue, and white restores its normal colour.
        m_ItemIcon.color = Locked() ? Color.blue : Color.white;
        _itemId = m_ShopInfo.ItemId;
        Utils.SetItemName(m_ItemName, m_ShopInfo.ItemId);
        Utils.SetItemBackground(m_backgroud, m_ShopInfo.ItemId);
        m_ItemPrice.text = Utils.FormatThousands(m_ShopInfo.FundPrice.ToString());
        // An affordable price is drawn in gold (F4CA01) and an unaffordable one in red.
        m_ItemPrice.color = CanBuy() ? new Color(0xF4 / 255f, 0xCA / 255f, 0x01 / 255f) : Color.red;
        Dictionary<string, string> para = new Dictionary<string, string>();
        para["num"] = m_ShopInfo.AllianceLevel.ToString();
        m_LevelLimit.text = ScriptLocalization.GetWithPara("item_alliance_store_requirement_description", para, true);
        m_PricePanel.SetActive(!Locked());
        m_LockPanel.SetActive(Locked());
    }
    public void OnClickHandler()
    {
        Utils.ShowItemTip(_itemId, m_border,0,0);
    }
    public void OnReleaseHandler()
    {
        Utils.StopShowItemTip();
    }
    public void OnPressHandler()
    {
        // Pressing starts a delayed tooltip on the border transform, and releasing stops it.
        Utils.DelayShowTip(_itemId, m_border,  0, 0);
    }


    public void OnItemClick()
    {
        if (Locked())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_level"));
        }
        else if (!CanBuy())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_funds"));
        }
        else if (!SufficientPermission())
        {
            UIManager.inst.toast.Show(Utils.XLAT("toast_alliance_store_insufficient_permission"));
        }
        else
        {
            AllianceFundBuyDialog.Parameter parameter = new AllianceFundBuyDialog.Parameter();
            parameter.allianceShopInfo = m_ShopInfo;
            UIManager.inst.OpenPopup("AllianceFundBuyDialog", parameter);
        }
    }

    private bool CanBuy()
    {
        // An equal fund counts as enough: a price of 1000 with a fund of 1000 can buy.
        return m_ShopInfo.FundPrice <= PlayerData.inst.allianceData.allianceFund;
    }

    private bool Locked()
    {
        // Example: an item requiring level 5 is locked at alliance level 4 and unlocked at level
        // 5.
        return m_ShopInfo.AllianceLevel > PlayerData.inst.allianceData.allianceLevel;
    }

    private bool SufficientPermission()
    {
        // Missing alliance data, or a player absent from the member list, means no permission.
        if (PlayerData.inst.allianceData == null)
        {
            return false;
        }
        DB.AllianceMemberData member = PlayerData.inst.allianceData.members.Get(PlayerData.inst.uid);
        return member != null && member.HasAllianceStoreAccess();
    }
}
