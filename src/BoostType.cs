/// <summary>
/// Boost ids (BoostLibrary) by the effect the player sees.
/// </summary>
public static class BoostType
{
    /// <summary>
    /// The watergun, the boost the tutorial points at as "Boost 10".
    /// </summary>
    public const int Water = BoostLibrary.ID_ACTION_TRANSFORM_TO_LINE;

    /// <summary>
    /// The extra timer-bomb turns that continue a level failed by a bomb.
    /// </summary>
    public const int RedBomb = BoostLibrary.ID_ADDITIONAL_TIMERBOMB_TURNS;
}
