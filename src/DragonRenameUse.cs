/*
 * Opens the dragon rename popup with no parameter. The popup handles the rename, and resultHandler
 * is not called.
 */
using UnityEngine;
using UI;

public class DragonRenameUse : ItemBaseUse
{
    public DragonRenameUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public DragonRenameUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        UIManager.inst.OpenPopup("Dragon/DragonRenamePopup", null);
    }
}
