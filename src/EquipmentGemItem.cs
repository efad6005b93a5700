/*
 * Builds one slot object from slotTemplate for each gem slot condition of a piece of equipment. A
 * slot shows the set gem's icon and name, an empty-slot text or the enhance level that unlocks it,
 * and locked slots are greyed. All three SetData overloads go through Show, which destroys the
 * previous slots first, and only the owned-piece overload with showInlaid then makes the unlocked
 * slots tappable. A tap opens the remove popup for a set gem or the inset popup for an empty slot,
 * and both popups get a callback that reloads the piece from its bag and rebuilds.
 */
using System.Collections.Generic;
using DB;
using UnityEngine;

/// <summary>
/// The gem slots of one piece of equipment: per slot of the equipment's gem slot conditions the gem
/// kind it takes and the enhance level that opens it; for an owned piece also the gems set in it
/// and which slots are still locked at its enhance level.
/// </summary>
public class EquipmentGemItem : MonoBehaviour
{
    public UIGrid grid;
    public GameObject slotTemplate;
    public UILabel title;

    /// <summary>
    /// Slot clones are kept in condition order, so index i matches condition i and inlaid gem i.
    /// </summary>
    private List<GameObject> _slots = new List<GameObject>();
    private UIScrollView _scrollView;
    private InventoryItemData _item;

    /// <summary>
    /// An owned piece: its slots, its set gems, locked slots greyed.
    /// </summary>
    public void SetData(InventoryItemData itemData, bool showInlaid = true, UIScrollView scrollView = null)
    {
        // Set before Show, because Show resets this scroll view after laying out the slots.
        _scrollView = scrollView;
        if (itemData == null)
        {
            Clear();
            return;
        }
        // With showInlaid false, no gems are drawn and no slot takes a tap.
        List<GemData> gems = showInlaid ? itemData.inlaidGems.GetAllGemData() : null;
        Show(itemData.equipment, itemData.enhanced, gems);
        // The open slots of an owned piece take a tap: an empty one sets a gem, a set one shows it.
        _item = showInlaid ? itemData : null;
        List<GemSlotConditions.Condition> conditions = _item != null && _item.equipment != null && _item.equipment.GemSlotConditions != null
            ? _item.equipment.GemSlotConditions.ConditionList : new List<GemSlotConditions.Condition>();
        // The loop stops at the shorter of the slot and condition lists, and locked slots get no
        // tap handler.
        for (int i = 0; i < _slots.Count && i < conditions.Count; i++)
        {
            // Copied on each pass so every lambda keeps its own slot index.
            int index = i;
            if (_item.enhanced >= conditions[i].requiredLv)
                UIEventListener.Get(_slots[i]).onClick = go => OnSlotClick(index, conditions[index].gemType);
        }
    }

    private void OnSlotClick(int slotIndex, GemConstant.GemType gemType)
    {
        InventoryItemData item = _item;
        // A slot past the end of gemIds, or one whose id is 0, counts as empty and opens the inset
        // popup.
        long gemId = slotIndex < item.inlaidGems.gemIds.Count ? item.inlaidGems.gemIds[slotIndex] : 0;
        GemData gem = gemId > 0 ? DBManager.inst.DB_Gems.Get(gemId) : null;
        // When a popup finishes, the piece is looked up again by its item id so the slots show the
        // gem change; the scroll view from the last call is kept.
        System.Action refresh = () => SetData(DBManager.inst.GetInventory(item.bagType).GetMyItemByItemID(item.itemId), true, _scrollView);
        if (gem != null)
        {
            UI.UIManager.inst.OpenPopup("Gem/EquipmentGemRemovePopup", new EquipmentGemRemovePopup.Parameter
            {
                gemData = gem, inventoryData = item, slotIndex = slotIndex, callback = refresh,
            });
        }
        else
        {
            UI.UIManager.inst.OpenPopup("Gem/EquipmentGemInsetPopup", new EquipmentGemInsetPopup.Parameter
            {
                slotType = item.bagType == BagType.DragonKnight ? GemConstant.SlotType.dragon_knight : GemConstant.SlotType.lord,
                gemType = gemType, slotIndex = slotIndex, inventoryData = item, callback = refresh,
            });
        }
    }

    /// <summary>
    /// The piece a forge scroll makes (not owned: nothing set, enhance level 0).
    /// </summary>
    public void SetData(BagType bagType, ConfigEquipmentScrollInfo scrollInfo, UIScrollView scrollView = null)
    {
        _scrollView = scrollView;
        ConfigEquipmentMainInfo equipment = scrollInfo != null ? ConfigManager.inst.GetEquipmentMain(bagType).GetData(scrollInfo.equipmenID) : null;
        // At enhance level 0, only conditions whose requiredLv is 0 or less show as open.
        Show(equipment, 0, null);
    }

    /// <summary>
    /// A piece by its equipment row (not owned).
    /// </summary>
    public void SetData(BagType bagType, long equipmentInternalId)
    {
        Show(ConfigManager.inst.GetEquipmentMain(bagType).GetData(equipmentInternalId), 0, null);
    }

    private void Show(ConfigEquipmentMainInfo equipment, long enhanced, List<GemData> gems)
    {
        Clear();
        // The whole item is hidden when there is no equipment, no slot conditions or no template.
        if (equipment == null || equipment.GemSlotConditions == null || slotTemplate == null)
        {
            gameObject.SetActive(false);
            return;
        }
        List<GemSlotConditions.Condition> conditions = equipment.GemSlotConditions.ConditionList;
        // An empty condition list also hides the item, though the title and layout below still
        // run.
        gameObject.SetActive(conditions.Count > 0);
        if (title != null)
            title.text = Utils.XLAT("equipment_gem_slots_title");

        Transform parent = grid != null ? grid.transform : transform;
        for (int i = 0; i < conditions.Count; i++)
        {
            GameObject slot = NGUITools.AddChild(parent.gameObject, slotTemplate);
            slot.SetActive(true);
            _slots.Add(slot);

            // A slot with requiredLv 5 on a piece enhanced to 4 is locked and greyed; at level 5
            // it opens.
            bool unlocked = enhanced >= conditions[i].requiredLv;
            // Gems are matched to slots by position, and a missing entry leaves the slot empty.
            GemData gem = gems != null && i < gems.Count ? gems[i] : null;
            ConfigEquipmentGemInfo gemInfo = gem != null ? ConfigManager.inst.DB_EquipmentGem.GetData(gem.ConfigId) : null;

            UITexture icon = slot.GetComponentInChildren<UITexture>(true);
            UILabel label = slot.GetComponentInChildren<UILabel>(true);
            if (gemInfo != null)
            {
                ItemStaticInfo item = ConfigManager.inst.DB_Items.GetItem(gemInfo.itemID);
                if (icon != null && item != null)
                {
                    icon.gameObject.SetActive(true);
                    BuilderFactory.Instance.HandyBuild(icon, item.ImagePath, null, true, false);
                }
                if (label != null)
                    label.text = item != null ? item.LocName : string.Empty;
            }
            else
            {
                if (icon != null)
                    icon.gameObject.SetActive(false);
                if (label != null)
                {
                    label.text = unlocked
                        ? Utils.XLAT("equipment_gem_slot_empty")
                        : Utils.XLAT("equipment_gem_slot_unlock_level", "0", conditions[i].requiredLv.ToString());
                }
            }
            if (!unlocked)
                GreyUtility.Grey(slot);
        }
        // The template is hidden after cloning; each clone was activated above.
        slotTemplate.SetActive(false);
        if (grid != null)
            grid.Reposition();
        if (_scrollView != null)
            _scrollView.ResetPosition();
    }

    public void Clear()
    {
        for (int i = 0; i < _slots.Count; i++)
        {
            UITexture icon = _slots[i].GetComponentInChildren<UITexture>(true);
            // Icons built through BuilderFactory.HandyBuild are released through it before their
            // slot is destroyed.
            if (icon != null)
                BuilderFactory.Instance.Release(icon);
            Destroy(_slots[i]);
        }
        _slots.Clear();
    }

    private void OnDestroy()
    {
        // Also runs when the item is destroyed, so slot icons are released with it.
        Clear();
    }
}
