// Stand-in for the platform SDK's base of the per-channel payment wrappers
// (Funplus.Abstract.BasePaymentWrapper). The game's own wrappers (AlipayAndroid, AlipayWechatAndroid)
// derive from it and implement every member.
namespace Funplus.Abstract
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
