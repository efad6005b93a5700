/*
 * Builds the tooltip for a scroll-chip item. SetData shows the item's description and looks up the
 * chip config, which also fixes the bag type. When the chip combines into exactly one scroll, it
 * swaps the plain view for a scroll preview and rewrites the description to name the resulting
 * equipment. That scroll is cached in scrollInfo, which GetBenefit, GetEquipSuitID, GetScrollInfo
 * and HadGemSlots read, so they only return results after SetData has found a single combine
 * target.
 */
using System;
using UnityEngine;
using I2.Loc;

public class ItemTipChipInfo : MonoBehaviour
{
    private long _itemId;
    public EquipmentScrollChipComponent component;
    public UILabel desc;
    /// <summary>
    /// Set by GetChipInfo. Every config lookup in this class is keyed by it, so GetChipInfo has to
    /// run before any of them.
    /// </summary>
    private BagType type;
    public UITable table;
    public EquipmentScrollComponent scroll;
    public GameObject normal;
    /// <summary>
    /// Null until a SetData call finds a single combine target.
    /// </summary>
    private ConfigEquipmentScrollInfo scrollInfo;

    public void SetData(long itemId)
    {
        _itemId = itemId;
        var itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(itemId);
        if (itemStaticInfo != null)
        {
            desc.text = itemStaticInfo.LocDescription;
        }
        ConfigEquipmentScrollChipInfo chipInfo = GetChipInfo();
        var chipCombine = ConfigManager.inst.GetEquipmentScrollChipCombine(type);
        bool cancombine = false;
        // The chip counts as combinable only when its combine-target list holds exactly one entry;
        // with no entries or several, the plain view stays.
        if (chipInfo != null && chipCombine.GetCombineTarget(chipInfo.internalId)!= null)
        {
            cancombine = chipCombine.GetCombineTarget(chipInfo.internalId).Count == 1;
        }

        NGUITools.SetActive(normal, !cancombine);
        NGUITools.SetActive(scroll.gameObject, cancombine);
        if (cancombine)
        {
            long targetid = chipCombine.GetCombineTarget(chipInfo.internalId)[0];
            scrollInfo = ConfigManager.inst.GetEquipmentScroll(type).GetData(targetid);
            long equipid = scrollInfo.itemID;
            var staticInfo = ConfigManager.inst.DB_Items.GetItem(equipid);
            // The quality colour code and an underline wrap the equipment name inside the
            // localized text, for example [u][colour]Name[/u].
            string qualitycolor = EquipmentConst.QULITY_HEX_COLOR_MAP[scrollInfo.quality];
            desc.text = ScriptLocalization.GetWithMultyContents(
                "forge_armory_scroll_fragments_synthesize_description", true, new string[]
            {
                "[u][" + qualitycolor+"]" + staticInfo.LocName + "[/u]"
            });
            scroll.gameObject.SetActive(true);
            scroll.FeedData(new EquipmentScrollComponetData(scrollInfo, type));
        }
        if (chipInfo != null)
        {
            component.FeedData(new EquipmentScrollChipComponetData(chipInfo, type));
        }

        table.Reposition();
    }

    public Benefits GetBenefit()
    {
        if (scrollInfo != null)
        {
            // Benefits of the cached scroll's equipment at enhance level 0.
            var benefits = ConfigManager.inst.GetEquipmentProperty(type).GetDataByEquipIDAndEnhanceLevel(scrollInfo.equipmenID,0).benefits;
            return benefits;
        }
        return null;
    }

    public long GetEquipSuitID()
    {
        if (scrollInfo == null)
            return 0;
        var equipin = ConfigManager.inst.GetEquipmentMain(type).GetData(scrollInfo.equipmenID);
        if (equipin!= null && equipin.suitGroup != 0)
        {
            return equipin.suitGroup;
        }
        return 0;
    }

    public ConfigEquipmentScrollInfo GetScrollInfo()
    {
        return scrollInfo;
    }

    /// <summary>
    /// Counts the leading gem slots that need no level (requiredLv &lt;= 0) and stops at the first
    /// slot that does. Slots with levels 0, 0, 5 give a count of two, so the result is true.
    /// </summary>
    public bool HadGemSlots()
    {
        if (scrollInfo == null)
            return false;
        var equipin = ConfigManager.inst.GetEquipmentMain(type).GetData(scrollInfo.equipmenID);
        int nowGemslot = 0;
        if (equipin != null)
        {
            var slots = equipin.GemSlotConditions.ConditionList;
            for (var i = 0; i < slots.Count; ++i)
            {
                var slot = slots[i];
                if (slot.requiredLv <= 0)
                {
                    ++nowGemslot;
                }
                else
                {
                    break;
                }
            }
        }
        return nowGemslot > 0;
    }

    private ConfigEquipmentScrollChipInfo GetChipInfo()
    {
        ItemStaticInfo itemStaticInfo = ConfigManager.inst.DB_Items.GetItem(_itemId);

        ConfigEquipmentScrollChipInfo chipInfo = null;

        // Defaults to DragonKnight. Only items typed equipment_scroll_chip switch to Hero, and an
        // item missing from config stays DragonKnight.
        type = BagType.DragonKnight;

        if (itemStaticInfo != null )
        {
            if (itemStaticInfo.Type == ItemBag.ItemType.equipment_scroll_chip)
            {
                type = BagType.Hero;
            }
        }


        chipInfo = ConfigManager.inst.GetEquipmentScrollChip(type).GetDataByItemID(_itemId);
        return chipInfo;
    }
}
