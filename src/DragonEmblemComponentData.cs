/*
 * Holds one emblem entry for the list cells. The constructor looks up the emblem config by ID and
 * then its item config, and keeps the slot index and the new flag that the cells and the compose
 * screen compare.
 */
using UnityEngine;

using DragonEmblemType = Benefits.BenefitValuePair;
public class DragonEmblemComponentData : IComponentData
{

    public DragonEmblemInfo emblemInfo;
    public ItemStaticInfo itemInfo;
    public int slotIndex;
    public bool isNew = false;

    public long EmblemID
    {
        get
        {
            return emblemInfo.internalId;
        }
    }

    public long ItemID
    {
        get
        {
            return itemInfo.internalId;
        }
    }

    /// <summary>
    /// The emblem config must exist, because its itemID is read on the next line; a slotIndex of -1
    /// means not equipped.
    /// </summary>
    public DragonEmblemComponentData(long emblemID, int slotIndex = -1, bool isNew = false)
    {
        this.emblemInfo = ConfigManager.inst.DB_DragonEmblem.GetInfo(emblemID);
        this.itemInfo = ConfigManager.inst.DB_Items.GetItem(emblemInfo.itemID);
        this.slotIndex = slotIndex;
        this.isNew = isNew;
    }

    public bool IsEnhancedOne(DragonEmblemComponentData data)
    {
        // Matches only when the emblem ID and slot agree and the argument, not this object, is
        // flagged new.
        return data.EmblemID == this.EmblemID && data.slotIndex == this.slotIndex && data.isNew == true;
    }



}
