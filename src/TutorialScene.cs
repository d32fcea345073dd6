/// <summary>
/// Scene of tutorial (to display different things in different scenes)
/// </summary>
public enum TutorialScene {
    /// <summary>
    /// Values are explicit, so reordering members does not change them; Unknow = 0 is the default.
    /// </summary>
    Unknow = 0,
    LocationUI = 1,
    Level = 2
}
