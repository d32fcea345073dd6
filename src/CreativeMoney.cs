/// <summary>
/// Currency ids by their role: the soft money is the paws (MoneyType.Paw).
/// </summary>
public static class CreativeMoney
{
    public const int SOFT = 1;
}
