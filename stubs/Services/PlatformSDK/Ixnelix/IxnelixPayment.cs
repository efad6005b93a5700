// Stand-in for the platform SDK's payment module as the renamed copy (Ixnelix.IxnelixPayment):
// subscriptions can be checked and none is renewing (nothing is paid here); the currency whitelist is
// accepted.
namespace Ixnelix
{
    public class IxnelixPayment
    {
        private static readonly IxnelixPayment _instance = new IxnelixPayment();

        public static IxnelixPayment Instance
        {
            get { return _instance; }
        }

        public bool CanCheckSubs()
        {
            return true;
        }

        public bool GetSubsRenewing(string productId)
        {
            return false;
        }

        public void SetCurrencyWhitelist(string whitelist)
        {
        }
    }
}
