// Stand-in for the platform SDK's core (Ixnelix.IxnelixSdk; the renamed copy of Funplus.FunplusSdk):
// the SDK counts as installed, its environment is IxnelixSettings.Environment, and the user logging
// calls are accepted and go nowhere.
namespace Ixnelix
{
    public class IxnelixSdk
    {
        private static readonly IxnelixSdk _instance = new IxnelixSdk();

        public static IxnelixSdk Instance
        {
            get { return _instance; }
        }

        /// <summary>"sandbox" or "production".</summary>
        public string Environment
        {
            get { return Internal.IxnelixSettings.Environment; }
        }

        public bool IsSdkInstalled()
        {
            return true;
        }

        public void LogNewUser(string uid)
        {
        }

        public void LogUserLogin(string uid)
        {
        }

        public void LogUserInfoUpdate(string serverId, string userId, string userName, string userLevel, string userVipLevel, bool isPaidUser, string createTime)
        {
        }
    }
}
