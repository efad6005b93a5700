// Stand-in for the platform SDK's analytics module (Ixnelix.IxnelixBi): events and actions are
// accepted and go nowhere.
namespace Ixnelix
{
    public class IxnelixBi
    {
        private static readonly IxnelixBi _instance = new IxnelixBi();

        public static IxnelixBi Instance
        {
            get { return _instance; }
        }

        public void TraceEvent(string eventName, string properties)
        {
        }

        public void TraceAction(string action, string properties)
        {
        }
    }
}
