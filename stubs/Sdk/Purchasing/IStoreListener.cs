// Stand-in for Unity IAP's UnityEngine.Purchasing.IStoreListener and its result types (billing is not rebuilt).
namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        UserCancelled,
        Unknown
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable
    }

    /// <summary>
    /// The product a paid purchase delivered.
    /// </summary>
    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    /// <summary>
    /// The game's receiver of store answers.
    /// </summary>
    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }
}
