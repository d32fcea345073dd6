/// <summary>
/// Currency ids by their role: the soft money is the crystals (MoneyType.Crystal).
/// </summary>
public static class CreativeMoney
{
    public const int SOFT = MoneyType.Crystal;
}
