namespace CsvParser
{
    /// <summary>
    /// The game's files import this namespace (using CsvParser;) without using anything from it; this
    /// marker is what makes it exist.
    /// </summary>
    internal static class CsvParserNamespace
    {
    }
}
