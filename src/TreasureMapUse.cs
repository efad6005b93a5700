using System.Collections;
using I2.Loc;
using UI;

/// <summary>
/// Using a treasure map opens its popup, which opens the map (the server lays its dig site) and
/// lets the player go there or throw it away.
/// </summary>
public class TreasureMapUse : ItemBaseUse
{
    public TreasureMapUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public TreasureMapUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        if (!ItemBag.CanUseInItemBag(Info.internalId))
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("toast_foreigner_cannot_use_item", true), null, 3f);
            return;
        }
        UIManager.inst.OpenPopup("TreasureMapPopup", new TreasureMapPopup.Paramenter { itemInfo = Info });
    }
}
