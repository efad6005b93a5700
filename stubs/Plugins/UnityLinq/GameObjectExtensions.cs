// Replacement for the Unity.Linq library (GameObject LINQ extensions, namespace Unity.Linq): the code
// imports the namespace (MailEntryView, MailTabEntry) and calls none of its extensions, so this type
// only keeps the namespace.
namespace Unity.Linq
{
    public static class GameObjectExtensions
    {
    }
}
