/// <summary>
/// Restriction types that LevelData.ContinuePlayWithBoost resolves (RestrictionType).
/// </summary>
public static class SpecialObjectiveType
{
    /// <summary>
    /// The timer bombs get their turns reset.
    /// </summary>
    public const int TIMER_BOMB = RestrictionType.BOMB;
}
