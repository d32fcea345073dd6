/// <summary>
/// Boost ids offered when a level runs out of turns.
/// </summary>
public enum eBoost
{
    /// <summary>
    /// The extra turns (BoostLibrary.ID_EXTRA_TURNS).
    /// </summary>
    MAGIC_HAND = BoostLibrary.ID_EXTRA_TURNS
}
