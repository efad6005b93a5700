// Stand-in for the platform SDK's Facebook analytics module (Ixnelix.IxnelixFacebook): events are
// accepted and go nowhere.
namespace Ixnelix
{
    public class IxnelixFacebook
    {
        private static readonly IxnelixFacebook _instance = new IxnelixFacebook();

        public static IxnelixFacebook Instance
        {
            get { return _instance; }
        }

        public void LogEvent(string eventName)
        {
        }
    }
}
