/*
 * Panel that shows one equipment piece in detail: its icon, its benefits at the current enhance
 * level, a gem socket row and, when the equipment has a suit group, a suit row. Init stores the
 * bag type, the equipment config id and the inventory item id, rebuilds the gem and suit rows from
 * prefabs, then redraws. The draw methods read the fields Init sets, so Init must run first. Each
 * Init destroys the previous rows and creates new ones, and the table is repositioned at the end
 * of the frame.
 */
using DB;
using System.Collections.Generic;
using UnityEngine;

public class EquipmentInfo : MonoBehaviour
{
    public const string SUIT_ITEM_PATH = "Prefab/UI/Common/EquipmentSuitItem";
    public const string SUIT_GEM_PATH = "Prefab/UI/Common/EquipmentGemItem";

    public EquipmentComponent equipComponent;
    public EquipmentBenefits benefitContent;
    public UITable table;
    public Transform equipmentSuitItemContainer;
    public Transform equipmentGemItemContainer;

    private long equipmentID;
    private long itemID;
    private BagType bagType;
    private List<EquipmentSuitItem> allEquipmentSuitItem = new List<EquipmentSuitItem>();
    private List<EquipmentGemItem> _allEquipmentGemItem = new List<EquipmentGemItem>();
    
    public void Init(BagType bagType, long equipmentID, long itemID)
    {
        // Compared before the field is overwritten, so the scroll view jumps back to its start
        // only when a different item is shown, not when the same item is refreshed.
        bool equipmentChanged = this.itemID != itemID;
        this.bagType = bagType;
        this.equipmentID = equipmentID;
        this.itemID = itemID;

        // UpdateEquipmentGem reads the bagType field rather than a parameter, so it must come
        // after the assignment above.
        UpdateEquipmentGem(equipmentID, itemID);
        var inventory = DBManager.inst.GetInventory(bagType);
        InventoryItemData item = inventory.GetMyItemByItemID(itemID);
        this.UpdateEquipmentSuitBenefit(bagType, equipmentID, item);
        DrawEquipment();
        DrawBenefit();
        // Deferred to the end of the frame so the reposition runs after the rows added in this
        // call and the removal of the old ones.
        Utils.ExecuteAtTheEndOfFrame(() =>
        {
            table.Reposition();
            if (equipmentChanged)
            {
                table.GetComponentInParent<UIScrollView>().ResetPosition();
            }
        });
    }

    public void Dispose()
    {
        equipComponent.Dispose();
        benefitContent.Dispose();
    }

    private void DrawEquipment()
    {
        var inventory = DBManager.inst.GetInventory(bagType);
        InventoryItemData item = inventory.GetMyItemByItemID(itemID);
        equipComponent.FeedData(new EquipmentComponentData(equipmentID, item.enhanced, bagType, item.itemId));
    }

    private void DrawBenefit()
    {
        var inventory = DBManager.inst.GetInventory(bagType);
        InventoryItemData item = inventory.GetMyItemByItemID(itemID);
        // Benefits are read from the equipment property config for this bag type at the item's
        // enhance level, e.g. equipment 1001 enhanced to 3 reads the row for (1001, 3).
        Benefits benefit = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(equipmentID, item.enhanced).benefits;
        benefitContent.Init(benefit);
    }

    private void ClearEquipmentSuitItem()
    {
        foreach (var item in allEquipmentSuitItem)
        {
            // Detached first because Unity's Destroy only takes effect at the end of the frame;
            // without this the old row would still be a child when the table repositions.
            item.transform.parent = null;
            Destroy(item.gameObject);
        }
        allEquipmentSuitItem.Clear();
    }

    private void UpdateEquipmentSuitBenefit(BagType bagType,long equipmentId, InventoryItemData inventoryItemData)
    {
        ClearEquipmentSuitItem();

        ConfigEquipmentMainInfo equipmentConfigInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipmentId);
        // A suitGroup of 0, or a missing config, creates no suit row, so the container stays empty
        // after the clear above.
        if (equipmentConfigInfo != null && equipmentConfigInfo.suitGroup != 0)
        {
            GameObject suitItemTemplete = GameObject.Instantiate(AssetManager.Instance.Load(SUIT_ITEM_PATH)) as GameObject;
            // The loaded asset is released right after instantiating; only the instance made from
            // it is kept.
            AssetManager.Instance.UnLoadAsset(SUIT_ITEM_PATH, null);
            suitItemTemplete.transform.SetParent(equipmentSuitItemContainer, true);
            suitItemTemplete.transform.localScale = Vector3.one;
            suitItemTemplete.transform.localPosition = Vector3.zero;
            suitItemTemplete.SetActive(true);
            EquipmentSuitItem sitItem = suitItemTemplete.GetComponent<EquipmentSuitItem>();
            sitItem.SetData(PlayerData.inst.uid, bagType, equipmentConfigInfo.suitGroup, inventoryItemData);
            allEquipmentSuitItem.Add(sitItem);
        }
    }

    private void ClearEquipmentGemItem()
    {
        foreach (var equipmentGemItem in _allEquipmentGemItem)
        {
            equipmentGemItem.transform.parent = null;
            Destroy(equipmentGemItem.gameObject);
        }
        _allEquipmentGemItem.Clear();
    }

    private void UpdateEquipmentGem(long equipmentInternalId, long itemId)
    {
        ClearEquipmentGemItem();
        GameObject gemItemTemplete = GameObject.Instantiate(AssetManager.Instance.Load(SUIT_GEM_PATH)) as GameObject;
        AssetManager.Instance.UnLoadAsset(SUIT_GEM_PATH, null);
        gemItemTemplete.transform.SetParent(equipmentGemItemContainer, true);
        gemItemTemplete.transform.localScale = Vector3.one;
        gemItemTemplete.transform.localPosition = Vector3.zero;
        gemItemTemplete.SetActive(true);
        EquipmentGemItem gemItem = gemItemTemplete.GetComponent<EquipmentGemItem>();
        var inventory = DBManager.inst.GetInventory(bagType);
        // If the player's inventory holds this item, the gem row is built from that inventory
        // record. Otherwise it falls back to the bag type and the equipment config id.
        var data = inventory.GetByItemID(PlayerData.inst.uid, itemId);
        if (data != null)
        {
            gemItem.SetData(data, true);
        }
        else
        {
            gemItem.SetData(bagType, equipmentInternalId);
        }
        _allEquipmentGemItem.Add(gemItem);
    }
}
