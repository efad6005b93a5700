/// <summary>
/// The project's additions to NGUITools (a file may alias NGUITools to it).
/// </summary>
public static class NGUITools_Ext
{
}
