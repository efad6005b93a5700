/// <summary>
/// Passes both id forms straight to ItemBaseUse and overrides nothing, so every use goes through
/// the base behaviour.
/// </summary>
public class AllianceRenameUse : ItemBaseUse
{
    public AllianceRenameUse(long id, bool isShopItem = false) : base(id, isShopItem)
    { }

    public AllianceRenameUse(string id, bool isShopItem = false) : base(id, isShopItem)
    { }
}
