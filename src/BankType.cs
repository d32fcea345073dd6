/// <summary>
/// Bank item types (BankLibItem.type), as BankLibrary.Type. Hard is the plain crystal pack shown by
/// the bank window.
/// </summary>
public static class BankType
{
    public const int Hard = (int)BankLibrary.Type.Simple;
    public const int FirstPayOffer = (int)BankLibrary.Type.FirstPay;
}
