namespace GemConfig
{
    /// <summary>
    /// The game's files import this namespace (using GemConfig;) without using anything from it; this
    /// marker is what makes it exist.
    /// </summary>
    internal static class GemConfigNamespace
    {
    }
}
