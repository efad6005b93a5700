// Stand-in for the platform SDK's base of the per-channel payment wrappers under its renamed
// namespace (Ixnelix.Abstract.BasePaymentWrapper). The game's own TorlaZoIapAndroid derives from it
// and implements every member.
namespace Ixnelix.Abstract
{
    public abstract class BasePaymentWrapper
    {
        public abstract void SetGameObject(string gameObjectName);

        public abstract void SetCurrencyWhitelist(string whitelist);

        public abstract bool CanMakePurchases();

        public abstract void StartHelper();

        public abstract void Buy(string productId, string throughCargo);

        public abstract void Buy(string productId, string serverId, string throughCargo);

        public abstract bool GetSubsRenewing(string productId);

        public abstract bool CanCheckSubs();

        public abstract void RestoreIAPCompletedTransactions();
    }
}
