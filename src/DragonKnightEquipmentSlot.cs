/*
 * Shows one equipment slot of a dragon knight. Each slot has a fixed equipment type from the
 * inspector. SetData looks through the given list for the first item of that type and draws its
 * icon, quality and category. It also keeps the ids that the pressed-tip display needs. Click,
 * press and release then show an immediate tip, show a delayed tip, or stop the tip.
 */
using System.Collections.Generic;
using UnityEngine;
using DB;

public class DragonKnightEquipmentSlot : MonoBehaviour
{
    [SerializeField]
    private GameObject m_Equipped;
    [SerializeField]
    private GameObject m_Unequipped;
    [SerializeField]
    private UITexture m_ItemIcon;
    [SerializeField]
    private UITexture m_ItemQuality;
    [SerializeField]
    private UITexture m_ItemCategory;
    [SerializeField]
    private HeroItemType m_EquipmentType;
    [SerializeField]
    private Transform m_Border;

    private DragonKnightData m_DKData;
    private long _itemId;
    private long _equipmentId;
    private long _userId;

    private InventoryItemData _inventoryItem;

    public void SetData(DragonKnightData dkData, List<InventoryItemData> equippedItemList)
    {
        m_DKData = dkData;
        // Every slot receives the whole equipped list and keeps only the entry whose equipment
        // type matches its own m_EquipmentType.
        _inventoryItem = GetEquippedItemByType(equippedItemList, (int)m_EquipmentType);
        // When nothing matches, the slot's visuals and stored ids are left exactly as they were.
        if (_inventoryItem != null)
        {
            bool equipped = _inventoryItem.isEquipped;
            _itemId = _inventoryItem.equipment.itemID;
            _equipmentId = _inventoryItem.itemId;
            _userId = m_DKData.UserId;

            // Exactly one of the two state objects is active, chosen by the item's isEquipped
            // flag.
            m_Equipped.SetActive(equipped);
            m_Unequipped.SetActive(!equipped);    
            BuilderFactory.Instance.HandyBuild(m_ItemIcon, _inventoryItem.equipment.ImagePath, null, true, true, string.Empty);
            BuilderFactory.Instance.HandyBuild(m_ItemQuality, _inventoryItem.equipment.QualityImagePath, null, true, true, string.Empty);
            BuilderFactory.Instance.HandyBuild(m_ItemCategory, ConfigEquipmentMainInfo.GetCategoryPath(m_EquipmentType, BagType.DragonKnight), null, true, true, string.Empty);
        }
    }

    /// <summary>
    /// A linear scan that returns the first match. It returns null when the list is empty or no
    /// type matches.
    /// </summary>
    static InventoryItemData GetEquippedItemByType(List<InventoryItemData> inventoryItemDataList, int type)
    {
        for (int i = 0; i < inventoryItemDataList.Count; i++)
        {
            InventoryItemData item = inventoryItemDataList[i];
            if (item.equipment.type == type)
            {
                return item;
            }
        }
        return null;
    }

    public void OnItemClick()
    {
        // Shows the tip at once, anchored at m_Border. _inventoryItem is null if SetData has found
        // no matching item.
        Utils.ShowItemTip(_inventoryItem, m_Border);
    }

    public void OnItemPress()
    {
        // Starts a delayed tip built from the ids saved in SetData. OnItemRelese stops it.
        Utils.DelayShowTip(_itemId, m_Border, _equipmentId, _userId);
    }

    public void OnItemRelese()
    {
        Utils.StopShowItemTip();
    }
}
