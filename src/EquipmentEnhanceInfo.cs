/*
 * Shows one equipment item's enhancement details. Init loads the item's inventory record and
 * current-level property row, then rebuilds the gem item and the suit item. After that it draws
 * the item card, the current and next-level benefits, and the requirements for the next level. The
 * property row and inventory record fetched in Init are shared state read by the Draw methods, so
 * Init must run before them. Dispose releases the card, the benefit rows and the optional bottom
 * panel.
 */
using DB;
using System.Collections.Generic;
using UnityEngine;


public class EquipmentEnhanceInfo : MonoBehaviour
{
    public EnhanceEquipmentComponent enhanceEquipmentComponent;
    public EquipmentEnhanceBenefits benefitContent;
    public UICompnent.RequireComponent require;
    public bool showOwn = true;
    public EquipmentForgeBottom bottom;
    public UITable table;
    public UIScrollView scrollView;
    public Transform equipmentSuitItemContainer;
    public Transform equipmentGemItemContainer;

    /// <summary>
    /// Property row for the item's current enhance level. The Draw methods derive the next level's
    /// row from it.
    /// </summary>
    ConfigEquipmentPropertyInfo equipmentInfo;
    private bool showOwnMessage;
    private long enhanceLevel;
    private BagType _bagType;
    private InventoryItemData inventoryItemData;
    private List<EquipmentSuitItem> allEquipmentSuitItem = new List<EquipmentSuitItem>();
    private long _equipmentItemId;
    private readonly List<EquipmentGemItem> _allEquipmentGemItem = new List<EquipmentGemItem>();


    public void Init(BagType bagType, long equipmentItemID = 0)
    {
        _bagType = bagType;
        // Compared before the id is overwritten, so the scroll position resets only when a
        // different item is shown, not when the same item is refreshed after an enhance.
        bool changedData = _equipmentItemId != equipmentItemID;
        _equipmentItemId = equipmentItemID;
        // An id of 0 hides the whole panel.
        if (equipmentItemID != 0)
        {
            gameObject.SetActive(true);
            inventoryItemData = DBManager.inst.GetInventory(_bagType).GetMyItemByItemID(equipmentItemID);
            enhanceLevel = inventoryItemData.enhanced;
            equipmentInfo = ConfigManager.inst.GetEquipmentProperty(_bagType).GetDataByEquipIDAndEnhanceLevel(inventoryItemData.internalId, enhanceLevel);
            ConfigEquipmentScrollInfo scrollInfo = ConfigManager.inst.GetEquipmentScroll(_bagType).GetData(equipmentInfo.scrollID);
            UpdateEquipmentGem(bagType, inventoryItemData);
            UpdateEquipmentSuitBenefit(bagType, inventoryItemData);

            // The serialized showOwn flag is copied for each draw and passed to every requirement
            // element.
            showOwnMessage = showOwn;
            DrawEquipment();
            DrawBenefit();
            DrawRequire(showOwnMessage);

            // The table is repositioned after a 0.01 second delay, after the new child content has
            // been laid out. The null check covers a table that was not assigned.
            Utils.ExecuteInSecs(0.01f, () =>
            {
                if (table != null)
                {
                    table.Reposition();
                }
            });


            // The scroll view is looked up from the parents each time, which replaces any value
            // assigned in the inspector.
            scrollView = gameObject.GetComponentInParent<UIScrollView>();
            if (scrollView != null && changedData)
            {
                scrollView.ResetPosition();
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void Dispose()
    {
        enhanceEquipmentComponent.Dispose();
        benefitContent.Dispose();
        if (bottom != null)
        {
            bottom.Dispose();
        }
    }

    private void DrawEquipment()
    {
        enhanceEquipmentComponent.FeedData(new EquipmentComponentData(equipmentInfo.equipID, inventoryItemData.enhanced, _bagType, inventoryItemData.itemId));
    }

    private void DrawBenefit()
    {
        // The current benefits come from the row at the current level. The next level's benefits
        // stay null when no row exists at level + 1, which makes each benefit row show a single
        // value.
        Benefits currentBenefits = ConfigManager.inst.GetEquipmentProperty(_bagType).GetDataByEquipIDAndEnhanceLevel(equipmentInfo.equipID, equipmentInfo.enhanceLevel).benefits;
        Benefits nextBenefits = null;
        if (ConfigManager.inst.GetEquipmentProperty(_bagType).GetDataByEquipIDAndEnhanceLevel(equipmentInfo.equipID, equipmentInfo.enhanceLevel + 1) != null)
        {
            nextBenefits = ConfigManager.inst.GetEquipmentProperty(_bagType).GetDataByEquipIDAndEnhanceLevel(equipmentInfo.equipID, equipmentInfo.enhanceLevel + 1).benefits;
        }
        benefitContent.Init(currentBenefits, nextBenefits);
    }

    private void DrawRequire(bool showOwnMessage)
    {
        // At max level the requirement block is hidden. Otherwise it lists the costs of the next
        // level.
        if (EquipmentManager.Instance.IsEnhancedToMax(_bagType, inventoryItemData.itemId))
        {
            require.gameObject.SetActive(false);
        }
        else
        {
            ConfigEquipmentPropertyInfo tempInfo = ConfigManager.inst.GetEquipmentProperty(_bagType).GetDataByEquipIDAndEnhanceLevel(equipmentInfo.equipID, equipmentInfo.enhanceLevel + 1);

            require.gameObject.SetActive(true);
            List<RequireComponentData.RequireElement> requireContent = new List<RequireComponentData.RequireElement>();

            // Steel and scroll entries are added only when their amount is positive. Steel is
            // benefit-adjusted and rounded up, as in the dialog's cost calculation.
            if (tempInfo.steelValue > 0)
            {
                int craftingSteel = Mathf.CeilToInt(ConfigManager.inst.DB_BenefitCalc.GetFinalData(tempInfo.steelValue, "calc_crafting_steel_cost"));

                requireContent.Add(new RequireComponentData.RequireElement(RequireComponentData.Requirement.STEEL, craftingSteel, 0, showOwnMessage));
            }
            if (tempInfo.scrollValue > 0)
            {
                requireContent.Add(new RequireComponentData.RequireElement(RequireComponentData.Requirement.SCROLL, tempInfo.scrollValue, tempInfo.scrollID, showOwnMessage));
            }
            // Every material in the row is listed, whatever its amount.
            if (tempInfo.Materials != null)
            {
                List<Materials.MaterialElement> meterials = tempInfo.Materials.GetMaterials();
                for (int i = 0; i < meterials.Count; i++)
                {
                    requireContent.Add(new RequireComponentData.RequireElement(RequireComponentData.Requirement.ITEM, meterials[i].amount, meterials[i].internalID, showOwnMessage));
                }
            }
            require.FeedData(new RequireComponentData(_bagType, requireContent));
        }
    }

    private void ClearEquipmentSuitItem()
    {
        foreach (EquipmentSuitItem suitItem in allEquipmentSuitItem)
        {
            // Detaching first removes the item from the container at once, because Destroy only
            // takes effect at the end of the frame.
            suitItem.transform.parent = null;
            UnityEngine.Object.Destroy(suitItem.gameObject);
        }
        allEquipmentSuitItem.Clear();
    }

    private void UpdateEquipmentSuitBenefit(BagType bagType, DB.InventoryItemData inventoryData)
    {
        ClearEquipmentSuitItem();
        long itemInternalID = inventoryData.internalId;
        ConfigEquipmentMainInfo equipMainInfo = ConfigManager.inst.GetEquipmentMain(_bagType).GetData(itemInternalID);
        // A suit item is created only for equipment that belongs to a suit group other than 0.
        // Otherwise the container is left empty after clearing.
        if (equipMainInfo != null && equipMainInfo.suitGroup != 0)
        {
            const string equipmentSuitItemPath = "Prefab/UI/Common/EquipmentSuitItem";
            // The prefab asset is unloaded right after it is instantiated, since only the instance
            // is kept.
            GameObject gameObject = Instantiate(AssetManager.Instance.Load(equipmentSuitItemPath)) as GameObject;
            AssetManager.Instance.UnLoadAsset(equipmentSuitItemPath);
            gameObject.transform.SetParent(equipmentSuitItemContainer);
            gameObject.transform.localScale = Vector3.one;
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.SetActive(true);
            EquipmentSuitItem item = gameObject.GetComponent<EquipmentSuitItem>();
            item.SetData(PlayerData.inst.uid, _bagType, equipMainInfo.suitGroup, inventoryData);
            allEquipmentSuitItem.Add(item);
        }
    }

    private void ClearEquipmentGemItem()
    {
        foreach (EquipmentGemItem gemItem in _allEquipmentGemItem)
        {
            gemItem.transform.parent = null;
            Object.Destroy(gemItem.gameObject);
        }
        _allEquipmentGemItem.Clear();
    }

    private void UpdateEquipmentGem(BagType bagType, InventoryItemData inventoryItemData)
    {
        // Exactly one gem item is created on every Init, replacing the previous one.
        ClearEquipmentGemItem();
        const string equipmentSuitItemPath = "Prefab/UI/Common/EquipmentGemItem";
        GameObject gameObject = Instantiate(AssetManager.Instance.Load(equipmentSuitItemPath)) as GameObject;
        AssetManager.Instance.UnLoadAsset(equipmentSuitItemPath);
        gameObject.transform.SetParent(equipmentGemItemContainer);
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.SetActive(true);
        EquipmentGemItem item = gameObject.GetComponent<EquipmentGemItem>();
        item.SetData(inventoryItemData, true, scrollView);
        _allEquipmentGemItem.Add(item);
    }
}
