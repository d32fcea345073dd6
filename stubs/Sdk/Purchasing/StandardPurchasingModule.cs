// Stand-in for Unity IAP's UnityEngine.Purchasing.StandardPurchasingModule and AppStore (billing is not rebuilt).
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum AppStore
    {
        NotSpecified,
        GooglePlay,
        AmazonAppStore,
        MacAppStore,
        AppleAppStore,
        WinRT,
        fake
    }

    /// <summary>
    /// The module for the store the game targets. The stand-in only remembers which store was asked for.
    /// </summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule(AppStore store)
        {
            appStore = store;
        }

        public AppStore appStore { get; private set; }

        public static StandardPurchasingModule Instance(AppStore androidStore)
        {
            return new StandardPurchasingModule(androidStore);
        }
    }
}
