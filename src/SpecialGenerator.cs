public static class SpecialGenerator
{
    /// <summary>
    /// Why a level failed, as LevelData.SetFailedRestrictionType takes it (RestrictionType).
    /// </summary>
    public static class PlayRestrictionType
    {
        public const int FailedByLocust = RestrictionType.LOCUST;
        public const int FailedByTimerBomb = RestrictionType.BOMB;
    }
}
