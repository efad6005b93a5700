// Replacement for the SimpleJSON library (namespace SimpleJSON): the code imports the namespace
// (Anniversary2YearKingOverDlg, Anniversary2YearKingsDlg, ValhallaMainDlg) and calls nothing from it,
// so this type only keeps the namespace.
namespace SimpleJSON
{
    public static class JSON
    {
    }
}
