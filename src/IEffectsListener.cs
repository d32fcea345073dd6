/*
 * Receives board effect events so a listener can react to each one: shuffles, line, cross and
 * color-bomb hits, rockets, rotations and more, each passing the cells, epicenter and timing data
 * involved. Start and end calls come in pairs, matched by an int id for rotations and
 * distillations and by a separate completion call for shuffles.
 */
using System.Collections.Generic;

public interface IEffectsListener {
    void OnBoostShuffle();
    void OnShuffle(List<BrickData> bricks);
    void OnShuffleComplete();
    void OnShovel();
    void OnCutChains(List<PincerEffectData> pincersData);
    void OnSwatter(List<CellData> cells, List<int> delays);
    /// <summary>
    /// The default lineHitType is a constant copied into each caller at compile time, so changing
    /// EffectsManager.LINE_HIT_TYPE_COMMON needs those callers rebuilt.
    /// </summary>
    void OnLineHit(bool isVertical, CellData epicenter, int duration, int lineHitType = EffectsManager.LINE_HIT_TYPE_COMMON);
    void OnLargeCrossHit(CellData epicenter);
    void OnColorBombHit(List<CellData> cells, List<int> delays, CellData epicenter, ColorLibItem color);
    void OnPie(CellData epicenter, int horDirection, int verDirection, int maxDistance);
    void OnBoomerang(CellData epicenter, List<CellData> bounceCells, List<int> bounceTimes);
    /// <summary>
    /// id ties this rotation to its later OnRotationComplete call.
    /// </summary>
    void OnRotation(CellData epicenter, List<int> indexes, List<CellData> targetCells, int id);
    void OnRotationComplete(int id);
    void OnFreeSwap(CellData fromCell, CellData toCell);
    void OnMacheteTransform(CellData cell);
    void OnRocket(bool isVertical, bool isReversed, CellData epicenter, CellData upToCell);
    void OnSlingShot(CellData cell);
    void OnHitEverything(CellData epicenter);
    void SetScoreRedirection(List<CellData> cells, CellData mainCell);
    void OnFan(List<CellData> affectedCells);
    void OnLocustReset();
    void OnBombStateChange(bool hasReadyBomb);
    void OnSprawlLine(List<CellData> affectedCells, List<int> timings);
    void OnFeedWhale(WhaleCED targetWhale, List<CellData> matchCells, int whaleFeedDelay);
    /// <summary>
    /// id links to OnDistillationEnd for the same distillation.
    /// </summary>
    void OnDistillation(CellData cell, ColorLibItem color, int duration, int id);
    void OnDistillationEnd(int id);
    void OnRewind();
    void OnSwissknifeHit(List<CellData> cells, List<int> delays, CellData epicenter, ColorLibItem color);
    void OnDarts(List<CellData> cells, List<int> delays);
    void OnLanternHit(CellData epicenterCell);
    void OnCircleBoom(CellData epicenterCell, int radius);
    void OnLineHitCellBlast(CellData cell);
}
