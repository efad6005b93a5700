// Stand-in for the platform SDK's core (Funplus.FunplusSdk): the SDK counts as installed, and its
// environment is the one the game's settings gave the SDK (IxnelixSettings.Environment; Ixnelix is the
// renamed copy of the same SDK).
namespace Funplus
{
    public class FunplusSdk
    {
        private static readonly FunplusSdk _instance = new FunplusSdk();

        public static FunplusSdk Instance
        {
            get { return _instance; }
        }

        /// <summary>"sandbox" or "production".</summary>
        public string Environment
        {
            get { return Ixnelix.Internal.IxnelixSettings.Environment; }
        }

        public bool IsSdkInstalled()
        {
            return true;
        }
    }
}
