// Stand-in for the UniCopipe native clipboard plugin: the clipboard is a value kept in memory.
public static class UniCopipe
{
    public static string Value { get; set; }
}
