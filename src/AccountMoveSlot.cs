/*
 * Displays one migration reward as an item icon with its count.
 */
using UnityEngine;

public class AccountMoveSlot : MonoBehaviour
{
    [SerializeField]
    ItemIconRenderer _itemIcon;

    public void SetData(long itemId, int itemCount)
    {
        _itemIcon.SetData(itemId, string.Empty, true, itemCount);
    }
}
