/*
 * Turns pointer events from the field's hit area into drag swaps, two-tap swaps and cell press
 * feedback. Each Update tick it checks for level completion, counts down to an idle hint and saves
 * after turns or boosts change. Start and Resume attach the three mouse handlers, and Finish and
 * Pause detach them; isPaused stops Pause or Resume from acting twice. The press, drag, release
 * and click handlers share swapSourceCell, clickSourceCell, feedbackCell and _hasBeenSwaped. In
 * debug builds or for admins, a held key makes a press edit the pressed cell instead of starting a
 * gesture.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class UserInputLogic : IInputLogic
{
    /// <summary>
    /// A static initializer runs once, when the type is first used, so the settings must be loaded
    /// by then and later changes to hintDelay are not seen.
    /// </summary>
    public static int hintDelay = SettingsLibrary.Instance.client.hintDelay * 1000;

    /// <summary>
    /// Set by TryMakeSwap; while true, OnFieldClick picks no new selected cell. OnFieldMouseUp and
    /// the end of OnFieldClick reset it.
    /// </summary>
    private bool _hasBeenSwaped;
    private IBrickHighlighter _brickHighlighter;

    public UserInputLogic(MainLogic mainLogic, LevelData level, FieldViewHitArea fieldSpace,
     Transform highlighter, IBrickHighlighter brickHighlighter)
    {
        this.mainLogic = mainLogic;
        this.level = level;
        this.fieldSpace = fieldSpace;
        this._brickHighlighter = brickHighlighter;
    }

    protected MainLogic mainLogic; // Owning logic
    protected LevelData level;
    protected CellData clickSourceCell;
    protected FieldViewHitArea fieldSpace;

    protected CellData swapSourceCell;
    protected CellData feedbackCell;

    protected bool mouseIsDown;
    protected bool mouseMoved;
    protected bool isPaused;

    protected int timeUntilHint;

    /// <summary>
    /// Stability from the previous tick, used to detect changes between ticks.
    /// </summary>
    protected bool wasFieldStable;
    /// <summary>
    /// Boost and turn counts at the last save, compared on each stable tick.
    /// </summary>
    protected int lastBoostCount;
    protected int lastTurnCount;
    /// <summary>
    /// True after Start, so the first stable tick saves even if nothing has changed.
    /// </summary>
    protected bool needsSave;

    public bool ContinueAfterFail { get; set; }

    #region everyLogicMethods

    public void Start()
    {
        fieldSpace.mouseDownDelegate += OnFieldMouseDown;
        fieldSpace.mouseUpDelegate += OnFieldMouseUp;
        fieldSpace.mouseDragDelegate += OnFieldMouseDrag;

        isPaused = false;
        wasFieldStable = true;
        // The first hint after Start waits twice the normal delay.
        timeUntilHint = hintDelay * 2;
        lastBoostCount = 0;
        lastTurnCount = 0;
        needsSave = true;
    }

    public void Finish()
    {
        fieldSpace.mouseDownDelegate -= OnFieldMouseDown;
        fieldSpace.mouseUpDelegate -= OnFieldMouseUp;
        fieldSpace.mouseDragDelegate -= OnFieldMouseDrag;
    }

    public void Pause()
    {
        if (isPaused) return;

        fieldSpace.mouseDownDelegate -= OnFieldMouseDown;
        fieldSpace.mouseUpDelegate -= OnFieldMouseUp;
        fieldSpace.mouseDragDelegate -= OnFieldMouseDrag;
        isPaused = true;
    }

    public void Resume()
    {
        if (!isPaused) return;

        fieldSpace.mouseDownDelegate += OnFieldMouseDown;
        fieldSpace.mouseUpDelegate += OnFieldMouseUp;
        fieldSpace.mouseDragDelegate += OnFieldMouseDrag;
        isPaused = false;
    }

    public void NotifyUserIsActive()
    {
        // Restarts the hint countdown at the full delay.
        timeUntilHint = hintDelay;
    }

    public void Update(int timePassed)
    {
        // Completion is checked only after the field and the timeline settle with the level
        // already flagged finished, so a result is not applied mid-cascade.
        if (level.field.IsStable && level.timeLineManager.IsStable && level.isFinished)
        {
           TryComplete();
        }

        if (!level.isFinished)
        {
            TryUpdateInput(timePassed);
        }
    }

    protected void TryComplete()
    {
        // On success the level stops playing and mainLogic is flagged finished and successful;
        // otherwise a FailedRestrictionType of zero or more goes to DecisionLogic, and a negative
        // value does nothing.
        if (level.isConditionsComplete)
        {
            level.AbortPlaying(0);
            mainLogic.isFinished = true;
            mainLogic.isSuccess = true;
        }
        else if (level.FailedRestrictionType >= 0)
        {
            mainLogic.DecisionLogic.OnRestrictionFailed();
        }
    }

    protected void TryUpdateInput(int timePassed)
    {
        // Input is suspended only while the main conditions are complete and the final effect has
        // not finished.
        if (!level.isMainConditionsComplete || level.isFinalEffectDone)
        {
            UpdateInput(timePassed);
        }
    }

    #endregion

    #region Update

    protected void UpdateInput(int timePassed)
    {
        if (level.RewindEnqueued)
        {
            // Raising lastBoostCount makes it differ from the boost count HandleSave last
            // recorded, so a later stable tick advances the save slot and saves, unless the rewind
            // brings boostsUsed to the same value.
            lastBoostCount++;
            mainLogic.Rewind();
            return;
        }

        // Track field state
        var isStable = mainLogic.Level.field.IsStable && mainLogic.Level.timeLineManager.IsStable;
        // wasFieldStable is updated here, so the hint check below uses this tick's stability.
        if (!wasFieldStable && isStable)
        {
            HandleBecomesStable();
        }
        else if (wasFieldStable && !isStable)
        {
            HandleBecomesUnstable();
        }

        if (wasFieldStable && !isPaused)
        {
            // Hints count down only while the field is stable and input is not paused.
            HandleHints(timePassed);
        }

        if (isStable)
        {
            // Runs on every stable tick but saves only when a count changed or a save is still
            // pending.
            HandleSave();
        }
    }

    private bool CreateDebugBoostHandle()
    {
        if (!Debug.isDebugBuild && !UserData.Instance.IsAdmin) return false;
        if (Input.GetKeyDown(KeyCode.G))
        {
            return CreateDebugBoost(7);
        }

        if (Input.GetKeyDown(KeyCode.Backspace))
        {
            return CreateDebugBoost(25);
        }

        return false;
    }

    private bool CreateDebugBoost(int boostId)
    {
        var lib = BoostLibrary.Instance.GetItem(boostId);
        if (lib == null)
            return false;
        UserData.Instance.boost.AddBoost(boostId, 1, true);
        LevelScreen.Instance.ProcessBoostItemClick(lib);
        return true;
    }

    private void HandleBecomesUnstable()
    {
        wasFieldStable = false;
    }

    private void HandleBecomesStable()
    {
        wasFieldStable = true;
    }

    private void HandleHints(int timePassed)
    {
        // Example: hintDelay 5000 with 16 per tick shows a hint after 313 ticks (5000 / 16 =
        // 312.5, rounded up), then starts counting again.
        timeUntilHint -= timePassed;
        if (timeUntilHint <= 0)
        {
            level.field.ShowHint();
            timeUntilHint = hintDelay;
        }
    }

    private void HandleSave()
    {
        var turnsUsed = false;
        // A new turn restarts the hint countdown and advances the save slot; Save is told turns
        // were used only in this case.
        if (lastTurnCount != level.turnsPassed)
        {
            lastTurnCount = level.turnsPassed;
            timeUntilHint = hintDelay;
            needsSave = true;
            mainLogic.AdvanceSaveSlot();
            turnsUsed = true;
        }

        // If a turn and a boost both change in one tick, the slot advances twice but only one save
        // is made.
        if (lastBoostCount != level.endTurnManager.boostsUsed)
        {
            lastBoostCount = level.endTurnManager.boostsUsed;
            mainLogic.AdvanceSaveSlot();
            needsSave = true;
        }

        if (needsSave)
        {
            needsSave = false;
            mainLogic.Save(turnsUsed);
        }
    }

    #endregion

    #region highlight brick
    public void ClearBrickHighlight()
    {
        clickSourceCell = null;
        _brickHighlighter.Hide();
    }
    #endregion

    #region swap

    protected void TryMakeSwap(CellData fromCell, int toRow, int toCol)
    {
        // No swap is attempted while a boost is active.
        if (level.ActiveBoost != null)
            return;

        // The target is clamped to one step per axis, so a fast drag still aims at a neighbor.
        // Example: from (3,3) toward (6,2) becomes (4,2); a diagonal drag stays diagonal, and
        // swapManager decides whether it is allowed.
        if (toRow > fromCell.row)
            toRow = fromCell.row + 1;
        if (toRow < fromCell.row)
            toRow = fromCell.row - 1;

        if (toCol > fromCell.col)
            toCol = fromCell.col + 1;
        if (toCol < fromCell.col)
            toCol = fromCell.col - 1;

        level.field.swapManager.TryToSwap(fromCell, toRow, toCol, false);
        _hasBeenSwaped = true;
        ClearBrickHighlight();
    }

    #endregion

    #region click handling

    /// <summary>
    /// Translate view coordinates to cell index
    /// </summary>
    protected int PixToCell(int pix)
    {
        // Cells are 60 units wide, and shifting by 30 centers them on multiples of 60: -30 to 29
        // gives 0, and 95 gives 125 / 60 = 2. Any pix below -30 gives -1000 rather than -1.
        pix += 30;
        return pix < 0 ? -1000 : Mathf.FloorToInt(pix / 60f);
    }

    private void OnFieldMouseDown(int x, int y)
    {
        if (!level.field.IsStable && !level.timeLineManager.IsStable) return;

        var row = PixToCell(y);
        var col = PixToCell(x);

        swapSourceCell = level.field.GetCell(row, col, true);

        // A debug edit consumes the press, so no feedback or gesture starts.
        if (TryMakeDebugTransform(swapSourceCell))
            return;

        feedbackCell = swapSourceCell;
        if (feedbackCell != null && feedbackCell.HasFeedback)
        {
            feedbackCell.FeedbackOn();
        }

        mouseIsDown = true;
    }

    private void OnFieldMouseUp(int x, int y)
    {
        var row = PixToCell(y);
        var col = PixToCell(x);
        var cell = level.field.GetCell(row, col, true);

        // A release over the pressed cell counts as a click; two null cells, such as a press and
        // release outside the field, also compare equal.
        if (swapSourceCell == cell)
        {
            OnFieldClick(x, y);
        }

        swapSourceCell = null;
        _hasBeenSwaped = false;

        if (feedbackCell != null && feedbackCell.HasFeedback)
        {
            feedbackCell.FeedbackOff();
        }

        feedbackCell = null;
        mouseIsDown = false;
    }

    private void OnFieldMouseDrag(int x, int y)
    {
        if (!level.field.IsStable || level.isFinished || !level.timeLineManager.IsStable)
            return;

        mouseMoved = true;
        var row = PixToCell(y);
        var col = PixToCell(x);
        var cell = level.field.GetCell(row, col, true);
        mouseMoved = false;

        // Press feedback follows the pointer: it is turned off on the old cell and on for the new
        // one.
        if (mouseIsDown)
        {
            if (cell != feedbackCell)
            {
                if (feedbackCell != null && feedbackCell.HasFeedback)
                {
                    feedbackCell.FeedbackOff();
                }
                feedbackCell = cell;
                if (feedbackCell != null && feedbackCell.HasFeedback)
                {
                    feedbackCell.FeedbackOn();
                }
            }
        }

        if (swapSourceCell != null)
        {
            var toRow = PixToCell(y);
            var toCol = PixToCell(x);
            if (toRow != swapSourceCell.row || toCol != swapSourceCell.col)
            {
                // Clearing swapSourceCell makes a drag trigger at most one swap, however far it
                // continues.
                TryMakeSwap(swapSourceCell, toRow, toCol);
                swapSourceCell = null;
            }
        }
    }

    private void OnFieldClick(int x, int y)
    {
        if (!level.field.IsStable || level.isFinished || !level.timeLineManager.IsStable)
            return;

        var row = PixToCell(y);
        var col = PixToCell(x);

        // Two-tap swap: the first tap selects and highlights a swappable cell. A second tap on an
        // orthogonal neighbor swaps; any other tap selects again. Example: with (2,2) selected,
        // tapping (2,3) gives distance 1 and swaps, while tapping (3,3) gives distance 2 and
        // reselects.
        if (clickSourceCell != null)
        {
            var cell = level.field.GetCell(row, col, true);
            if (cell == null)
                return;

            if (Mathf.Abs(cell.col - clickSourceCell.col) + Mathf.Abs(cell.row - clickSourceCell.row) == 1)
            {
                if (row != clickSourceCell.row || col != clickSourceCell.col)
                { 
                    TryMakeSwap(clickSourceCell, row, col);
                }
                ClearBrickHighlight();
            }
            else if(!_hasBeenSwaped)
            {
                clickSourceCell = level.field.GetCell(row, col, true);
                // Only an enabled cell with a fixed brick, where both the brick and the cell allow
                // swaps, is highlighted; any other tap clears the selection.
                if (clickSourceCell != null && clickSourceCell.isEnabled && clickSourceCell.fixedBrick != null &&
                    clickSourceCell.fixedBrick.AllowsSwap && clickSourceCell.AllowsSwap)
                {
                    _brickHighlighter.Highlight(clickSourceCell);
                }
                else
                {
                    ClearBrickHighlight();
                }
            }
        }
        else if(!_hasBeenSwaped)
        {
            clickSourceCell = level.field.GetCell(row, col, true);
            if (clickSourceCell != null && clickSourceCell.isEnabled && clickSourceCell.fixedBrick != null &&
                clickSourceCell.fixedBrick.AllowsSwap && clickSourceCell.AllowsSwap)
            {
                _brickHighlighter.Highlight(clickSourceCell);
            }
            else
            {
                ClearBrickHighlight();
            }
        }

        _hasBeenSwaped = false;
    }
    #endregion


    #region debug
    private bool TryMakeDebugTransform(CellData cell)
    {
        // Each branch returns true when its key is held, so the press is consumed even if the
        // brick is left unchanged.
        if (!Debug.isDebugBuild && !UserData.Instance.IsAdmin) return false;
        if (Input.GetKey(KeyCode.LeftControl))
        {
            if (cell.fixedBrick.State is SimpleBrickState)
                ((SimpleBrickState) cell.fixedBrick.State).TransformToColorBomb();
            return true;
        }

        if (Input.GetKey(KeyCode.LeftAlt))
        {
            if (cell.fixedBrick.State is SimpleBrickState)
                ((SimpleBrickState) cell.fixedBrick.State).TransformToBomb();
            return true;
        }

        if (Input.GetKey(KeyCode.I))
        {
            var brick = cell.fixedBrick;
            if (brick == null || !brick.isColored)
                return true;

            var c = brick.color;
            var dictionary = ColorLibrary.Instance.itemsDict;
            var have = false;
            ColorLibItem next = null;
            // Cycles colors in dictionary order: it finds the brick's color and takes the entry
            // after it. If the color is last or absent, it wraps to the first entry.
            foreach (var kv in dictionary)
            {
                if (kv.Value == c)
                {
                    have = true;
                    continue;
                }

                if (have)
                {
                    next = kv.Value as ColorLibItem;
                    break;
                }
            }

            if (next == null)
            {
                foreach (var kv in dictionary)
                {
                    next = kv.Value as ColorLibItem;
                    break;
                }
            }

            brick.ChangeColor(next);

            return true;
        }

        if (Input.GetKey(KeyCode.LeftShift))
        {
            // A simple brick becomes a horizontal line; a line brick flips orientation and
            // notifies its listener so its view updates.
            if (cell.fixedBrick.State is SimpleBrickState)
                ((SimpleBrickState) cell.fixedBrick.State).TransformToHorLine();
            else if (cell.fixedBrick.State is LineBrickState)
            {
                ((LineBrickState) cell.fixedBrick.State).isVertical =
                    !((LineBrickState) cell.fixedBrick.State).isVertical;
                if (((LineBrickState) cell.fixedBrick.State).listener != null)
                {
                    ((LineBrickState) cell.fixedBrick.State).listener.OnBrickStateTransformedToLine();
                }
            }

            return true;
        }

        if (Input.GetKey(KeyCode.RightControl))
        {
            // Shuffles the whole field, whatever cell was pressed.
            level.field.effectsManager.Shuffle(null);
            return true;
        }

        if (Input.GetKey(KeyCode.H))
        {
            // Deals a hit of strength 3 to the pressed cell.
            cell.TakeHit(3, null);
            return true;
        }
        return false;
    }
    #endregion
}
