/// <summary>
/// Fail reasons passed to LevelData.SetFailedRestrictionType, named after RestrictionType.
/// </summary>
public static class LevelFailedRestrictionType
{
    /// <summary>
    /// No move left after the allowed reshuffles.
    /// </summary>
    public const int DeadLock = RestrictionType.DEADLOCK;
}
