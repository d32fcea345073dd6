/*
 * Grows fog by one cell after a turn, when fog already existed and none was destroyed during the
 * turn. Fog elements add and remove themselves through Register and Unregister. OnFogDestroyed
 * marks the turn, and OnEndTurnAfterSwap resets that mark and snapshots whether fog exists. Play
 * then picks a neighbouring cell and spawns a new fog element there. Only the two turn flags are
 * saved; the list is filled again through Register.
 */
using System;
using System.Collections.Generic;

public class FogManager : IActor
{
    private FieldData _field;
    private LinkedList<FogCED> _list;
    
    // We can't check for spawn exactly at the end of the turn because
    // spawning is a cancellable action: > 1 fog can be created during the turn
    // but they can be fully destroyed during destroy cycle. 
    private bool _fogDestroyedThisTurn;
    /// <summary>
    /// Set from the list size at turn end, so fog that first appears during a turn does not grow in
    /// that same turn.
    /// </summary>
    private bool _fogExistedPreviousTurn;

    public FogManager()
    {
    }

    public ActorManager Manager { get; set; }

    public void Play()
    {
        // All three conditions must allow growth: no fog destroyed this turn, fog present now, and
        // fog present at the previous snapshot.
        if (_fogDestroyedThisTurn == true || _list.Count == 0 || _fogExistedPreviousTurn == false)
            return;

        var cell = GetCellToGrow();
        if (cell == null)
            return;

        var paramStruct = new CEDParamStruct
        {
            id = 10,
        };
        _field.SpawnCellElement(cell, paramStruct);
    }

    private CellData GetCellToGrow()
    {
        List<CellData> cellPool = new List<CellData>();

        // Add all cells around fog-elements.
        for (LinkedListNode<FogCED> node = _list.First; node != null; node = node.Next)
        {
            var parentCell = node.Value.ParentCell;

            // Each neighbour is added once, even when it borders several fog cells. Contains is a
            // linear scan, so gathering the pool costs quadratic time in the number of fog cells.
            if (parentCell.topCell != null && cellPool.Contains(parentCell.topCell) == false)
                cellPool.Add(parentCell.topCell);

            if (parentCell.bottomCell != null && cellPool.Contains(parentCell.bottomCell) == false)
                cellPool.Add(parentCell.bottomCell);

            if (parentCell.leftCell != null && cellPool.Contains(parentCell.leftCell) == false)
                cellPool.Add(parentCell.leftCell);

            if (parentCell.rightCell != null && cellPool.Contains(parentCell.rightCell) == false)
                cellPool.Add(parentCell.rightCell);
        }

        // Shuffle resulting cells.
        ZalmeNex.PFExtension.Shuffle(cellPool);

        // First - simple brick state targeted cells (unless covered, locked, webbed or honeyed)
        // Second - line\bomb\colorbomb state targeted cells without a fly
        foreach (CellData cell in cellPool)
        {
            if (cell.coversBricks == false && cell.fixedBrick != null && cell.fixedBrick.State is SimpleBrickState
                && cell.fixedBrick.BrickElement == null && cell.fallLockCount == 0 && cell.hasWeb == false
                && cell.hasHoney == false)
            {
                return cell;
            }
        }

        foreach (CellData cell in cellPool)
        {
            // This pass does not check coversBricks or fallLockCount, unlike the first pass.
            if (cell.hasFly == false && cell.fixedBrick != null && cell.fixedBrick.BrickElement == null && (
                cell.fixedBrick.State is LineBrickState || cell.fixedBrick.State is BombBrickState || cell.fixedBrick.State is ColorBombBrickState)
                && cell.hasWeb == false && cell.hasHoney == false)
            {
                return cell;
            }
        }

        // Null makes Play skip the spawn for this turn.
        return null;
    }

    public void Clear()
    {
        _field.actorManager.Remove(this);
        // Only the list is emptied; both turn flags keep their values.
        _list.Clear();
    }

    public void Init(FieldData field)
    {
        _field = field;
        _list = new LinkedList<FogCED>();
    }

    public void Load()
    {
        _field.actorManager.Add(this);
    }

    public void RegisterFogExistence()
    {
        // Snapshots only the existence flag and leaves the destroyed flag untouched, unlike
        // OnEndTurnAfterSwap.
        _fogExistedPreviousTurn = (_list.Count > 0);
    }

    public void OnEndTurnAfterSwap()
    {
        _fogDestroyedThisTurn = false;
        _fogExistedPreviousTurn = (_list.Count > 0);
    }

    public void Register(FogCED fogCellElementData)
    {
        _list.AddLast(fogCellElementData);
    }

    public void Unregister(FogCED fogCellElementData)
    {
        _list.Remove(fogCellElementData);
    }

    public void OnFogDestroyed(FogCED fogCellElementData)
    {
        // The destroyed element is not removed from the list here; that happens in Unregister.
        _fogDestroyedThisTurn = true;
    }

    #region Save/Load

    public FogSaveData SaveToObject()
    {
        return new FogSaveData
        {
            destroyedThisTurn = _fogDestroyedThisTurn,
            existedBefore = _fogExistedPreviousTurn,
        };
    }

    public void LoadFromObject(FogSaveData file)
    {
        _fogDestroyedThisTurn = file.destroyedThisTurn;
        _fogExistedPreviousTurn = file.existedBefore;
    }

    #endregion
}
