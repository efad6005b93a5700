namespace ProductData
{
    /// <summary>
    /// The game's files import this namespace (using ProductData;) without using anything from it; this
    /// marker is what makes it exist.
    /// </summary>
    internal static class ProductDataNamespace
    {
    }
}
