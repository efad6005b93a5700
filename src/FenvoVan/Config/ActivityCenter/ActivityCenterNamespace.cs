namespace FenvoVan.Config.ActivityCenter
{
    /// <summary>
    /// The game's files import this namespace (using FenvoVan.Config.ActivityCenter;) without using anything
    /// from it; this marker is what makes it exist.
    /// </summary>
    internal static class ActivityCenterNamespace
    {
    }
}
