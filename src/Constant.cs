/// <summary>Constants shared by several screens.</summary>
public static class Constant
{
    /// <summary>Whose inventory an item tip reads equipment from.</summary>
    public enum InventoryType
    {
        HERO_EQUIP,
    }
}
