/// <summary>
/// The eight steps a boomerang can take; BoomerangPredictivePath turns each into a
/// BoomerangDirectionData.
/// </summary>
public enum BoomerangDirection
{
    Top,
    UpperRight,
    Right,
    LowerRight,
    Bottom,
    LowerLeft,
    Left,
    UpperLeft
}
