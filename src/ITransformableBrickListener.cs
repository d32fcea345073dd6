/// <summary>
/// Notified when a brick becomes a line, bomb, color bomb, boomerang or pie, plus animation.
/// </summary>
public interface ITransformableBrickListener {
    void OnBrickStateTransformedToLine();
    void OnBrickStateTransformedToBomb();
    void OnBrickStateTransformedToColorBomb();
    void OnBrickStateTransformedToBoomerang();
    void OnBrickStateTransformedToPie();
    void OnTransformAnimation(CellData cell);
}
