/// <summary>
///  Object Side.
/// </summary>
public enum ObjectSide {
    /// <summary>
    /// Top = 0, then clockwise round the eight directions to UpperLeft = 7; Center = 8 lies outside
    /// that ring.
    /// </summary>
    Top,
    UpperRight,
    Right,
    LowerRight,
    Bottom,
    LowerLeft,
    Left,
    UpperLeft,
    Center
}
