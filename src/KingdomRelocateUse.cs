/// <summary>
/// Using the kingdom relocation item: when the player may move, the world map opens in relocation
/// mode to pick the kingdom (its tile then offers the move).
/// </summary>
public class KingdomRelocateUse : ItemBaseUse
{
    public KingdomRelocateUse(long id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    public KingdomRelocateUse(string id, bool isShopItem = false) : base(id, isShopItem)
    {
    }

    protected override void CustomUse(System.Action<bool, object> resultHandler)
    {
        if (!ServerRelocationManager.Instance.CheckRelocationConditions())
        {
            return;
        }
        UI.UIManager.inst.CloseAllPopup();
        UI.UIManager.inst.CloseDlg();
        ServerRelocationManager.Instance.ShowWorldMap();
        if (resultHandler != null)
        {
            resultHandler(true, null);
        }
    }
}
