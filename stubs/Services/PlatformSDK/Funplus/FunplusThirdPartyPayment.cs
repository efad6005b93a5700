// Stand-in for the platform SDK's third-party (web) payment module
// (Funplus.FunplusThirdPartyPayment). There is no payment page here: showing it ends at once as a
// cancelled purchase (OnPurchaseError); nothing is ever paid.
namespace Funplus
{
    public class FunplusThirdPartyPayment
    {
        public interface IDelegate
        {
            void OnPurchaseError(FunplusError error);

            void onPurchaseFinished(string throughCargo);

            void onPendingPurchaseFound(string throughCargo);
        }

        private const long ErrorCancelled = 3102;

        private static readonly FunplusThirdPartyPayment _instance = new FunplusThirdPartyPayment();
        private IDelegate _delegate;

        public static FunplusThirdPartyPayment Instance
        {
            get { return _instance; }
        }

        public void SetDelegate(IDelegate paymentDelegate)
        {
            _delegate = paymentDelegate;
        }

        public void Show(string throughCargo)
        {
            if (_delegate != null)
            {
                _delegate.OnPurchaseError(new FunplusError(ErrorCancelled, "third-party payment cancelled: no payment page on this machine", "The purchase was cancelled."));
            }
        }
    }
}
