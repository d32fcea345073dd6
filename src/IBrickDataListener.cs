/// <summary>
/// View side of a brick (BrickView), set as BrickData.listener. Every call site checks for null,
/// so bricks run without a view.
/// </summary>
public interface IBrickDataListener
{
    void OnBrickPositionChange(bool fromGenerator = false);
    void OnBrickLand(int passedCellCount);
    void OnColorChanged();
    void ShowHint();
    void OnBrickBlow(bool isForcedSimple);
    void OnBrickElementAdded(IBrickElement element);
    void OnBrickElementRemoved(IBrickElement element);
    void OnBrickHit();
    void OnBrickIsPrimaryInSwap();
    void OnStateSpecificDataChanged();
    void TryUpdateConditionPanel(int colorId);
}
