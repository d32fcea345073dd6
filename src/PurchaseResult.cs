/// <summary>
/// How an in-app purchase ended (IAPManager.OnPurchaseProcessed).
/// </summary>
public enum PurchaseResult
{
    success,
    failure,
    cancel
}
