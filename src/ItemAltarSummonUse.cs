/*
 * Opens the altar summon dialog for this item's internal id. The base CustomUse it calls first is
 * empty.
 */
using UnityEngine;
using UI;

public class ItemAltarSummonUse : ItemBaseUse
{
    public ItemAltarSummonUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public ItemAltarSummonUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool, object> resultHandler = null)
    {
        base.CustomUse(resultHandler);
        // item_internal is 0 when the instance was built from a string id or as a shop item.
        UIManager.inst.OpenDlg("AltarSummon/AltarSummonDialog", new AltarSummonDlg.Parameter() { itemId = this.item_internal }, true, true, true);
    }
}
