/*
 * One hero equipment slot in a profile view. SetData looks up the item of this slot's type that
 * the given user has equipped in the hero inventory, then loads the category icon and either the
 * item icon with its quality frame or the empty state. Press shows a delayed tip anchored on the
 * border, release stops it, and click shows it at once; all three act only for a held item with a
 * positive itemID.
 */
using DB;
using UI;
using UnityEngine;

public class PlayerProfileDetailEquipmentSlot : MonoBehaviour
{
    [SerializeField] private GameObject m_Equipped;
    [SerializeField] private GameObject m_Unequipped;
    [SerializeField] private UITexture m_ItemIcon;
    [SerializeField] private UITexture m_ItemQuality;
    [SerializeField] private UITexture m_ItemCategory;
    /// <summary>
    /// Set in the inspector; its integer value selects both the inventory lookup and the category
    /// icon file.
    /// </summary>
    [SerializeField] private HeroItemType m_EquipmentType;
    [SerializeField] private Transform m_Border;

    private UserData m_UserData;
    /// <summary>
    /// Null when nothing of this type is equipped; UpdateSlot then shows the unequipped state.
    /// </summary>
    private InventoryItemData m_ItemData;

    public void SetData(UserData userData)
    {
        m_UserData = userData;
        m_ItemData = DBManager.inst.GetInventory(BagType.Hero).GetEquippedItemByType(m_UserData.uid, (int)m_EquipmentType);
        UpdateCategory();
        UpdateSlot();
    }

    public void OnPressHandler()
    {
        // An itemID of 0 or less counts as no item, so no tip appears.
        if (m_ItemData != null && m_ItemData.equipment.itemID > 0)
        {
            Utils.DelayShowTip(m_ItemData.equipment.itemID, m_Border, m_ItemData.itemId, m_ItemData.uid, Constant.InventoryType.HERO_EQUIP);
        }
    }

    public void OnReleaseHandler()
    {
        Utils.StopShowItemTip();
    }

    public void OnClicked()
    {
        if (m_ItemData != null && m_ItemData.equipment.itemID > 0)
        {
            Utils.ShowItemTip(m_ItemData.equipment.itemID, m_Border, m_ItemData.itemId, m_ItemData.uid, Constant.InventoryType.HERO_EQUIP);
        }
    }

    private void UpdateCategory()
    {
        // Example: type value 2 gives "Texture/Equipment/icon_equipment_2".
        string path = "Texture/Equipment/icon_equipment_" + (int) m_EquipmentType;
        BuilderFactory.Instance.HandyBuild(m_ItemCategory, path, null, true, false);
    }

    private void UpdateSlot()
    {
        if (m_ItemData != null)
        {
            BuilderFactory.Instance.HandyBuild(m_ItemIcon, m_ItemData.equipment.ImagePath, null, true, false);
            BuilderFactory.Instance.HandyBuild(m_ItemQuality, m_ItemData.equipment.QualityImagePath, null, true, false);
            m_Equipped.SetActive(true);
            m_Unequipped.SetActive(false);
        }
        else
        {
            m_Equipped.SetActive(false);
            m_Unequipped.SetActive(true);
        }
    }
}
