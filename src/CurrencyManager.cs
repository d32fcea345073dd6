public static class CurrencyManager
{
    /// <summary>
    /// Currency ids of the player's money, as MoneyType: soft money is the paws, hard the crystals.
    /// </summary>
    public static class Currency
    {
        public const int Soft = 1;
        public const int Hard = 2;
        public const int Key = 3;
    }
}
