using I2.Loc;
using UI;

/// <summary>
/// Using a random teleport: after a confirmation the item moves the city to a free spot the server
/// picks in the kingdom; the moved city then plays its teleport on the map.
/// </summary>
public class RandomTeleportUse : ItemBaseUse
{
    public RandomTeleportUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public RandomTeleportUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        if (PlayerData.inst.IsInPit)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("exception_2300150", true), null, 3f);
            return;
        }
        if (DB.DBManager.inst.DB_March.marchOwner.Count > 0)
        {
            UIManager.inst.toast.Show(ScriptLocalization.Get("teleport_no_march", true), null, 3f);
            return;
        }
        long itemId = Info.internalId;
        MessageBoxWith2Buttons.Parameter param = new MessageBoxWith2Buttons.Parameter();
        param.title = ScriptLocalization.Get("id_uppercase_teleport", true);
        param.content = ScriptLocalization.Get("teleport_random_confirm_description", true);
        param.yes = ScriptLocalization.Get("id_uppercase_yes", true);
        param.no = ScriptLocalization.Get("id_no", true);
        param.yesCallback = () =>
        {
            ItemBag.Instance.UseItem(itemId, 1, null, resultHandler);
        };
        UIManager.inst.OpenPopup("MessageBoxWith2Buttons", param);
    }
}
