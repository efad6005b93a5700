/*
 * Opens the dragon knight rename popup with no parameter. The popup handles the rename, and
 * resultHandler is never called.
 */
using UnityEngine;
using UI;

public class DragonKnightRenameUse : ItemBaseUse
{
    public DragonKnightRenameUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public DragonKnightRenameUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        UIManager.inst.OpenPopup("DragonKnight/DragonKnightProfileRenamePopup", null);
    }
}
