// Stand-in for Unity IAP's UnityEngine.Purchasing.Security.IPurchaseReceipt (billing is not rebuilt).
using System;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// One validated purchase in a receipt.
    /// </summary>
    public interface IPurchaseReceipt
    {
        string transactionID { get; }

        string productID { get; }

        DateTime purchaseDate { get; }
    }
}
