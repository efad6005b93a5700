// Replacement for the Tacticsoft TableView library (namespace Tacticsoft): the code imports the
// namespace (HospitalHealDlg) and uses none of its types, so this type only keeps the namespace.
namespace Tacticsoft
{
    public static class TableViewLibrary
    {
    }
}
