/// <summary>
/// Vertical or horizontal orientation; Vertical is the default, with value zero.
/// </summary>
public enum ObjectOrientation {
    Vertical,
    Horizontal,
}
