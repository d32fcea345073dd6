/// <summary>
/// Receives field events: bricks added, removed or blown, match and time-bomb blasts, swaps,
/// stability states and feeding.
/// </summary>
public interface IFieldDataListener {
    void OnFieldBrickAdded(BrickData brick);
    void OnFieldBrickRemoved(BrickData brick);
    void OnBrickBlow(BrickData brick);
    void OnMatchBlow(BaseMatchData matchData);
    void OnTimeBombBoom(BrickData brick);
    void OnStable();
    void OnTempStable();
    void OnSwap();
    void OnFeedBelka(CellData fromCell, CellData middleBody, float conditionTime);
}
