// Stand-in for Unity IAP's UnityEngine.Purchasing.UnityPurchasing (billing is not rebuilt; see StandInStore).
namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Starts the store. The stand-in store answers on a later frame: OnInitialized with the configured
    /// products, or OnInitializeFailed(NoProductsAvailable) when none were configured.
    /// </summary>
    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Initialize(listener, builder);
        }
    }
}
