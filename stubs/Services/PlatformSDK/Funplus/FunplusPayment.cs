// Stand-in for the platform SDK's store payment module (Funplus.FunplusPayment). There is no store on
// this machine: fetching the product list answers OnInitializeError, a purchase answers OnPurchaseError
// (not paid), a restore finds nothing. Only a test's own call can report products or a paid purchase
// (the two ForTest methods); nothing else does. A paid purchase is told to whoever listens to Paid
// (the payment service's notice to the game's server, which then grants it).
using System;
using System.Collections.Generic;

namespace Funplus
{
    public class FunplusPayment
    {
        /// <summary>What the game registers to hear the store's answers.</summary>
        public interface IDelegate
        {
            void OnInitializeSuccess(List<FunplusProduct> products);

            void OnInitializeError(FunplusError error);

            void OnPurchaseSuccess(string productId, string throughCargo);

            void OnPurchaseError(FunplusError error);

            void OnShouldAddStorePayment(string productId);

            void OnRestoreIAPCompletedTransactions(string result);
        }

        private const long ErrorNoStore = 3100;
        private const long ErrorNotPaid = 3101;

        private static readonly FunplusPayment _instance = new FunplusPayment();
        private IDelegate _delegate;

        public static FunplusPayment Instance
        {
            get { return _instance; }
        }

        public void SetDelegate(IDelegate paymentDelegate)
        {
            _delegate = paymentDelegate;
        }

        /// <summary>Fetches the store's product list; here the store is unreachable.</summary>
        public void StartHelper()
        {
            if (_delegate != null)
            {
                _delegate.OnInitializeError(new FunplusError(ErrorNoStore, "no store on this machine", "The store is not available."));
            }
        }

        /// <summary>The game's server hears of a paid purchase here: the product and the game's cargo (its player, package and order).</summary>
        public static event Action<string, string> Paid;

        /// <summary>The product and cargo of the last purchase started.</summary>
        public string LastProductId { get; private set; }

        public string LastThroughCargo { get; private set; }

        /// <summary>Starts a purchase; it is never paid here.</summary>
        public void Buy(string productId, string serverId, string throughCargo)
        {
            LastProductId = productId;
            LastThroughCargo = throughCargo;
            if (_delegate != null)
            {
                _delegate.OnPurchaseError(new FunplusError(ErrorNotPaid, "purchase of " + productId + " not paid: no store on this machine", "The purchase was not completed."));
            }
        }

        /// <summary>Restores completed purchases; there are none.</summary>
        public void RestoreIAPCompletedTransactions()
        {
            if (_delegate != null)
            {
                _delegate.OnRestoreIAPCompletedTransactions(string.Empty);
            }
        }

        /// <summary>For tests only: the store answers with these products.</summary>
        public void ProductsFetchedForTest(List<FunplusProduct> products)
        {
            if (_delegate != null)
            {
                _delegate.OnInitializeSuccess(products);
            }
        }

        /// <summary>For tests only: the store reports this purchase as paid, to the game's server and to the game.</summary>
        public void PurchasePaidForTest(string productId, string throughCargo)
        {
            if (Paid != null)
            {
                Paid(productId, throughCargo);
            }
            if (_delegate != null)
            {
                _delegate.OnPurchaseSuccess(productId, throughCargo);
            }
        }
    }
}
