// Stand-in for Unity IAP's UnityEngine.Purchasing.Extension.IPurchasingModule (billing is not rebuilt).
namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// A store module handed to ConfigurationBuilder.Instance.
    /// </summary>
    public interface IPurchasingModule
    {
    }
}
