/// <summary>
/// Object position mode
/// </summary>
public enum ObjectPositionMode {
    /// <summary>
    /// Members run from nearest to farthest, VeryClose = 0 to Far = 3; inserting a member shifts
    /// the later values.
    /// </summary>
    VeryClose,
    Close,
    Middle,
    Far,
}
