/*
 * Wraps Unity Purchasing for consumable store products. A lazily created singleton registers every
 * bank item that has a store identifier, starts purchases and validates completed receipts
 * locally. It reports outcomes through OnPurchaseProcessed and a billing server callback. Buy
 * records the requested bank id in _bankId, which ProcessPurchase and OnPurchaseFailed later read.
 * Every path through ProcessPurchase returns Complete, so the store always treats the transaction
 * as finished.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using Garmerel.Server;
using System;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine.Purchasing.Security;

public class IAPManager : IStoreListener {
	public Action<int, string, PurchaseResult> OnPurchaseProcessed;

	public IStoreController storeController;          // The Unity Purchasing system.
	public IExtensionProvider storeExtensionProvider; // The store-specific Purchasing subsystems.

	private static IAPManager _instance;

	/// <summary>
	/// Created on first access; later accesses return the same instance.
	/// </summary>
	public static IAPManager Instance {
		get {
			if (_instance == null)
				_instance = new IAPManager();
			return _instance;
		}
	}

	public int ForgottenPurchase { get; set; }
	/// <summary>
	/// Blocks repeat initialisation while a request is pending. Both init callbacks clear it, so a
	/// failed initialisation can be retried.
	/// </summary>
	private bool _initializationActivated;
	private int _bankId;

	public IAPManager() {
	}

	public void InitializePurchasing() {
		if (_initializationActivated)
			return;
		_initializationActivated = true;
		if (IsInitialized()) {
			Debug.Log("IAPManager: Purchasing has already been initialized");
			return;
		}

		UnityPurchasing.Initialize(this, Builder());
	}

	private ConfigurationBuilder Builder() {
		// Configures the standard module for the Google Play store.
		var module = StandardPurchasingModule.Instance(AppStore.GooglePlay);
		var builder = ConfigurationBuilder.Instance(module);
		builder.AddProducts(ProductsFromLibrary());
		return builder;
	}

	private List<ProductDefinition> ProductsFromLibrary() {
		List<ProductDefinition> products = new List<ProductDefinition>();
		// Items with an empty store identifier are skipped; all the others are registered as
		// consumables.
		foreach (BankLibItem item in BankLibrary.Instance.Items) {
			if (string.IsNullOrEmpty(item.StoreIdentifier))
				continue;
			products.Add(new ProductDefinition(item.StoreIdentifier, ProductType.Consumable));
		}

		return products;
	}

	public bool IsInitialized() {
		// Only say we are initialized if both the Purchasing references are set.
		return storeController != null && storeExtensionProvider != null;
	}

	public bool Buy(string storeSpecificId, int bankId) {
		_bankId = bankId;

		// The store id to bank id mapping is saved before the initialisation check, so it persists
		// even when no purchase starts. An existing key keeps its first bank id.
		if (!UserData.Instance.purchases.UserPurchases.ContainsKey(storeSpecificId))
			UserData.Instance.purchases.UserPurchases.Add(storeSpecificId, bankId);
		UserData.Instance.Save();

		if (!IsInitialized()) {
			Debug.Log("IAPManager: Buy FAIL. Not initialized.");
			WindowsManager.Instance.ShowAlertWindow(Localization.Instance.locale.alerts.noInternet.title,
				Localization.Instance.locale.alerts.noInternet.description);
			return false;
		}

		// True means the purchase only started. The outcome arrives later through ProcessPurchase
		// or OnPurchaseFailed.
		Product product = storeController.products.WithID(storeSpecificId);
		if (product != null && product.availableToPurchase) {
			Debug.Log(string.Format("IAPManager: Purchasing product asychronously: {0}", product.definition.id));
			storeController.InitiatePurchase(product);
			return true;
		}

		Debug.LogError("IAPManager: BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
		return false;
	}


	public void RestorePurchases() {
		if (!IsInitialized()) {
			Debug.Log("IAPManager: RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Restoring runs only on iPhone and macOS players; other platforms just log.
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer) {
			Debug.Log("IAPManager: RestorePurchases started ...");

			var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
			apple.RestoreTransactions((result) => {
				Debug.Log("IAPManager: RestorePurchases continuing: " + result +
					". If no further messages, no purchases available to restore.");
			});
		} else {
			Debug.Log("IAPManager: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
		Debug.Log("IAPManager: initialized");
		storeController = controller;
		storeExtensionProvider = extensions;
		_initializationActivated = false;
	}


	public void OnInitializeFailed(InitializationFailureReason error) {
		Debug.Log("IAPManager: OnInitializeFailed InitializationFailureReason:" + error);
		_initializationActivated = false;
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
		var success = false;
		Debug.Log(string.Format("IAPManager: ProcessPurchase: PASS. Product: {0}", args.purchasedProduct.definition.id));

		try {
			// Only Google Play receipts set success. For each one, a bank id still at 0 is looked
			// up from the catalogue by product id before reporting and logging.
			var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
			var result = validator.Validate(args.purchasedProduct.receipt);

			foreach (IPurchaseReceipt productReceipt in result) {
				GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
				if (null != google) {
					success = true;
					Debug.Log("IAPManager: Verify receipt for " + google.productID);
					if (_bankId == 0)
						_bankId = BankLibrary.Instance.GetItemByStoreId(google.productID).id;
					OnPurchaseProcessed?.Invoke(_bankId, google.productID, PurchaseResult.success);
					LogPurchase(google.productID, google.packageName, google.purchaseToken);
					LogPurchaseToThirdPartyServices(args.purchasedProduct);
				}
			}
		} catch (IAPSecurityException e) {
			Debug.LogError("IAPManager: Invalid receipt. " + e);
			OnPurchaseProcessed?.Invoke(_bankId, args.purchasedProduct.definition.storeSpecificId, PurchaseResult.failure);
			return PurchaseProcessingResult.Complete;
		} catch (Exception e) {
			Debug.LogError(e);
		}

		// With no recognised receipt and no known bank id, a placeholder is logged and nothing is
		// notified. Otherwise success is reported for the remembered bank item, with pending
		// placeholders sent to billing.
		if (!success) {
			Debug.LogWarning("IAPManager: purchase result pending or something like that");
			if (_bankId == 0) {
				LogPurchase("unknow", "pending", "pending");
				return PurchaseProcessingResult.Complete;
			}

			var storeIdentifier = BankLibrary.Instance.GetItem(_bankId).StoreIdentifier;

			OnPurchaseProcessed?.Invoke(_bankId, storeIdentifier, PurchaseResult.success);

			LogPurchase(storeIdentifier, "pending", "pending");
		}

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {

		// A cancellation by the user logs at info level and is reported as cancel; every other
		// reason logs an error and is reported as failure.
		if (failureReason == PurchaseFailureReason.UserCancelled) {
			Debug.Log(String.Format("IAPManager: OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
			product.definition.storeSpecificId, failureReason));
		} else {
			Debug.LogError(String.Format("IAPManager: OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
			product.definition.storeSpecificId, failureReason));
		}


		if (OnPurchaseProcessed != null) {
			var result = failureReason == PurchaseFailureReason.UserCancelled ? PurchaseResult.cancel : PurchaseResult.failure;
			OnPurchaseProcessed(_bankId, product.definition.storeSpecificId, result);
		}
	}	

	/// <summary>
	/// The billing callback is sent even when _bankId is 0; an error is only logged first.
	/// </summary>
	public void LogPurchase(string productStoreSpecificId, string packageName, string purchaseToken) {
		if (_bankId == 0)
			Debug.LogError($"RequestBilling.Callback wrong data: bankId: {_bankId}, productStoreSpecificId: {productStoreSpecificId}, packageName: {packageName}, purchaseToken: {purchaseToken}");
		RequestBilling.Callback(purchaseToken, packageName, productStoreSpecificId, _bankId);
	}

	/// <summary>
	/// Parses the receipt JSON and sends its payload receipt id and user id, with an empty package
	/// name.
	/// </summary>
	public void LogPurchase(Product amzProduct) {
		var amazonReceipt = JsonUtility.FromJson<AmazonReceipt>(amzProduct.receipt);

		if (_bankId == 0)
			Debug.LogError($"RequestBilling.Callback wrong data: bankId: {_bankId}, productStoreSpecificId: {amzProduct.definition.storeSpecificId}, packageName: {string.Empty}, purchaseToken: {amazonReceipt.payload.receiptId}");
		Debug.LogWarning($"RequestBilling.Callback data: bankId: {_bankId}, productStoreSpecificId: {amzProduct.definition.storeSpecificId}, packageName: {string.Empty}, purchaseToken: {amazonReceipt.payload.receiptId}");
		RequestBilling.Callback(amazonReceipt.payload.receiptId, string.Empty, amzProduct.definition.storeSpecificId, _bankId, amazonReceipt.payload.userId);
	}

	void LogPurchaseToThirdPartyServices(Product product) {
		LogAppsFlyerPurchase(product);
	}

	void LogFbPurchase(Product product) {
		Facebook.Unity.FB.LogPurchase((float)product.metadata.localizedPrice, product.metadata.isoCurrencyCode, null);
	}

	public void LogFbPurchase(string storeId) {
		// Reads storeController, so it depends on initialisation having completed; an unknown
		// store id does nothing.
		var product = storeController.products.WithStoreSpecificID(storeId);
		if (product == null)
			return;

		LogFbPurchase(product);
	}

	void LogAppsFlyerPurchase(Product product) {
		// The currency is set before revenue is sent. The price uses invariant culture so the
		// decimal separator stays a dot on any device locale.
		AppsFlyerHelper.SetCurrency(product.metadata.isoCurrencyCode);
		var amount = product.metadata.localizedPrice.ToString(CultureInfo.InvariantCulture);
		var storeId = product.definition.storeSpecificId;
		AppsFlyerHelper.SendRevenue(amount, storeId);
		AppsFlyerHelper.LogFirstPayment(amount, storeId);
	}
}
