namespace Serialize
{
    /// <summary>
    /// The game's files import this namespace (using Serialize;) without using anything from it; this
    /// marker is what makes it exist.
    /// </summary>
    internal static class SerializeNamespace
    {
    }
}
