/*
 * One entry in the smelter list: shows an item and its amount, and its cancel button takes that
 * item out of the manager's smelter dictionary and broadcasts the change so listening views
 * redraw.
 */
using UnityEngine;

public class DragonEmblemSmeltSellSlot : MonoBehaviour
{
    [SerializeField]
    private ItemIconRenderer _itemIcon;
    [SerializeField]
    private UILabel _labelItemCount;

    private long _itemId;

    public void SetData(long itemId, long itemCount)
    {
        _itemId = itemId;
        _itemIcon.SetData(itemId, string.Empty, true);
        _labelItemCount.text = itemCount.ToString();
    }

    public void OnCancelClick()
    {
        // Removes the whole amount for this item, not one unit.
        DragonEmblemManager.Instance.SmelterItemDict.Remove(_itemId);
        var info = ConfigManager.inst.DB_DragonEmblem.GetInfoByItemID(_itemId);
        // Pushing the emblem info from the config table fires the manager's smelt-change event
        // that pick slots listen to.
        DragonEmblemManager.Instance.PushSmelterDataChange(info);
    }
}
