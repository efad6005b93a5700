namespace FenvoVan.Config.Shop
{
    /// <summary>
    /// The game's files import this namespace (using FenvoVan.Config.Shop;) without using anything
    /// from it; this marker is what makes it exist.
    /// </summary>
    internal static class ShopNamespace
    {
    }
}
