// Stand-in for Unity IAP's UnityEngine.Purchasing.Security.IPurchaseReceipt (billing is not rebuilt).
namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// One validated purchase in a receipt.
    /// </summary>
    public interface IPurchaseReceipt
    {
    }
}
