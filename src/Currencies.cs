public static class Currencies
{
    /// <summary>
    /// Currency ids as they stand in drops (DropDataCurrency.currency), as MoneyType.
    /// </summary>
    public static class Currency
    {
        public const int CRYSTALS = 2;
    }
}
