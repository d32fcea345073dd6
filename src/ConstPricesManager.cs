public static class ConstPricesManager
{
    /// <summary>
    /// Boost ids sold to continue a failed level.
    /// </summary>
    public enum BoostPrices
    {
        /// <summary>
        /// The locust spray (BoostLibrary.ID_LOCUST_SPRAY), offered when the locust fails the level.
        /// </summary>
        Fail = 19
    }

    /// <summary>
    /// Currency ids of drops, as MoneyType.
    /// </summary>
    public enum DropCurrencyType
    {
        Crystals = 2,
        Keys = 3
    }
}
