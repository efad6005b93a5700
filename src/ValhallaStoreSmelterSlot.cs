/*
 * Entry in the picked list showing an item and its picked count. Cancelling removes every picked
 * unit of that item and raises the shared change event.
 */
using DB;
using UI;
using UnityEngine;

public class ValhallaStoreSmelterSlot : MonoBehaviour
{
    [SerializeField] private ItemIconRenderer _itemIcon;
    [SerializeField] private UILabel _labelItemCount;

    private long _itemId;

    public void SetData(long itemId, long itemCount)
    {
        _itemId = itemId;
        _itemIcon.SetData(itemId, string.Empty, true);
        _labelItemCount.text = itemCount.ToString();
    }

    public void OnCancelClick()
    {
        ValhallaPayload.Instance.SmelterItemDict.Remove(_itemId);
        ValhallaPayload.Instance.PushSmelterDataChange(ConfigManager.inst.DB_AllianceHeroHallSmelter.GetByItemId(_itemId));
    }
}
