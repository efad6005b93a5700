/*
 * Shows the equipment part of an item tooltip and answers queries about its suit, gem slots and
 * stat benefits. SetData stores the item, equipment instance, owner and enhance level, picks the
 * bag type, refreshes the description and draws the equipment component. Every query resolves the
 * equipment config by `bagType` and `_itemId`, so SetData must run first. The enhance level comes
 * from the owned inventory record when one is found, otherwise from the `_enhanced` value passed
 * in.
 */
using UnityEngine;
using System.Collections.Generic;
using ProductData;

public class ItemTipEquipInfo : MonoBehaviour
{
    private long _itemId;
    public EquipmentComponent equipComponent;
    private long _equipmentId;
    public UILabel desc;
	private long _userId;
	private int _enhanced;
    /// <summary>
    /// Defaults to the DragonKnight bag; SetData resets it on every call and switches to Hero only
    /// for equipment-type items.
    /// </summary>
    BagType bagType = BagType.DragonKnight;

    public void SetData(long itemId, long equipmentId = 0, long userId = 0, int enhanced = 0)
    {
        _itemId = itemId;
        _equipmentId = equipmentId;
		_userId = userId;
		_enhanced = enhanced;
        // Reset on every call so a previous equipment-type item does not leave the Hero bag
        // selected.
        bagType = BagType.DragonKnight;

        ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(_itemId);
		if(itemStaticInfo != null)
		{
            if (itemStaticInfo.Type == ItemBag.ItemType.equipment)
            {
                bagType = BagType.Hero;
            }

            desc.text = itemStaticInfo.LocDescription;
        }

		DrawEquipment();
    }

    /// <summary>
    /// Returns 0 both when no config row exists and when the row has no suit group.
    /// </summary>
    public long GetEquipSuitID()
	{
        ConfigEquipmentMainInfo equipInfo =  ConfigManager.inst.GetEquipmentMain(bagType).GetDataByItemInternalId(_itemId);
        if (equipInfo != null && equipInfo.suitGroup != 0L)
        {
            return equipInfo.suitGroup;
        }

        return 0L;
	}

    public ConfigEquipmentMainInfo GetEquipmentInfo()
	{
        ConfigEquipmentMainInfo equipInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetDataByItemInternalId(_itemId);
        return equipInfo;
	}

	public DB.InventoryItemData GetInventoryItemData()
	{
		ConfigEquipmentMainInfo equipInfo = ConfigManager.inst.GetEquipmentMain (bagType).GetDataByItemInternalId (_itemId);
		return Inventory;
	}

    public bool HadGemSlots()
    {
        ConfigEquipmentMainInfo equipInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetDataByItemInternalId(_itemId);
        int result = 0;
		long enhanced = 0;

		// 当在商店查看的时候
		if(Inventory != null)
		{
			enhanced = Inventory.enhanced;
		}

		// 当在神装升级界面查看的时候
		if (_enhanced > 0)
		{
			enhanced = _enhanced;
		}
			
		if (equipInfo != null)
        {
            // Counting stops at the first condition whose level exceeds the enhance level, so a
            // later lower requirement is not counted. Example: levels 0, 5, 10 with enhance 3 give
            // 1, which means true.
            List<GemSlotConditions.Condition> allGemInfo = equipInfo.GemSlotConditions.ConditionList;
            for(int i = 0; i < allGemInfo.Count; ++i)
            {
				if(allGemInfo[i].requiredLv <= enhanced)
                {
                    result++;
                }
                else
                    break;
            }
        }
        return result > 0;
    }
    
    void DrawEquipment()
    {
        ConfigEquipmentMainInfo equipInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetDataByItemInternalId(_itemId);

        // Without an inventory record the component is drawn from the passed enhance level only,
        // with no inventory item id.
        if (Inventory == null)
        {
            equipComponent.FeedData(new EquipmentComponentData(equipInfo.internalId, _enhanced,
                bagType));
        }
        else
        {
            equipComponent.FeedData(new EquipmentComponentData(equipInfo.internalId, Inventory.enhanced,
                bagType, Inventory.itemId));
        }
    }

    /// <summary>
    /// Runs a fresh lookup on each access, using the host player's uid when no user id was given.
    /// </summary>
    DB.InventoryItemData Inventory
    {
        get
        {
            var userId = _userId;
			if (userId == 0)
			{
				userId = PlayerData.inst.hostPlayer.uid;
			}
            return DB.DBManager.inst.GetInventory(bagType).GetByItemID(userId, _equipmentId);
        }
    }

    public Benefits GetBenefit()
    {
        ConfigEquipmentMainInfo equipInfo = ConfigManager.inst.GetEquipmentMain(bagType).GetDataByItemInternalId(_itemId);
        long enhanced = 0;
        // Unlike HadGemSlots, an inventory record's level takes priority here over `_enhanced`.
        if (Inventory != null)
        {
            enhanced = Inventory.enhanced;
        }
        else if(_enhanced>0)
        {
            enhanced = _enhanced;
        }
        Benefits benefit = ConfigManager.inst.GetEquipmentProperty(bagType).GetDataByEquipIDAndEnhanceLevel(equipInfo.internalId, enhanced).benefits;
        return benefit;
    }



}
