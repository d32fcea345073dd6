// Stand-in for Unity IAP's UnityEngine.Purchasing.Security.GooglePlayReceipt (billing is not rebuilt).
namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// A validated Google Play purchase.
    /// </summary>
    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public GooglePlayReceipt(string productID, string packageName, string purchaseToken)
        {
            this.productID = productID;
            this.packageName = packageName;
            this.purchaseToken = purchaseToken;
        }

        public string productID { get; private set; }

        public string packageName { get; private set; }

        public string purchaseToken { get; private set; }
    }
}
