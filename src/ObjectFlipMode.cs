/// <summary>
/// Object Flip.
/// </summary>
public enum ObjectFlipMode {
    /// <summary>
    /// Left is 0 and Right is 1; reordering changes any stored integer value.
    /// </summary>
    Left,
    Right,
}
