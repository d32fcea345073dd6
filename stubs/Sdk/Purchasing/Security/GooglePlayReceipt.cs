// Stand-in for Unity IAP's UnityEngine.Purchasing.Security.GooglePlayReceipt and GooglePurchaseState (billing is not rebuilt).
using System;

namespace UnityEngine.Purchasing.Security
{
    public enum GooglePurchaseState
    {
        Purchased,
        Cancelled,
        Refunded
    }

    /// <summary>
    /// A validated Google Play purchase.
    /// </summary>
    public class GooglePlayReceipt : IPurchaseReceipt
    {
        public GooglePlayReceipt(string productID, string transactionID, string packageName, string purchaseToken,
            DateTime purchaseTime, GooglePurchaseState purchaseState)
        {
            this.productID = productID;
            this.transactionID = transactionID;
            this.packageName = packageName;
            this.purchaseToken = purchaseToken;
            purchaseDate = purchaseTime;
            this.purchaseState = purchaseState;
        }

        public string productID { get; private set; }

        public string transactionID { get; private set; }

        public string packageName { get; private set; }

        public string purchaseToken { get; private set; }

        public DateTime purchaseDate { get; private set; }

        public GooglePurchaseState purchaseState { get; private set; }
    }
}
