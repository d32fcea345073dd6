/// <summary>
/// Kinds of MoveData found by SwapSearchManager, the same values as MoveData.TYPE_*.
/// </summary>
public static class MoveType
{
    /// <summary>
    /// A swap that makes a match (hint shows the matching bricks).
    /// </summary>
    public const int Swap = MoveData.TYPE_MATCH;

    /// <summary>
    /// A colour bomb or swissknife with a partner, or two specials (hint shows both bricks).
    /// </summary>
    public const int Custom2 = MoveData.TYPE_COMBO;

    /// <summary>
    /// A boomerang or pie swiped onto any destructible neighbour (hint shows the special only).
    /// </summary>
    public const int Custom1 = MoveData.TYPE_SWIPE;
}
