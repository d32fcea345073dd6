/*
 * Moves bricks down a grid of cells: straight down first, otherwise diagonally with a random side
 * tried first. Generator cells spawn new bricks, and portals link an in-cell to an out-cell. Each
 * cell carries a source type (3 generator, 2 fed from straight above, 1 fed diagonally, 0 none)
 * that is pushed downward when a modifier changes, and cells whose type changed are retriggered.
 * Running falls are counted in _brickFallCount and timed cell locks in _fallLockedCellCount, so
 * IsStable holds only when both are zero. Update advances active falls each tick, and TryLandBrick
 * either sends the brick on or fixes it and asks the match manager to check it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class FallManager
{
    /// <summary>
    /// Every portal added by AddPortal; the count also caps how many portal passes a brick may make
    /// before a portal closes on it.
    /// </summary>
    public List<PortalData> portals;

    private FieldData _field;
    /// <summary>
    /// Number of bricks in flight: raised for each fall or generated brick, lowered on landing and
    /// never below zero.
    /// </summary>
    private int _brickFallCount;
    /// <summary>
    /// Number of cells whose fallLockCount is above zero; raised only when a cell goes from 0 to 1
    /// lock.
    /// </summary>
    private int _fallLockedCellCount;
    /// <summary>
    /// Gates UpdateCellsFallLinks until Load has run; Clear resets it.
    /// </summary>
    private bool _isLoaded;
    /// <summary>
    /// When set, TryFallOutBrickFromCell, TriggerFallsInCell and TryFallInBrickToCell return at
    /// once, so landing bricks stop where they are and no new falls start.
    /// </summary>
    public bool dontTriggerFalls;

    public void Init(FieldData field)
    {
        _field = field;
        portals = new List<PortalData>();
    }

    public void Load()
    {
        _isLoaded = true;

        // Links come first because source propagation follows fallBottomCell and the diagonal
        // neighbours.
        UpdateCellsFallLinks();
        UpdateCellBrickSources();
    }

    public void UpdateCellsFallLinks()
    {
        if (_isLoaded == false) return;

        foreach (CellData currentCell in _field.cells)
        {
            currentCell.DefineFallTopCell();
            currentCell.DefineFallBottomCell();
        }
    }

    private void UpdateCellBrickSources()
    {
        // Refreshing every cache first means the neighbour tests in the propagation below see
        // current modifiers, not only those of cells already visited.
        foreach (CellData cell in _field.cells)
        {
            cell.UpdateModifiersCache();
        }

        foreach (CellData cell in _field.cells)
        {
            cell.UpdateModifiersCache();
            if (cell.hasGenerator == true && cell.TestIsAbleToPassInBrick() == true)
            {
                PropagateCellBrickSource(cell, 3);
            }
        }
    }

    private void PropagateCellBrickSource(CellData targetCell, int targetType)
    {
        // Types only go up, which also ends the recursion. Each straight step passes 2 and each
        // diagonal step passes 1, whatever the parent's type. A generator gets 3, the cell under
        // it 2, and that cell's diagonals 1. A cell reached both diagonally and straight keeps 2.
        if (targetCell.fallIncomingBrickSourceType >= targetType)
            return;

        targetCell.fallIncomingBrickSourceType = targetType;
        if (targetType > 0)
        {
            if (targetCell.TestIsAbleToPassOutBrick() == true)
            {
                var nextCell = targetCell.fallBottomCell;
                if (nextCell != null && nextCell.TestIsAbleToPassInBrick() == true)
                {
                    PropagateCellBrickSource(nextCell, 2);
                }
            }

            // The true argument selects the diagonal form of the pass tests.
            if (targetCell.TestIsAbleToPassOutBrick(true) == true)
            {
                var nextCell = targetCell.bottomLeftCell;
                if (nextCell != null && nextCell.TestIsAbleToPassInBrick(true) == true)
                {
                    PropagateCellBrickSource(nextCell, 1);
                }

                nextCell = targetCell.bottomRightCell;
                if (nextCell != null && nextCell.TestIsAbleToPassInBrick(true) == true)
                {
                    PropagateCellBrickSource(nextCell, 1);
                }
            }
        }
    }

    public void Start()
    {
        // Each cell first tries to drop its own brick, then tries to pull one in without sound.
        foreach (CellData cell in _field.cells)
        {
            TryFallOutBrickFromCell(cell);
            TryFallInBrickToCell(cell, false);
        }
    }

    private bool TryFallOutBrickFromCell(CellData fromCell, bool continueMode = false)
    {
        if (dontTriggerFalls == true) return false;

        if (TryMakeBrickFall(fromCell, fromCell.fallBottomCell, false, continueMode) == true)
        {
            return true;
        }

        // The side tried first is picked at random, so diagonal falls are spread over both sides.
        bool isLeftFirst = GetRandomBool();
        CellData toCell = (isLeftFirst == true) ? fromCell.bottomLeftCell : fromCell.bottomRightCell;

        if (TryMakeBrickFall(fromCell, toCell, true, continueMode) == true)
        {
            return true;
        }

        toCell = (isLeftFirst == true) ? fromCell.bottomRightCell : fromCell.bottomLeftCell;
        if (TryMakeBrickFall(fromCell, toCell, true, continueMode) == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks the source, the target, any caterpillar reservation, the brick and the portal below,
    /// in that order. continueMode moves a brick still in flight (the source's incomingBrick) on
    /// past the cell it just reached, instead of a fixed brick.
    /// </summary>
    private bool TryMakeBrickFall(CellData fromCell, CellData toCell, bool diagonalMode, bool continueMode)
    {
        if (fromCell == null) return false;

        if (fromCell.TestIsValidForBrickFallOut(diagonalMode, continueMode) == false) return false;

        if (toCell == null) return false;

        if (toCell.TestIsValidForBrickFallIn(diagonalMode) == false) return false;

        if (toCell.isReservedForCaterpillar == true)
        {
            return false;
        }

        var fallingBrick = continueMode == true ? fromCell.incomingBrick : fromCell.fixedBrick;
        if (fallingBrick == null || fallingBrick.TestIsValidForFall(diagonalMode, continueMode) == false)
        {
            return false;
        }

        // A closed portal below the source, or one that closes now, blocks the fall and the brick
        // stays.
        if (TryClosePortal(fromCell.bottomPortal, fallingBrick) == true)
        {
            return false;
        }

        // Balanced by the decrement in TryLandBrick or ForceLandBrick.
        _brickFallCount++;
        fromCell.FallOutBrick(continueMode);

        toCell.incomingBrick = fallingBrick;

        // True when the fall goes through a portal.
        bool oneSoundWhenCross = fromCell.bottomPortal != null;

        fallingBrick.MakeFall(toCell, diagonalMode, continueMode, oneSoundWhenCross);

        // In continue mode the source cell is free at once, so it is refilled from above.
        // Otherwise the source is locked for 5 to 29 timeline units (the integer Random.Range
        // excludes its upper bound), and RemoveCellFallLock refills it later.
        if (continueMode == true)
        {
            TryFallInBrickToCell(fromCell, true);
        }
        else
        {
            SetCellLockTimeout(fromCell, UnityEngine.Random.Range(5, 30));
        }

        _field.matchManager.Trigger(fallingBrick);

        return true;
    }

    /// <summary>
    /// Returns true when a fall through this portal must be blocked. A portal closes when a brick
    /// comes back to it or when a brick has passed more portals than exist; with 2 portals, that is
    /// a brick whose count is already 3.
    /// </summary>
    private bool TryClosePortal(PortalData portal, BrickData infoBrick)
    {
        if (portal == null) return false;

        if (portal.isClosed == true) return true;

        if (infoBrick.lastPassedPortal == portal || infoBrick.passedPortalCount > portals.Count)
        {
            portal.isClosed = true;

            // Closing cuts the straight feed into the out cell, so its source chain is recomputed
            // and the cell tries to fill from other neighbours.
            UpdateCellBrickSourceType(portal.outCell);
            TryFallInBrickToCell(portal.outCell);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike PropagateCellBrickSource, this recomputes a cell's type from its current neighbours
    /// and can lower it. The top-level call creates the shared list and refreshes the target's
    /// cache. Recursive calls share that list and stop at cells whose type is unchanged. Once the
    /// recursion is done, only the top-level call triggers falls in the collected cells, using its
    /// own needSoundFall.
    /// </summary>
    private void UpdateCellBrickSourceType(CellData targetCell, List<CellData> cellsToTrigger = null, bool subCallMode = false, bool needSoundFall = true)
    {
        if (targetCell == null || targetCell.isEnabled == false) return;

        if (subCallMode == false)
        {
            cellsToTrigger = new List<CellData>();
            targetCell.UpdateModifiersCache();
        }

        int sourceType = 0;
        if (targetCell.hasGenerator == true)
        {
            sourceType = 3;
        }
        else if (targetCell.TestIsAbleToPassInBrick() == true &&
            targetCell.fallTopCell != null &&
            (targetCell.topPortal == null || targetCell.topPortal.isClosed == false) &&
            targetCell.fallTopCell.TestIsAbleToPassOutBrick() == true)
        {
            // A straight feed needs the cell above to pass bricks out and any portal above to be
            // open.
            sourceType = 2;
        }
        else if (targetCell.TestIsAbleToPassInBrick(true) == true &&
            (targetCell.topLeftCell != null && targetCell.topLeftCell.TestIsAbleToPassOutBrick(true) == true ||
            targetCell.topRightCell != null && targetCell.topRightCell.TestIsAbleToPassOutBrick(true) == true))
        {
            sourceType = 1;
        }

        // The root always recurses even when its own type is unchanged, so the cells below it are
        // re-evaluated after a modifier change.
        if (sourceType == targetCell.fallIncomingBrickSourceType && subCallMode == true)
            return;

        if (targetCell.fallIncomingBrickSourceType != sourceType)
        {
            // A cell reached through several paths is triggered only once.
            if (cellsToTrigger.IndexOf(targetCell) == -1)
            {
                cellsToTrigger.Add(targetCell);
            }

            targetCell.fallIncomingBrickSourceType = sourceType;
        }

        UpdateCellBrickSourceType(targetCell.fallBottomCell, cellsToTrigger, true);
        UpdateCellBrickSourceType(targetCell.bottomLeftCell, cellsToTrigger, true);
        UpdateCellBrickSourceType(targetCell.bottomRightCell, cellsToTrigger, true);

        if (subCallMode == false)
        {
            for (int i = 0; i < cellsToTrigger.Count; i++)
            {
                TriggerFallsInCell(cellsToTrigger[i], needSoundFall);
            }
        }
    }

    private void TriggerFallsInCell(CellData cell, bool needSoundFall = true)
    {
        if (dontTriggerFalls == true) return;

        // A cell that lets bricks through re-checks any caterpillar waiting for it before bricks
        // are moved.
        if (cell.blocksBricks == false && cell.interestedCaterpillar != null)
        {
            cell.CheckCaterpillarReservation();
        }

        if (cell.fixedBrick != null)
        {
            TryFallOutBrickFromCell(cell);
        }
        else
        {
            TryFallInBrickToCell(cell, needSoundFall);
        }
    }

    /// <summary>
    /// Unlike the other entry points this throws on null. A cell reserved for a caterpillar takes
    /// no brick. A generator cell spawns a brick. Otherwise the cell pulls from straight above,
    /// then from both diagonals in random order.
    /// </summary>
    public void TryFallInBrickToCell(CellData targetCell, bool needSound = true)
    {
        if (targetCell == null) throw new Exception();

        if (dontTriggerFalls == true) return;

        if (needSound == true)
        {
            AudioManager.Instance.PlaySound("fruitHit");
        }

        if (targetCell.isReservedForCaterpillar == true)
        {
            if (targetCell.interestedCaterpillar.TestIsValidForMovement(targetCell) == true)
            {
                targetCell.CheckNeightbourForCaterpillar();

                if (targetCell.PrevCaterpillarCell == targetCell.interestedCaterpillar.brick.FixedCell)
                {
                    targetCell.interestedCaterpillar.TriggerMovements();
                }
            }
            return;
        }

        if (targetCell.hasGenerator == true)
        {
            TryGenerateAndFallInBrickToCell(targetCell);
            return;
        }

        if (TryMakeBrickFall(targetCell.fallTopCell, targetCell, false, false) == true)
        {
            return;
        }

        var isLeftFirst = GetRandomBool();
        var fromCell = isLeftFirst == true ? targetCell.topLeftCell : targetCell.topRightCell;

        if (TryMakeBrickFall(fromCell, targetCell, true, false) == true)
        {
            return;
        }

        fromCell = isLeftFirst == true ? targetCell.topRightCell : targetCell.topLeftCell;
        if (TryMakeBrickFall(fromCell, targetCell, true, false) == true)
        {
            return;
        }

        // Only when no brick could fall in is the cell offered to an interested caterpillar; the
        // reservation then keeps bricks out through TryMakeBrickFall.
        if (targetCell.interestedCaterpillar != null && targetCell.interestedCaterpillar.TestIsValidForMovement(targetCell) == true)
        {
            if (targetCell.isReservedForCaterpillar == true) 
            { 
                targetCell.interestedCaterpillar.TriggerMovements();
            }
            else
            {
                targetCell.isReservedForCaterpillar = true;
                targetCell.CheckNeightbourForCaterpillar();
                targetCell.interestedCaterpillar.TriggerMovements();
            }
            
        }
    }

    private void TryGenerateAndFallInBrickToCell(CellData targetCell)
    {
        if (targetCell.TestIsValidForBrickFallIn() == false) return;

        // A null result spawns nothing and leaves the fall count unchanged.
        var brick = _field.generationManager.TryGenerateBrick(targetCell.generator);
        if (brick != null)
        {
            _field.AddBrick(brick);
            _brickFallCount++;
            targetCell.incomingBrick = brick;
            brick.StartFallFromGenerator(targetCell);
        }
    }

    public void Update(int timePassed)
    {
        // With no bricks in flight the brick list is not walked.
        if (_brickFallCount <= 0) return;

        var listNode = _field.brickList.First;
        while (listNode != null)
        {
            BrickData brick = listNode.Value;
            // The next node is read before the update, so the walk does not depend on the current
            // node staying in the list while the landing callback and its matching run.
            listNode = listNode.Next;
            if (brick.fallIsActive == true)
            {
                brick.UpdateFall(timePassed, TryLandBrick);
            }
        }
    }

    /// <summary>
    /// A rune stops on a rune receiver without matching. Any other brick first tries to carry on
    /// falling from its destination in continue mode. It is fixed and checked for matches only when
    /// it can go no further.
    /// </summary>
    private void TryLandBrick(BrickData brick)
    {
        if (_brickFallCount > 0)
            _brickFallCount--;

        if (brick.sourceCell != null)
            brick.sourceCell.outcomingBrick = null;

        var toCell = brick.destCell;
        if (brick.isRune == true && toCell.hasRuneReceiver == true)
        {
            toCell.incomingBrick = null;
            toCell.fixedBrick = brick;
            brick.Land();
            return;
        }

        if (TryFallOutBrickFromCell(toCell, true) == true)
            return;

        toCell.incomingBrick = null;
        toCell.fixedBrick = brick;
        brick.Land();
        _field.matchManager.Trigger(brick);

        _field.matchManager.MatchAtLanding(toCell);
    }

    #region Public Methods

    public void Clear()
    {
        // Resets counters and portals for reuse, while Cleanup drops the field reference.
        _isLoaded = false;
        _brickFallCount = 0;
        _fallLockedCellCount = 0;
        portals.Clear();
    }

    public void Cleanup()
    {
        _field = null;
    }

    #endregion

    #region Settings

    /// <summary>
    /// False while any brick is falling or any cell is still locked.
    /// </summary>
    public bool IsStable { get { return _brickFallCount == 0 && _fallLockedCellCount == 0; } }

    private bool GetRandomBool()
    {
        return UnityEngine.Random.value < 0.5f;
    }

    #endregion

    public void LockAll(int duration)
    {
        for (int i = 0; i < _field.cells.Length; i++)
        {
            SetCellLockTimeout(_field.cells[i], duration);
        }
    }

    /// <summary>
    /// The lock counts at once. After the timeout the timeline calls RemoveCellFallLock with the
    /// cell as its only argument.
    /// </summary>
    public void SetCellLockTimeout(CellData targetCell, int timeout, string source = null)
    {
        AddCellFallLock(targetCell);
        _field.level.timeLineManager.Add(timeout, RemoveCellFallLock, targetCell);
    }

    public void OnCellFallModifierChanged(CellData targetCell, bool needSoundFall = true)
    {
        // Recomputes the chain below the cell, then triggers the cell itself even when its type
        // did not change.
        UpdateCellBrickSourceType(targetCell, null, false, needSoundFall);
        TriggerFallsInCell(targetCell, needSoundFall);
    }

    public void AddCellFallLock(CellData targetCell)
    {
        if (targetCell == null)
        {
            Debug.LogWarning("Can't Invoke AddCellFallLock, targetCell data is null");
            return;
        }

        // Locks nest, so a cell locked twice needs two removals before it can fall again.
        if (targetCell.fallLockCount == 0)
        {
            _fallLockedCellCount++;
        }

        targetCell.fallLockCount++;
    }

    public void RemoveCellFallLock(params object[] param)
    {
        // The first argument must be the CellData passed to the timeline in SetCellLockTimeout.
        CellData fromCell = (CellData)param[0];

        fromCell.fallLockCount--;

        // Releasing the last lock retries the cell's fall before the locked-cell count drops.
        if (fromCell.fallLockCount == 0)
        {
            if (fromCell.fixedBrick != null)
            {
                TryFallOutBrickFromCell(fromCell);
            }
            else
            {
                TryFallInBrickToCell(fromCell);
            }


            if (_fallLockedCellCount > 0)
            {
                _fallLockedCellCount--;
            }
        }
    }

    public void AddPortal(CellData inCell, CellData outCell)
    {
        // Wires the portal into both cells so that falls and source checks can find it from either
        // side.
        PortalData portalData = new PortalData() { inCell = inCell, outCell = outCell };
        portals.Add(portalData);

        inCell.bottomPortal = portalData;
        outCell.topPortal = portalData;
    }

    public void OnAfterBoostUsed()
    {
        OpenPortals();
    }

    public void OnEndTurnAfterSwap()
    {
        OpenPortals();
    }

    /// <summary>
    /// Lands a brick where it is headed, with no onward fall and no match check; runes are refused.
    /// </summary>
    public void ForceLandBrick(BrickData brick)
    {
        if (brick.isRune)
            throw new Exception("must not force landing of a rune");

        if (_brickFallCount > 0)
            _brickFallCount--;

        if (brick.sourceCell != null)
            brick.sourceCell.outcomingBrick = null;

        var toCell = brick.destCell;
        toCell.incomingBrick = null;
        toCell.fixedBrick = brick;
        brick.Land();
    }

    public void OpenPortals()
    {
        if (portals.Count == 0) return;

        LinkedListNode<BrickData> currentNode;
        currentNode = _field.brickList.First;
        while (currentNode != null)
        {
            // Clears each brick's portal history before the portals reopen, so the falls that
            // reopening triggers see lastPassedPortal and passedPortalCount fresh.
            currentNode.Value.ResetPortalInfo();
            currentNode = currentNode.Next;
        }

        // Reopening a closed portal recomputes its out cell's chain, which triggers falls in every
        // cell whose type changed.
        for (int i = 0; i < portals.Count; i++)
        {
            PortalData portal = portals[i];
            if (portal.isClosed == true)
            {
                portal.isClosed = false;
                UpdateCellBrickSourceType(portal.outCell);
            }
        }
    }

    public bool HasOpenedPortals()
    {
        for (int i = 0; i < portals.Count; i++)
        {
            PortalData portal = portals[i];
            if (portal.isClosed == false)
            {
				return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Closes every open portal and recomputes each out cell's chain. Start then reruns falls for
    /// every cell.
    /// </summary>
    internal void ClosePortalsAndUpdateFalls()
    {
        for (int i = 0; i < portals.Count; i++)
        {
            var portal = portals[i];
            if (portal.isClosed == false)
            {
                portal.isClosed = true;
                UpdateCellBrickSourceType(portal.outCell, null, false, true);
            }
        }

        Start();
    }
}
