/*
 * Shows the bag's equipment that is not listed for sale as a selectable grid, with a detail panel
 * and equip, remove and replace buttons for the selected piece. Init is the single rebuild path.
 * It is called on first show, after each successful equip, unequip or replace, and whenever the
 * bag's inventory reports a change or removal. The selection is kept across rebuilds in
 * currentSelectItemID, and OnSelectedHandler and ConfigBtns read the shared current render. Button
 * actions go to EquipmentManager, and the refreshed inventory then drives the next rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using DB;
using static Benefits;
using UI;

public class EquipmentContent : MonoBehaviour
{
    public GameObject template;
    public UIGrid grid;
    public UIScrollView scrollView;
    public EquipmentInfo info;
    public GameObject empty;
    public GameObject btns;
    public UIButton equipBtn;
    public UIButton removeBtn;
    public UIButton replaceBtn;


    /// <summary>
    /// Item ID of the selected piece, kept across Init calls so a rebuild can reselect the same
    /// item; it is replaced by the first item's ID when the remembered one is no longer in the
    /// list.
    /// </summary>
    private long currentSelectItemID = 0;

    /// <summary>
    /// Render of the selected cell; null only between the start of Init and the point a selection
    /// is made, or when the bag is empty.
    /// </summary>
    private EquipmentRender current;
    private List<EquipmentRender> contentList;
    /// <summary>
    /// Item IDs shown in the grid, in the order produced by Sort; rebuilt on every Init.
    /// </summary>
    private List<long> infos;
    private BagType bagType = BagType.Hero;

    #region public

    /// <summary>
    /// The default -1 means "keep the previous selection", which is how the inventory-change and
    /// button callbacks refresh without losing the highlighted item.
    /// </summary>
    public void Init(BagType bagType, long currentSelectEquipmentID = -1)
    {
        current = null;
        this.bagType = bagType;
        ClearGrid();
        if (currentSelectEquipmentID != -1)
            currentSelectItemID = currentSelectEquipmentID;
        infos = new List<long>();
        List<InventoryItemData> itemList = DBManager.inst.GetInventory(bagType).GetMyItemList();
        // Only items not in sale are collected here, so equipment listed on the market never
        // appears in this grid.
        for (int i = 0; i < itemList.Count; i++)
        {
            //不在市场中的装备
            if (!itemList[i].InSale)
            {
                infos.Add(itemList[i].itemId);
            } 
        }
        // Sorting happens on IDs before any cell is created, so the cell order follows the
        // comparator in Sort.
        Sort(infos);
        contentList = new List<EquipmentRender>();

        for (int i = 0; i < infos.Count; i++)
        {
            //初始化格子
            GameObject go = NGUITools.AddChild(grid.gameObject, template);
            go.SetActive(true);
            EquipmentRender render = go.GetComponent<EquipmentRender>();
            render.OnSelectedHandler = OnSelectedHandler;
            contentList.Add(render);

            // The item is looked up again by ID to get its internal config ID and enhancement
            // level for the cell data.
            InventoryItemData inventory = DBManager.inst.GetInventory(this.bagType).GetMyItemByItemID(infos[i]);
            render.FeedData(new EquipmentComponentData(inventory.internalId, inventory.enhanced, this.bagType, inventory.itemId));

            // If the remembered item is still present, its cell becomes current; otherwise current
            // stays null and the fallback below picks the first cell.
            if (inventory.itemId == currentSelectItemID)  
            {
                current = render;
                current.Select = true;
            }
        }
        if (contentList.Count > 0)
        {
            if (current == null)
            {
                // Fallback for a first open or a vanished selection: the first sorted item is
                // selected and remembered.
                current = contentList[0];
                current.Select = true;
                currentSelectItemID = current.componentData.itemId;
            }
            info.gameObject.SetActive(true);
            // The detail panel is only shown and filled when there is at least one item; with an
            // empty bag it and the buttons are hidden and the empty marker is shown.
            info.Init(current.componentData.bagType,current.componentData.equipmentInfo.internalId,current.componentData.itemId);
            btns.SetActive(true);
        }
        else
        {
            info.gameObject.SetActive(false);
            btns.SetActive(false);
        }
        grid.repositionNow = true;
        empty.SetActive(contentList.Count == 0);

        // ConfigBtns dereferences current, so it runs only when a selection exists.
        if (current != null)
            ConfigBtns();

        // Clearing before adding keeps one click handler per button even though Init runs many
        // times.
        removeBtn.onClick.Clear();
        removeBtn.onClick.Add(new EventDelegate(OnRemoveBtnClick));

        equipBtn.onClick.Clear();
        equipBtn.onClick.Add(new EventDelegate(OnEquipBtnClick));

        replaceBtn.onClick.Clear();
        replaceBtn.onClick.Add(new EventDelegate(OnReplaceBtnClick));

        // Unsubscribing first prevents the same handler from being attached twice on repeated Init
        // calls, which would rebuild the grid twice per event.
        DBManager.inst.GetInventory(bagType).onDataRemoved -= OnInventoryChanged;
        DBManager.inst.GetInventory(bagType).onDataRemoved += OnInventoryChanged;

        DBManager.inst.GetInventory(bagType).onDataChanged -= OnInventoryChanged;
        DBManager.inst.GetInventory(bagType).onDataChanged += OnInventoryChanged;
    }

    /// <summary>
    /// Any removal or change in the bag rebuilds the whole grid; the event's IDs are ignored and
    /// the selection survives through currentSelectItemID.
    /// </summary>
    void OnInventoryChanged(long uid, long itemId)
    {
        Init(bagType);
    }

    /// <summary>
    /// Detaches the inventory handlers attached in Init and releases the detail panel.
    /// </summary>
    public void Dispose()
    {
        DBManager.inst.GetInventory(bagType).onDataRemoved -= OnInventoryChanged;
        DBManager.inst.GetInventory(bagType).onDataChanged -= OnInventoryChanged;
        info.Dispose();
    }

    /// <summary>
    /// Relies on current being set, so it needs a non-empty list.
    /// </summary>
    public void OnDecomposeBtnClick()
    {
        UIManager.inst.OpenPopup("Equipment/EquipmentDecomposePopup", new EquipmentDecomposePopup.Parameter() { bagType = bagType,
            equipmentMainInfo= current.componentData.equipmentInfo,
            itemID= current.componentData.itemId
        });
    }

    public void OnRemoveBtnClick()
    {
		List<BenefitValuePair> allAddedBenifit , allRemovedBenefit;
		ConfigEquipmentSuitEnhanceInfo addEquipmentSuitEnhance;
		ConfigEquipmentSuitEnhanceInfo delEquipmentSuitEnhance;

		InventoryItemData unEquipData = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(current.componentData.itemId);
		// The item being removed is passed as the outgoing piece with no incoming one. Benefit
		// changes are computed before the request is sent, while the item is still equipped.
		Utils.GetEquipmentBenefitChangedInfo(bagType, null, unEquipData,
			out allRemovedBenefit, out allAddedBenifit, out addEquipmentSuitEnhance, out delEquipmentSuitEnhance);
		
        EquipmentManager.Instance.UnEquip(bagType, unEquipData.itemId,(ret,data)=>
            {
                if (ret)
                {
                    // On success the grid is rebuilt, so the buttons switch to the new equip
                    // state.
                    Init(this.bagType);
                    
					// The suit benefit tip appears only when some benefit or suit enhancement was
					// added or removed.
					if(allAddedBenifit.Count > 0 || allRemovedBenefit.Count > 0 || addEquipmentSuitEnhance != null || delEquipmentSuitEnhance != null)
					{
						UIManager.inst.ShowEquipmentSuitBenefitChangeTip(allAddedBenifit, allRemovedBenefit, addEquipmentSuitEnhance, delEquipmentSuitEnhance);
					}
				}

            });
    }
    
    public void OnEquipBtnClick()
    {
        List<BenefitValuePair> allAddedBenifit, allRemovedBenefit;
		ConfigEquipmentSuitEnhanceInfo addEquipmentSuitEnhance;
		ConfigEquipmentSuitEnhanceInfo delEquipmentSuitEnhance;

		InventoryItemData equipData = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(current.componentData.itemId);
		// The selected item is the incoming piece with no outgoing one, because Equip is offered
		// only when the slot reads 0.
		Utils.GetEquipmentBenefitChangedInfo(bagType, equipData, null,
			out allRemovedBenefit, out allAddedBenifit, out addEquipmentSuitEnhance, out delEquipmentSuitEnhance);

        EquipmentManager.Instance.Equip(bagType, equipData.itemId, (ret, data) =>
            {
                if (ret)
                {
                    Init(this.bagType);

					if (allAddedBenifit.Count > 0 || allRemovedBenefit.Count > 0 || addEquipmentSuitEnhance != null || delEquipmentSuitEnhance != null)
					{
						UIManager.inst.ShowEquipmentSuitBenefitChangeTip(allAddedBenifit, allRemovedBenefit, addEquipmentSuitEnhance, delEquipmentSuitEnhance);
					}
				}

            });
    }
    
    public void OnReplaceBtnClick()
    {
      
		List<BenefitValuePair> allAddedBenifit , allRemovedBenefit;
		ConfigEquipmentSuitEnhanceInfo addEquipmentSuitEnhance;
		ConfigEquipmentSuitEnhanceInfo delEquipmentSuitEnhance;

		// The item currently in the same slot type as the selection; ConfigBtns shows Replace only
		// when this is above 0.
		long oldEquipID = GetEquippedItemID(bagType,current.componentData.equipmentInfo.type);

		InventoryItemData newEquipData = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(current.componentData.itemId);
		InventoryItemData oldEquipData = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(oldEquipID);

		// The new item is passed as incoming and the slot's current item as outgoing, so the tip
		// reflects the swap.
		Utils.GetEquipmentBenefitChangedInfo(bagType, newEquipData, oldEquipData,
			out allRemovedBenefit, out allAddedBenifit, out addEquipmentSuitEnhance, out delEquipmentSuitEnhance);


		EquipmentManager.Instance.ReplaceEquipment(bagType, oldEquipID, newEquipData.itemId, (ret,data) =>
            {
                if (ret)
                {
                    Init(this.bagType);
					if (allAddedBenifit.Count > 0 || allRemovedBenefit.Count > 0 || addEquipmentSuitEnhance != null || delEquipmentSuitEnhance != null)
					{
						UIManager.inst.ShowEquipmentSuitBenefitChangeTip(allAddedBenifit, allRemovedBenefit, addEquipmentSuitEnhance, delEquipmentSuitEnhance);
					}
				}
            });
    }

    #endregion
    #region private
    /// <summary>
    /// Full 64-bit slot ID; 0 means the slot is empty.
    /// </summary>
    long GetEquippedItemID(BagType bagType, int equipType)
    {
        // Dragon knight bags return 0 when no dragon knight data exists, and bag types other than
        // DragonKnight and Hero also return 0, so both read as an empty slot.
        if (bagType == BagType.DragonKnight)
        {
            if (PlayerData.inst.dragonKnightData != null)
                return PlayerData.inst.dragonKnightData.equipments.GetSlotEquipID(equipType);
            return 0;
        }
        else if (bagType == BagType.Hero)
        {
            return PlayerData.inst.heroData.equipments.GetSlotEquipID(equipType);
        }
        return 0;
    }

    /// <summary>
    /// Tapping the already selected cell changes nothing; a different cell moves the highlight,
    /// refreshes the detail panel and the buttons.
    /// </summary>
    void OnSelectedHandler(EquipmentRender selected)
    {
        if (current != null && current.componentData.itemId != selected.componentData.itemId)
        {
            currentSelectItemID = selected.componentData.itemId;
            current.Select = false;
            current = selected;
            current.Select = true;
            info.Init(current.componentData.bagType,current.componentData.equipmentInfo.internalId, current.componentData.itemId);
            ConfigBtns();
        }
    }

    void ConfigBtns()
    {
        // Only one button is visible at a time. Remove shows if this item is worn; Equip shows if
        // it is not worn and its slot is empty; Replace shows if it is not worn and the slot holds
        // another item.
        InventoryItemData inventory = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(current.componentData.itemId);
        removeBtn.gameObject.SetActive(inventory.isEquipped);
        equipBtn.gameObject.SetActive(GetEquippedItemID(bagType, current.componentData.equipmentInfo.type) == 0 && !inventory.isEquipped);
        replaceBtn.gameObject.SetActive(GetEquippedItemID(bagType, current.componentData.equipmentInfo.type) > 0 && !inventory.isEquipped);
        // Equip and Replace stay visible but are disabled when the owner's level is below the
        // item's heroLevelMin. For example, a minimum of 30 against level 25 disables them.
        if (bagType == BagType.Hero)
        {
            equipBtn.isEnabled = current.componentData.equipmentInfo.heroLevelMin <= PlayerData.inst.heroData.level;
            replaceBtn.isEnabled = current.componentData.equipmentInfo.heroLevelMin <= PlayerData.inst.heroData.level;
        }
        else
        {
            equipBtn.isEnabled = current.componentData.equipmentInfo.heroLevelMin <= DragonKnightUtils.GetLevel();
            replaceBtn.isEnabled = current.componentData.equipmentInfo.heroLevelMin <= DragonKnightUtils.GetLevel();
        }
        
    }
    void ClearGrid()
    {
        UIUtils.CleanGrid(grid);
    }

    /// <summary>
    /// Orders by type ascending, then quality descending, heroLevelMin descending, and tendency
    /// ascending. For example, two type-1 items of quality 4 with minimum levels 20 and 10 give 20
    /// before 10.
    /// </summary>
    void Sort(List<long> list)
    {
        list.Sort((x,y)=>
        {
            InventoryItemData xInventory = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(x);
            InventoryItemData yInventory = DBManager.inst.GetInventory(bagType).GetMyItemByItemID(y);

            ConfigEquipmentMainInfo xInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(xInventory.internalId);
            ConfigEquipmentMainInfo yInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetData(yInventory.internalId);

            if (xInfo.type == yInfo.type)
            {
                if (xInfo.quality == yInfo.quality)
                {
                    if (xInfo.heroLevelMin == yInfo.heroLevelMin)
                    {
                        return xInfo.tendency.CompareTo(yInfo.tendency);
                    }
                    return yInfo.heroLevelMin.CompareTo(xInfo.heroLevelMin);
                }
                return yInfo.quality.CompareTo(xInfo.quality);
            }
            return xInfo.type.CompareTo(yInfo.type);
            
        });
    }

    #endregion
}
