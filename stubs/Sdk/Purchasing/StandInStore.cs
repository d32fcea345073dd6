// Stand-in store behind Unity IAP's UnityEngine.Purchasing API (billing is not rebuilt). No vendor counterpart:
// it answers every purchase unpaid, unless a test called PayNextPurchase() first.
using System;
using System.Collections.Generic;
using Sdk;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The offline store. Products get the placeholder metadata Unity's own fake store uses ("$0.01", USD).
    /// Every purchase ends in IStoreListener.OnPurchaseFailed(PurchasingUnavailable) on a later frame.
    /// Only a test's call to <see cref="PayNextPurchase"/> makes the next purchase paid: then ProcessPurchase
    /// runs on a later frame with a receipt that CrossPlatformValidator accepts. Nothing in the game or the
    /// host calls it.
    /// </summary>
    public static class StandInStore
    {
        private const string PlaceholderPriceString = "$0.01";
        private const string PlaceholderCurrency = "USD";
        private const decimal PlaceholderPrice = 0.01m;

        private static readonly Dictionary<string, Security.GooglePlayReceipt> _issuedReceipts =
            new Dictionary<string, Security.GooglePlayReceipt>();

        private static bool _payNextPurchase;
        private static int _transactionCount;

        /// <summary>
        /// Test hook: the next purchase started through IStoreController.InitiatePurchase is paid.
        /// </summary>
        public static void PayNextPurchase()
        {
            _payNextPurchase = true;
        }

        internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = new List<Product>();
            foreach (var definition in builder.products)
            {
                var metadata = new ProductMetadata(PlaceholderPriceString, definition.id, string.Empty,
                    PlaceholderCurrency, PlaceholderPrice);
                products.Add(new Product(definition, metadata));
            }

            LaterFrame.Run(() =>
            {
                if (products.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }
                listener.OnInitialized(new Controller(listener, products), new Extensions());
            });
        }

        /// <summary>
        /// The receipt a paid purchase produced, or null for any other text.
        /// </summary>
        internal static Security.GooglePlayReceipt FindIssuedReceipt(string receipt)
        {
            if (receipt == null)
                return null;
            Security.GooglePlayReceipt issued;
            return _issuedReceipts.TryGetValue(receipt, out issued) ? issued : null;
        }

        private static string IssueReceipt(Product product)
        {
            _transactionCount++;
            string transactionId = "standin." + _transactionCount;
            string packageName = Application.identifier;
            string purchaseToken = "standin-token-" + Guid.NewGuid().ToString("N");
            string receipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + Escape(transactionId)
                + "\",\"Payload\":{\"productId\":\"" + Escape(product.definition.storeSpecificId)
                + "\",\"packageName\":\"" + Escape(packageName)
                + "\",\"purchaseToken\":\"" + Escape(purchaseToken) + "\"}}";
            _issuedReceipts[receipt] = new Security.GooglePlayReceipt(product.definition.storeSpecificId,
                packageName, purchaseToken);
            return receipt;
        }

        private static string Escape(string text)
        {
            return (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private class Controller : IStoreController
        {
            private readonly IStoreListener _listener;
            private bool _purchaseInProgress;

            public Controller(IStoreListener listener, List<Product> products)
            {
                _listener = listener;
                products = products ?? new List<Product>();
                this.products = new ProductCollection(products);
            }

            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (product == null)
                    return;

                bool paid = _payNextPurchase;
                _payNextPurchase = false;

                if (_purchaseInProgress)
                {
                    LaterFrame.Run(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                    return;
                }
                _purchaseInProgress = true;

                LaterFrame.Run(() =>
                {
                    _purchaseInProgress = false;
                    if (!paid)
                    {
                        Debug.Log("StandInStore: no billing on this machine; purchase of " + product.definition.storeSpecificId + " not paid");
                        _listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
                        return;
                    }
                    product.receipt = IssueReceipt(product);
                    _listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }

        private class Extensions : IExtensionProvider, IAppleExtensions
        {
            public T GetExtension<T>() where T : IStoreExtension
            {
                return this is T extension ? extension : default(T);
            }

            /// <summary>
            /// There is no store to restore from: answers false on a later frame.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                if (callback != null)
                    LaterFrame.Run(() => callback(false));
            }
        }
    }
}
