/// <summary>
///  тип офсетирования
/// </summary>
public enum OffsetIphoneXSide {
    /// <summary>
    /// None is 0, so a default value means no offset side.
    /// </summary>
    None, 
    Left,
    Right,
}
