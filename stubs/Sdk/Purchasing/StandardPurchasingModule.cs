// Stand-in for Unity IAP's UnityEngine.Purchasing.StandardPurchasingModule and AppStore (billing is not rebuilt).
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum AppStore
    {
        GooglePlay,
        fake
    }

    /// <summary>
    /// The module for the store the game targets. The stand-in store is the same for every store asked for.
    /// </summary>
    public class StandardPurchasingModule : IPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance(AppStore androidStore)
        {
            return new StandardPurchasingModule();
        }
    }
}
