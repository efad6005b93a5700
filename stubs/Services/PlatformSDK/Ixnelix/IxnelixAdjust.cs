// Stand-in for the platform SDK's attribution module (Ixnelix.IxnelixAdjust): events are accepted and
// go nowhere.
namespace Ixnelix
{
    public class IxnelixAdjust
    {
        private static readonly IxnelixAdjust _instance = new IxnelixAdjust();

        public static IxnelixAdjust Instance
        {
            get { return _instance; }
        }

        public void trackEvent(string eventToken)
        {
        }
    }
}
