/*
 * Drives a caterpillar brick that steps cell by cell along a chain of caterpillar cells until it
 * reaches a receiver or the end of the chain. Load defers the first arrival check through the
 * delayed effect manager. Each arrival either marks the next cell and starts a timed move, or
 * schedules the win sequence that blows the brick. A move fall-locks both cells while the timeline
 * runs, and OnMoveComplete refixes the brick, reruns the arrival logic and only then releases the
 * locks. Hits have no effect, and the brick stays indestructible while this state holds it.
 */
using System;

public class CaterpillarBrickState : IBrickState
{
    public const int WIN_SEQUENCE_DURATION = 2200;
    public const int MOVEMENT_SEQUENCE_DURATION = 700;
    public const int REMOVE_RECEIVER_DELAY = 750;

    public BrickData brick;
    public ICaterpillarListener caterpillarListener;

    bool _isMoving;

    public void Load(BrickParams source, BrickData brick)
    {
        this.brick = brick;
        brick.isCaterpillar = true;
        brick.isIndestructible = true;

        // The first check runs later with no old cell, so only the next-step or win branch runs
        // for the starting cell.
        brick.field.delayedEffectManager.Add(new DelayedEffect(
            (param) =>
            {
                OnArrivedToNewCell(null, (CellData)param[1]);
            }, new object[] { null, brick.FixedCell }));
    }

    private void OnArrivedToNewCell(CellData oldCell, CellData newCell)
    {
        Action<object[]> WinEvent = (param) =>
        {
            var fallManager = brick.field.fallManager;

            ClearRowHooks();
            brick.field.SimpleBlowBrick(brick);
            fallManager.OnCellFallModifierChanged(newCell);
            fallManager.RemoveCellFallLock(newCell);
        };

        Action<object[]> onRemoveReciver = (param) =>
        {
            var cedData = newCell.GetElementData(typeof(CaterpillarReceiverCED));
            newCell.RemoveElement(cedData);
        };

        _isMoving = false;
        // Only a real move clears the new cell's reservation, refreshes the fall modifiers of both
        // cells and counts condition type 1001.
        if (oldCell != null)
        {
            newCell.interestedCaterpillar = null;
            newCell.isReservedForCaterpillar = false;
            brick.field.fallManager.OnCellFallModifierChanged(oldCell);
            brick.field.fallManager.OnCellFallModifierChanged(newCell);

            brick.field.level.conditionManager.CountByType(1001);
        }

        // The next cell is marked even when it is not free yet; with a receiver here or no next
        // cell, the win sequence starts instead.
        if (!newCell.hasCaterpillarReceiver && newCell.NextCaterpillarCell != null)
        {
            newCell.NextCaterpillarCell.interestedCaterpillar = this;
            if (TestIsValidForMovement(newCell.NextCaterpillarCell))
                TriggerMovements();
        }
        else
        {
            // The receiver goes after 750 and the brick is blown after 2200; the cell stays
            // fall-locked until WinEvent releases it.
            brick.field.level.timeLineManager.Add(WIN_SEQUENCE_DURATION, WinEvent);
            brick.field.level.timeLineManager.Add(REMOVE_RECEIVER_DELAY, onRemoveReciver);
            brick.field.fallManager.AddCellFallLock(newCell);

            if (caterpillarListener != null)
                caterpillarListener.OnWin();
        }
    }

    public void TriggerMovements()
    {
        // Starts no second move while one runs, and none while the next cell holds or expects a
        // brick.
        if (_isMoving)
            return;

        if (brick.FixedCell.NextCaterpillarCell.fixedBrick != null
            || brick.FixedCell.NextCaterpillarCell.incomingBrick != null)
            return;

        _isMoving = true;
        brick.field.fallManager.AddCellFallLock(brick.FixedCell);
        brick.field.fallManager.AddCellFallLock(brick.FixedCell.NextCaterpillarCell);

        if (!brick.FixedCell.NextCaterpillarCell.isEnabled)
            throw new Exception();

        brick.field.level.timeLineManager.Add(MOVEMENT_SEQUENCE_DURATION, (param) => OnMoveComplete());

        if (caterpillarListener != null)
            caterpillarListener.OnMoveStart(brick.FixedCell.NextCaterpillarCell);
    }

    private void OnMoveComplete()
    {
        var oldCell = brick.FixedCell;
        var newCell = brick.FixedCell.NextCaterpillarCell;

        if (newCell.fixedBrick != null)
            throw new Exception();

        brick.FixToCell(newCell);
        newCell.fixedBrick = brick;
        oldCell.fixedBrick = null;
        brick.floatCol = newCell.col;
        brick.floatRow = newCell.row;

        if (brick.listener != null)
            brick.listener.OnBrickPositionChange();

        if (caterpillarListener != null)
            caterpillarListener.OnMoveEnd();

        OnArrivedToNewCell(oldCell, newCell);

        // Released only after OnArrivedToNewCell, so a follow-up move started there locks newCell
        // before this move's lock on it goes.
        brick.field.fallManager.RemoveCellFallLock(oldCell);
        brick.field.fallManager.RemoveCellFallLock(newCell);
    }

    public void Clear()
    {
        ClearRowHooks();
        brick.isCaterpillar = false;
        brick.isIndestructible = false;
        brick = null;
    }

    public void ClearRowHooks()
    {
        // Walks back along the chain from the current cell, clearing interest and reservation on
        // each cell, the current one included.
        if (brick.FixedCell != null)
        {
            var targetCell = brick.FixedCell;
            do
            {
                targetCell.interestedCaterpillar = null;
                targetCell.isReservedForCaterpillar = false;
                targetCell = targetCell.PrevCaterpillarCell;
            } while (targetCell != null);
            brick.field.fallManager.OnCellFallModifierChanged(brick.FixedCell);
        }
    }

    public IBrickState PushToPool()
    {
        return null;
    }

    public void TakeHit(int type, ColorLibItem color = null)
    {
    }

    public void OnCellChanged()
    {
    }

    public BrickParams SaveToObject()
    {
        return new BrickParams { };
    }

    public bool TestIsValidForMovement(CellData targetCell, bool ignoreLocks = false)
    {
        return targetCell.fixedBrick == null
            && targetCell.incomingBrick == null
            && (ignoreLocks || targetCell.fallLockCount <= 0)
            && !targetCell.blocksBricks
            && targetCell.isEnabled
            && !targetCell.coversBricks;
    }
}
