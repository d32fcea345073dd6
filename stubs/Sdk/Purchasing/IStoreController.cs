// Stand-in for Unity IAP's UnityEngine.Purchasing.IStoreController, IExtensionProvider and IAppleExtensions (billing is not rebuilt).
using System;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The initialized store: its products and the way to buy one.
    /// </summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    /// <summary>
    /// Marks a store-specific extension.
    /// </summary>
    public interface IStoreExtension
    {
    }

    /// <summary>
    /// Store-specific extensions of the initialized store.
    /// </summary>
    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    /// <summary>
    /// Apple's extension; restoring answers through the callback.
    /// </summary>
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }
}
