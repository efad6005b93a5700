// Replacement for the single-file SimpleJson library (namespace SimpleJson): the code imports the
// namespace (RankData, RankBoardDlg, OptionItem, ...) and calls nothing from it, so this type only
// keeps the namespace.
namespace SimpleJson
{
    public static class SimpleJsonLibrary
    {
    }
}
