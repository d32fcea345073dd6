/*
 * Draws board effects on the field view. Load registers the view as the effects manager's
 * listener, and each callback turns an effect event into an animation pushed onto animUpdater, an
 * ImpactFrom call (sometimes delayed), or nothing. Shuffle and rotation keep state between a start
 * call and its completion call: OnShuffle stores the bricks and animation that OnShuffleComplete
 * later finishes and clears, and rotation animations are held by id until OnRotationComplete. Load
 * also shrinks the field on large screens and publishes the resulting scale through
 * BaseFieldView.FieldScaleMultipiller.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class FieldView : BaseFieldView, IEffectsListener {
    private const float FIELD_SCALE_DEFAULT = 1f;
    private const float FIELD_SCALE_LARGE_DIAGONAL = 0.75f;
    private List<BrickData> _shuffleBricks;
    private ShuffleAnimation _shuffleAnimation;
    /// <summary>
    /// Keyed by the effect id passed to OnRotation and removed by OnRotationComplete, so an id must
    /// not be reused while its rotation is still stored, or Add throws.
    /// </summary>
    private readonly Dictionary<int, RotationAnimation> _rotationAnimations = new Dictionary<int, RotationAnimation>();

    public override void Load() {
        base.Load();

        _field.effectsManager.listener = this;

        // A bomb may already be ready when the view loads, so the state is replayed once here
        // instead of waiting for a change event.
        if (_field.timerBombManager.HasReadyToBlowBomb) {
            OnBombStateChange(true);
        }

        BaseFieldView.FieldScaleMultipiller = FIELD_SCALE_DEFAULT;
        // Screens with a diagonal of 9.7 or more get the smaller 0.75 scale; all others keep 1.
        float fieldScale = DevicesOffsetsUtil.diagonalSize >= 9.7 ? FIELD_SCALE_LARGE_DIAGONAL : FIELD_SCALE_DEFAULT;
        transform.localScale = new Vector3(fieldScale, fieldScale, 1);
        // With a default of 1 this reduces to fieldScale itself, e.g. 0.75 on a 10-inch device, 1
        // elsewhere.
        BaseFieldView.FieldScaleMultipiller = (FIELD_SCALE_DEFAULT - (FIELD_SCALE_DEFAULT - fieldScale)) / FIELD_SCALE_DEFAULT;
    }

    public void OnBoostShuffle() {
    }

    /// <summary>
    /// Every shuffled brick must already have a view in _brickViewsByBrick, or the lookup throws.
    /// </summary>
    public void OnShuffle(List<BrickData> bricks) {
        _shuffleBricks = bricks;

        for (var i = 0; i < _shuffleBricks.Count; i++) {
            BrickView brickView = _brickViewsByBrick[_shuffleBricks[i]];
            // The bricks are moved to the "shuffle" sorting layer for the animation, and
            // OnShuffleComplete puts them back on "Default".
            brickView.SetSortingLayer("shuffle");
        }
        _shuffleAnimation = new ShuffleAnimation();
        _shuffleAnimation.Init(bricks,
                               _brickViewsByBrick,
                               3000,
                               _middleX,
                               _middleY);

        animUpdater.Push(_shuffleAnimation);
    }

    public void OnShuffleComplete() {
        // Runs against the list stored by OnShuffle, so OnShuffle must be called first.
        foreach (BrickData brick in _shuffleBricks) {
            brick.listener.OnBrickPositionChange(false);
        }

        // If the animation is still running, it is snapped to its end and unplugged from the
        // updater before the reference is dropped.
        if (_shuffleAnimation != null && !_shuffleAnimation.IsComplete()) {
            _shuffleAnimation.ForceComplete();
            if (_shuffleAnimation.IsPlugedIn) {
                animUpdater.Remove(_shuffleAnimation);
            }
        }

        _shuffleAnimation = null;

        for (var i = 0; i < _shuffleBricks.Count; i++) {
            BrickView brickView = _brickViewsByBrick[_shuffleBricks[i]];
            brickView.SetSortingLayer("Default");
        }
    }

    public void OnShovel() {
    }

    public void OnCutChains(List<PincerEffectData> pincersData) {
    }

    public void OnSwatter(List<CellData> cells, List<int> delays) {
    }

    /// <summary>
    /// Cells are 60 units apart, with rows going down the negative y axis; e.g. col 2, row 3 gives
    /// (120, -180). Type 0 plays the plain line hit; any other value plays the lantern variant.
    /// Vertical lines are the same sprite turned 90 degrees.
    /// </summary>
    public void OnLineHit(bool isVertical, CellData epicenter, int duration, int lineHitType) {
        if (lineHitType == 0) {
            var anim = new LineHitAnimation();
            anim.Init(duration);
            anim.SetPosition(epicenter.col * 60, -epicenter.row * 60);
            anim.SetRotation(isVertical ? 90 : 0);
            animUpdater.Push(anim);
        } else {
            var anim = new LanternHitAnimation();
            anim.Init(duration);
            anim.SetPosition(epicenter.col * 60, -epicenter.row * 60);
            anim.SetRotation(isVertical ? 90 : 0);
            animUpdater.Push(anim);
        }
    }

    public void OnLargeCrossHit(CellData epicenter) {
    }

    public void OnColorBombHit(List<CellData> cells, List<int> delays, CellData epicenter, ColorLibItem color) {
        var anim = new ColorBombHitAnimation();
        anim.Init(cells, delays, epicenter, color, animUpdater, "jam");
        animUpdater.Push(anim);
        // Delays and cells are paired by index, so cells needs at least as many entries as delays;
        // each cell gets its own ImpactFrom(cell, 2.5, 4) at its delay.
        for (var i = 0; i < delays.Count; i++) {
            timeLineManager.Add(delays[i], param => ImpactFrom((CellData)param[0], (float)param[1], (float)param[2]), new object[] { cells[i], 2.5f, 4f });
        }
    }

    public void OnPie(CellData epicenter, int horDirection, int verDirection, int maxDistance) {
        var anim = new PieAnimation();
        anim.Init(epicenter, horDirection, verDirection, maxDistance);
        animUpdater.Push(anim);
    }

    public void OnBoomerang(CellData epicenter, List<CellData> bounceCells, List<int> bounceTimes) {
        var anim = new BoomerangAnimation();
        anim.Init(epicenter, bounceCells, bounceTimes);
        animUpdater.Push(anim);
    }

    public void OnRotation(CellData epicenter, List<int> indexes, List<CellData> targetCells, int id) {
        var anim = new RotationAnimation();
        _rotationAnimations.Add(id, anim);
        anim.Init(epicenter, indexes, targetCells, _brickViewsByBrick, _cellViewsByCell);
        animUpdater.Push(anim);
    }

    public void OnRotationComplete(int id) {
        _rotationAnimations.Remove(id);
    }

    public void OnFreeSwap(CellData fromCell, CellData toCell) {
    }

    public void OnMacheteTransform(CellData cell) {
    }

    public void OnRocket(bool isVertical, bool isReversed, CellData epicenter, CellData upToCell) {
    }

    /// <summary>
    /// Spawns the stone prefab at the cell's position in the animation layer, then a coroutine
    /// applies the impact after 0.7 s and destroys the object.
    /// </summary>
    public void OnSlingShot(CellData cell) {
        var anim = Resources.Load<GameObject>("Level/stone");
        var aO = Instantiate(anim, LevelScreen.Instance.GetFieldView().animationLayer);
        aO.transform.localScale = new Vector3(100.0f, 100.0f);
        aO.transform.localPosition = new Vector3(cell.col * 60, -cell.row * 60);

        StartCoroutine(OnSlingShotComplete(cell, aO));
    }

    private System.Collections.IEnumerator OnSlingShotComplete(CellData cell, GameObject anim) {
        yield return new WaitForSeconds(.7f);
        ImpactFrom(cell, 50, 2);
        Destroy(anim);
    }

    public void OnHitEverything(CellData epicenterCell) {
        ImpactFrom(epicenterCell, 100, 1);
    }

    public void SetScoreRedirection(List<CellData> cells, CellData mainCell) {
    }

    public void OnFan(List<CellData> affectedCells) {
    }

    public void OnLocustReset() {
    }

    public void OnBombStateChange(bool hasReadyBomb) {
    }

    public void OnSprawlLine(List<CellData> affectedCells, List<int> timings) {
    }

    public void OnFeedWhale(WhaleCED targetWhale, List<CellData> matchCells, int whaleFeedDelay) {
    }

    public void OnDistillation(CellData cell, ColorLibItem color, int duration, int id) {
    }

    public void OnDistillationEnd(int id) {
    }

    public void OnRewind() {
    }

    public void OnSwissknifeHit(List<CellData> cells, List<int> delays, CellData epicenter, ColorLibItem color) {
    }

    public void OnDarts(List<CellData> cells, List<int> delays) {
    }

    public void OnLanternHit(CellData epicenterCell) {
    }

    /// <summary>
    /// Both arguments grow with the radius: for radius 2, the first is 80 scaled by a random 0.7 to
    /// 1.3 (56 to 104), and the second is 2 - 0.64 = 1.36.
    /// </summary>
    public void OnCircleBoom(CellData epicenterCell, int radius) {
        ImpactFrom(epicenterCell, 40 * radius * UnityEngine.Random.Range(0.7f, 1.3f), 2 - radius * 0.32f);
    }

    public void OnLineHitCellBlast(CellData cell) {
        ImpactFrom(cell, 10, 2);
    }
}
