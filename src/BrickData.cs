/*
 * Holds the runtime model of one brick on a field: its resting cell, its behaviour state, one
 * optional attached element, flags and the falling motion. Load builds the state from fresh
 * parameters or from a snapshot made by SaveToObject. MakeFall or StartFallFromGenerator start a
 * fall, UpdateFall advances it each tick until a caller's handler takes over, and Land or
 * FixToCell fix the brick in a cell again. Hits reach the state through TakeHit unless hit locks
 * are held. Init must run before any fall because every brick shares the static fall constants,
 * and Clear resets the object so it can be loaded again.
 */
using System;

using UnityEngine;

public class BrickData
{
    /// <summary>
    /// Fall tuning shared by all bricks and set by Init from client settings; distances are in
    /// rows.
    /// </summary>
    static float _maxFallVel;
    static float _fallAcc;
    /// <summary>
    /// _fallAccTime is the time at which speed reaches the cap, and _fallAccDist is the distance
    /// covered by then, so the fall grows linearly after that point.
    /// </summary>
    static float _fallAccTime;
    static float _fallAccDist;

    IBrickState _state;
    /// <summary>
    /// TakeHit does nothing while this count is above zero, so each AddHitLock needs its own
    /// RemoveHitLock.
    /// </summary>
    int _hitLockCount;

    public FieldData field;

    public BrickLibItem libItem;

    public PortalData lastPassedPortal;
    public int passedPortalCount;

    public int generationTimeStamp;

    public CellData sourceCell;
    public CellData destCell;
    public float floatRow;
    public float floatCol;

    public bool isColored;
    public ColorLibItem color;

    public bool isRandomlyColored;
    public bool blocksFX;
    public bool unmatchable;
    public bool isIndestructible;
    public bool reactsToPreswap;

    public bool fallIsActive;
    /// <summary>
    /// Time and distance since the current acceleration run began; the deduction is the distance
    /// used by earlier chained segments, and the target is the total distance at which the current
    /// segment ends.
    /// </summary>
    int _fallTotalTime;
    float _fallTotalDist;
    float _fallDistDeduction;
    float _fallTargetTotalDist;
    /// <summary>
    /// Column step per row on a diagonal fall, zero when straight; the portal phase is 0 without a
    /// portal, 1 before the jump and 2 after it.
    /// </summary>
    int _fallXSign;
    int _fallPortalPhase;
    /// <summary>
    /// A generator fall has no source cell, so its row is measured from the cell above the
    /// destination.
    /// </summary>
    bool _fallGenerationMode;

    public bool hasMark;
    public bool hasStar;
    public bool hasAditionalTime;
    public bool isRune;
    public bool isCaterpillar;
    public bool isLocust;
    public bool isTimerBomb;
    public bool isBailer;

    public IBrickAirborneListener airborneListener;
    public IBrickDataListener listener;

    /// <summary>
    /// Null while the brick is falling.
    /// </summary>
    CellData _fixedCell;

    public static void Init()
    {
        _maxFallVel = SettingsLibrary.Instance.client.brickFallMaxVelocity;
        _fallAcc = SettingsLibrary.Instance.client.brickFallAcceleration;
        // Example: acceleration 0.5 and max velocity 2 give an acceleration time of 4 and a
        // distance of 0.5 * 4 * (1 + 2) = 6 rows.
        _fallAccTime = _maxFallVel / _fallAcc;
        _fallAccDist = _fallAcc * _fallAccTime * (1 + 0.5f * _fallAccTime);
    }

    public void Load(BrickParams source, FieldData field)
    {
        this.field = field;

        libItem = BrickLibrary.Instance.GetItem(source.id);

        // Saved parameters nest the state's and the element's own parameters, as SaveToObject
        // writes them; fresh parameters go to the state factory as they are.
        if (source.isSaved)
            LoadFromObject(source);
        else
        {
            _state = BrickStateFactory.PopBrickState(source, this);
            generationTimeStamp = field.level.timeLineManager.CurrentTime;
        }
    }

    private void LoadFromObject(BrickParams source)
    {
        _state = BrickStateFactory.PopBrickState(source.state, this);
        generationTimeStamp = field.level.timeLineManager.CurrentTime;

        if (source.element != null)
            field.SpawnBrickElement(this, source.element);
    }

    public IBrickState State
    {
        get
        {
            return _state;
        }
    }

    public IBrickElement Element
    {
        get
        {
            return _brickElement;
        }
    }

    public bool TestIsValidForFall(bool diagonalMode, bool conrinueMode = false)
    {
        return !isCaterpillar;
    }

    public bool WinEffect;
    public void TakeHit(int type, ColorLibItem color = null)
    {
        if (_hitLockCount > 0)
            return;

        if (WinEffect)
        {
            WinEffect = false;
            // The one-shot flag is cleared first, and crystals spawn at the view of the fixed
            // cell, so the brick must be resting in a cell.
            var pos = LevelScreen.Instance.GetFieldView().GetCellView(FixedCell).backLayer.position;
            LevelScreen.Instance.SpawnCrystalsAfterBlowGem(pos);
        }

        State.TakeHit(type, color);
    }

    public void MakeFall(CellData toCell, bool diagonalMode, bool continueMode, bool portalMode)
    {
        // Chains a new segment onto a running fall: the old destination becomes the source and the
        // distance so far becomes the deduction, so floatRow moves on without a jump. Example: a
        // segment from row 2 to 3 ends at target 1; continuing to row 5 sets deduction 1 and
        // target 3, giving floatRow = 3 + dist - 1.
        if (continueMode)
        {
            var oldSign = _fallXSign;

            sourceCell = destCell;
            destCell = toCell;
            _fallDistDeduction = _fallTargetTotalDist;
            _fallTargetTotalDist += portalMode ? 1 : destCell.row - sourceCell.row;
            _fallXSign = diagonalMode ? toCell.col - sourceCell.col : 0;
            _fallPortalPhase = 0;
            _fallGenerationMode = false;

            // A change of horizontal direction restarts the acceleration from the new source cell
            // and snaps the float position to it.
            if (_fallXSign != oldSign)
            {
                _fallTotalTime = 0;
                _fallTotalDist = 0f;
                _fallTargetTotalDist = portalMode ? 1 : destCell.row - sourceCell.row;
                _fallDistDeduction = 0f;
                floatRow = sourceCell.row;
                floatCol = sourceCell.col;

                if (listener != null)
                    listener.OnBrickPositionChange();
            }
        }
        else
        {
            if (airborneListener != null)
                airborneListener.OnAirborne();

            sourceCell = FixedCell;
            destCell = toCell;
            _fixedCell = null;
            fallIsActive = true;
            _fallTotalTime = 0;
            _fallTotalDist = 0f;
            _fallTargetTotalDist = portalMode ? 1 : destCell.row - sourceCell.row;
            _fallXSign = diagonalMode ? toCell.col - sourceCell.col : 0;
            _fallDistDeduction = 0f;
            _fallPortalPhase = 0;
            _fallGenerationMode = false;
        }

        // The portal segment is split in halves: phase 1 runs half a row into the source cell's
        // bottom portal, then SwitchPortalFallPhase moves the brick above the destination for the
        // other half.
        if (portalMode)
        {
            _fallPortalPhase = 1;
            _fallTargetTotalDist -= 0.5f;

            lastPassedPortal = sourceCell.bottomPortal;
            passedPortalCount++;
            // Passing a colour portal gives a coloured brick a new random colour from the level,
            // which is handed the current colour.
            if (isColored && lastPassedPortal.outCell.isColorPortal)
                ChangeColor(field.level.GetRandomColor(color));
        }

    }

    public void StartFallFromGenerator(CellData toCell)
    {
        sourceCell = null;
        destCell = toCell;
        _fixedCell = null;
        fallIsActive = true;
        floatCol = toCell.col;
        // A generated brick starts one row above its destination and falls exactly one row.
        floatRow = toCell.row - 1;
        _fallTotalTime = 0;
        _fallTotalDist = 0f;
        _fallTargetTotalDist = 1f;
        _fallXSign = 0;
        _fallDistDeduction = 0f;
        _fallPortalPhase = 0;
        _fallGenerationMode = true;

        if (listener != null)
            listener.OnBrickPositionChange(true);
    }

    public CellData FixedCell
    {
        get
        {
            return _fixedCell;
        }
    }

    public void UpdateFall(int timePassed, Action<BrickData> tryLandHandler)
    {
        _fallTotalTime += timePassed;

        // Distance is acc * t * (1 + t / 2) until the speed cap, then linear. With acceleration
        // 0.5 and cap 2, time 2 gives 2 rows and time 6 gives 6 + 2 * 2 = 10 rows.
        if (_fallTotalTime < _fallAccTime)
            _fallTotalDist = _fallAcc * _fallTotalTime * (1 + 0.5f * _fallTotalTime);
        else
            _fallTotalDist = _fallAccDist + _maxFallVel * (_fallTotalTime - _fallAccTime);

        if (_fallPortalPhase == 2)
            floatRow = destCell.row - 1 + _fallTotalDist - _fallDistDeduction;
        else if (_fallGenerationMode)
        {
            floatRow = destCell.row - 1 + _fallTotalDist - _fallDistDeduction;
        }
        else
            floatRow = sourceCell.row + _fallTotalDist - _fallDistDeduction;

        // On a diagonal the column moves one step per row fallen, in the direction of the sign.
        if (_fallXSign != 0)
            floatCol = sourceCell.col + (floatRow - sourceCell.row) * _fallXSign;

        // Reaching the target either ends the first portal half or hands the brick to the caller's
        // handler; the listener hears of the new position either way.
        if (_fallTotalDist >= _fallTargetTotalDist)
        {
            if (_fallPortalPhase == 1)
                SwitchPortalFallPhase();
            else
                tryLandHandler(this);
        }

        if (listener != null)
            listener.OnBrickPositionChange();
    }

    private void SwitchPortalFallPhase()
    {
        // The row jumps to the cell above the destination while keeping the fractional progress,
        // and the target gets back the half row that MakeFall removed.
        floatRow = destCell.row - 1 + _fallTotalDist - _fallDistDeduction;
        floatCol = destCell.col;
        _fallPortalPhase = 2;
        _fallTargetTotalDist += 0.5f;
    }

    public void FixToCell(CellData cell, bool skipNotify = false)
    {
        _fixedCell = cell;
        sourceCell = null;
        destCell = null;
        floatRow = cell.row;
        floatCol = cell.col;
        fallIsActive = false;

        if (listener != null && !skipNotify)
            listener.OnBrickPositionChange();
    }

    public void Land()
    {
        fallIsActive = false;
        // The reported fall distance is at least 1 and truncated, so a fall of 2.7 rows reports 2.
        _fixedCell = destCell;
        destCell = null;
        sourceCell = null;
        floatRow = _fixedCell.row;
        floatCol = _fixedCell.col;

        if (listener != null)
        {
            listener.OnBrickPositionChange();
            listener.OnBrickLand((int)Mathf.Max(_fallTotalDist, 1));
        }

        // The state is told after the brick is fixed, so it can inspect the new FixedCell.
        _state.OnCellChanged();
    }

    public void ChangeColor(ColorLibItem color)
    {
        this.color = color;

        if (listener != null)
            listener.OnColorChanged();
    }

    public bool AllowsSwap
    {
        get
        {
            return !isCaterpillar;
        }
    }

    public void AddHitLock()
    {
        _hitLockCount++;
    }

    public void RemoveHitLock()
    {
        _hitLockCount--;
    }

    public void OnBlow()
    {
        if (_brickElement != null)
            _brickElement.Blow();
    }

    public void ShowHint()
    {
        if (listener != null)
            listener.ShowHint();
    }

    public void OnRemove(bool isForcedSimple)
    {
        if (_fixedCell != null)
            _fixedCell.LoseBrick();

        if (listener != null)
            listener.OnBrickBlow(isForcedSimple);
    }

    public void Clear()
    {
        // The element is removed while the listener is still set, because removal notifies it;
        // everything else is then reset for reuse.
        if (_brickElement != null)
            RemoveBrickElement(_brickElement);

        State.Clear();
        _state = State.PushToPool();
        isColored = false;
        color = null;
        _fixedCell = null;
        sourceCell = null;
        destCell = null;
        isCaterpillar = false;
        isRune = false;
        floatRow = 0;
        floatCol = 0;
        fallIsActive = false;
        lastPassedPortal = null;
        passedPortalCount = 0;

        listener = null;

        field = null;

        _hitLockCount = 0;

        blocksFX = false;

        isRandomlyColored = false;
        isIndestructible = false;
        reactsToPreswap = false;
        unmatchable = false;
    }

    public void LoadManual(BrickLibItem libItem, IBrickState state, FieldData field)
    {
        this.field = field;
        this.libItem = libItem;

        _state = state;

        generationTimeStamp = field.level.timeLineManager.CurrentTime;
    }

    public void SwitchState(IBrickState targetState)
    {
        State.Clear();
        State.PushToPool();

        _state = targetState;
    }

    public bool IsShufflable
    {
        get
        {
            // A brick can be shuffled only when it rests in a swappable cell without fall locks
            // and is not in a caterpillar, locust or rune state.
            return _fixedCell != null
                    && _fixedCell.AllowsSwap
                    && !(State is CaterpillarBrickState)
                    && !(State is LocustBrickState)
                    && !(State is RuneBrickState)
                    && _fixedCell.fallLockCount == 0;
        }
    }

    IBrickElement _brickElement;

    public void AddBrickElement(IBrickElement element)
    {
        if (_brickElement != null)
            RemoveBrickElement(_brickElement);

        _brickElement = element;
        if (listener != null)
            listener.OnBrickElementAdded(element);
    }

    public void RemoveBrickElement(IBrickElement element)
    {
        // An element that is not the current one is ignored; otherwise the element is told first,
        // then the listener, and then it is cleared.
        if (_brickElement == element)
        {
            _brickElement.OnRemovedFromCell();

            if (listener != null)
                listener.OnBrickElementRemoved(element);

            _brickElement.Clear();
            _brickElement = null;
        }
    }

    public IBrickElement BrickElement
    {
        get
        {
            return _brickElement;
        }
    }

    public void ResetPortalInfo()
    {
        this.lastPassedPortal = null;
        this.passedPortalCount = 0;
    }

    public BrickParams SaveToObject()
    {
        // The element's saved parameters carry its library id so that Load can spawn the same
        // element again.
        var brickElementParams = _brickElement != null ? _brickElement.SaveToObject() : (BrickParams)null;
        if (brickElementParams != null)
            brickElementParams.id = _brickElement.LibItem.id;

        return new BrickParams
        {
            isSaved = true,
            id = libItem.id,
            state = _state.SaveToObject(),
            element = brickElementParams
        };
    }
}
