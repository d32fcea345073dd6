public static class CurrencyHelper
{
    /// <summary>
    /// Currency ids of the player's money, as MoneyType.
    /// </summary>
    public static class Currency
    {
        public const int paw = 1;
        public const int crystal = 2;
        public const int key = 3;
    }
}
