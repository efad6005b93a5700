// Stand-in for the platform SDK's settings (Ixnelix.Internal.IxnelixSettings): the values the game's
// SettingReader hands to the SDK, kept in memory. The environment starts as "sandbox".
namespace Ixnelix.Internal
{
    public static class IxnelixSettings
    {
        static IxnelixSettings()
        {
            Environment = "sandbox";
        }

        public static string IxnelixGameId { get; set; }

        public static string IxnelixGameKey { get; set; }

        /// <summary>"sandbox" or "production".</summary>
        public static string Environment { get; set; }

        public static string FacebookAppId { get; set; }

        public static string FacebookAppName { get; set; }

        public static bool FacebookEnabled { get; set; }

        public static string AndroidKeystorePath { get; set; }

        public static string AndroidKeystoreAlias { get; set; }

        public static string AndroidKeystorePassword { get; set; }

        public static string AndroidKeystoreAliasPassword { get; set; }
    }
}
