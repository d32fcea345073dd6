/// <summary>
/// Named hit types passed to IBrickState.TakeHit. The literal types are 1 match, 2 side of a
/// match, 3 effects and boosts, 4 forced.
/// </summary>
public static class HitType
{
    /// <summary>
    /// The side hit (2) that a match gives its neighbours: line, colour bomb and bomb states ignore
    /// it as literal 2, simple, sprawler and timer-bomb states as BOMB.
    /// </summary>
    public const int BOMB = 2;

    /// <summary>
    /// The only hit a swissknife brick reacts to, and the one that levels a sprawler up. No caller
    /// passes it yet, so it is kept apart from the literal types 1-4.
    /// </summary>
    public const int CANNON = 5;
}
