/// <summary>
/// Names the kind of the last special offer: Targeting or FirstPay.
/// </summary>
public enum LastSpecialOfferType {
    Targeting,
    FirstPay
}
