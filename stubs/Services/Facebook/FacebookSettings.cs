// Stand-in for the Facebook SDK's settings (Facebook.Unity.FacebookSettings): the chosen app index,
// kept in memory.
namespace Facebook.Unity
{
    public static class FacebookSettings
    {
        public static int SelectedAppIndex { get; set; }
    }
}
