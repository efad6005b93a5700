using UI;

/// <summary>Using a rename item opens the player rename popup (the rename request spends the item).</summary>
public class PlayerRenameUse : ItemBaseUse
{
    public PlayerRenameUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public PlayerRenameUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        UIManager.inst.OpenPopup("PlayerProfileRenamePopup", new PlayerProfileRenamePopup.Parameter());
    }
}
