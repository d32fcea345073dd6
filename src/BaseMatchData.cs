/*
 * Models one detected match of same-colored bricks and carries out its explosion on the field. A
 * match is built by a TryCreate factory and given the field through Init. Blow then runs the whole
 * sequence: turn counter, conditions, listener and score, fall locks, hits on the match and
 * neighbour cells, an optional special brick on one cell, the match sound, and release of the
 * locks. Subclasses change behaviour through the three virtual hooks BlowCells,
 * GetTransformBrickParameterObject and OnMatchBlown, and through their order and score values.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using ZalmeNex;

public class BaseMatchData
{
    /// <summary>
    /// Cells of the match. IsValid, GetSideHitCells and the hits in Blow all read this list, and
    /// the special-brick fallback in Blow shuffles it in place.
    /// </summary>
    public List<CellData> cells = new List<CellData>();
    public CellData mainCell;
	public ColorLibItem color;
	public int order;
    /// <summary>
    /// Preferred cell for the special brick. When it is set, FiveMatchData also animates its simple
    /// bricks toward it.
    /// </summary>
    public CellData leadCell;
	/// <summary>
	/// Points that Blow adds through ChangeScore; zero or a negative value adds nothing.
	/// </summary>
	protected int _scoreCount;

    public BaseMatchData(int order)
    {
		this.order = order;
    }

	private FieldData _field;
    /// <summary>
    /// Must run before Blow, since nothing else sets _field.
    /// </summary>
    public void Init(FieldData field)
    {
        _field = field;
    }

    /**
     * Взрывает матч, указанные ячейки, и матч на сторонних ячейках, связанных с указанными
     */
    public void Blow()
    {
        // Counts matches within the current turn and builds the sound name from that count, capped
        // at five: the third match plays "match3", the seventh plays "match5". A special brick
        // below may replace the name.
        _field.level.matchesDoneOnTurn++;
        var matchTypeSound = _field.level.matchesDoneOnTurn <= 5? "match" + _field.level.matchesDoneOnTurn: "match5";
        _field.level.conditionManager.CountByMatchBlow(this);
        if (_field.listener != null)
            _field.listener.OnMatchBlow(this);
        if(_scoreCount > 0)
            _field.level.ChangeScore(_scoreCount);
        // Side cells are gathered once and reused for locking, hitting and unlocking, so all three
        // steps act on the same set.
        var sideCells = GetSideHitCells();
        // Every match and side cell is fall-locked before the hits and the spawn. The locks are
        // released only after OnMatchBlown, so the fall manager holds these cells for the whole
        // sequence.
        foreach (var cell in cells)
        {
            _field.fallManager.AddCellFallLock(cell);
        }
        foreach (var cell in sideCells)
        {
            _field.fallManager.AddCellFallLock(cell);
        }
        BlowCells();

        // Side cells take hit kind 2, match cells are hit through BlowCells.
        foreach (var cell in sideCells)
        {
            cell.TakeHit(HitType.BOMB, color);
        }
        
        // Null for the base class, so a plain match spawns nothing.
        var paramObj = GetTransformBrickParameterObject();
        CellData lastCell = null;
        if (paramObj != null)
        {
            //special match sounds
            if(paramObj.id == 12)
                matchTypeSound = "match4_app";
            if (paramObj.id == 5)
                matchTypeSound = "match_3ex";
            if (paramObj.id == 4)
                matchTypeSound = "match_3ex";
            CellData specialCell = null;
            // The lead cell takes the special brick only if it has no fixed brick and does not
            // block bricks. Otherwise the match cells are shuffled and the first free one is used,
            // so the spot is random. If no cell qualifies, nothing is spawned.
            if (leadCell != null && leadCell.fixedBrick == null && !leadCell.blocksBricks)
            {
                specialCell = leadCell;
                _field.SpawnBrick(leadCell, paramObj);
                _field.delayedEffectManager.Add(new DelayedEffect(param => _field.matchManager.MatchAtLanding((CellData)param[0]), leadCell));
            }
            else
            {
                cells.Shuffle();
                for(int i = 0; i < cells.Count; i++)
                {
                    if (cells[i].fixedBrick == null && !cells[i].blocksBricks)
                    {
                        lastCell = cells[i];
                        specialCell = cells[i];
                        _field.SpawnBrick(cells[i], paramObj);
                        _field.delayedEffectManager.Add(new DelayedEffect(param => _field.matchManager.MatchAtLanding((CellData)param[0]), cells[i]));
                        break;
                    }
                }
            }

            // Walks the caterpillar chain forward from the spawn cell, clearing each reservation.
            // A cell keeps its interested caterpillar only when its previous chain cell holds a
            // caterpillar brick. The walk stops at the first cell with no interested caterpillar
            // or at the chain end.
            while (specialCell != null && specialCell.interestedCaterpillar != null)
            {
                specialCell.isReservedForCaterpillar = false;
                var empty = specialCell.PrevCaterpillarCell != null && specialCell.PrevCaterpillarCell.fixedBrick != null && specialCell.PrevCaterpillarCell.fixedBrick.State is CaterpillarBrickState;
                if(!empty)
                    specialCell.interestedCaterpillar = null;
                specialCell = specialCell.NextCaterpillarCell;
            }
        }
        
        if (matchTypeSound != string.Empty)
            AudioManager.Instance.PlaySound(matchTypeSound, false, 0.05f);
        
        OnMatchBlown(_field);
        foreach (var cell in cells)
        {
            _field.fallManager.RemoveCellFallLock(cell);
        }
        foreach (var cell in sideCells)
        {
            _field.fallManager.RemoveCellFallLock(cell);
        }

        // Set only on the shuffled-cell path. That cell gets a second landing-match check, queued
        // after the locks are released, besides the one queued at spawn.
        if (lastCell != null)
        {
            _field.delayedEffectManager.Add(new DelayedEffect(param => _field.matchManager.MatchAtLanding((CellData)param[0]), lastCell));
        }
        _field.level.OnMatchBlown();
    }

    protected virtual BrickParams GetTransformBrickParameterObject()
    {
        return null;
    }

    /// <summary>
    /// Collects each orthogonal neighbour of the match cells that is not itself in the match, once.
    /// A horizontal three in the open board gives eight cells: three above, three below, and one at
    /// each end.
    /// </summary>
    public List<CellData> GetSideHitCells()
    {
        var rs = new List<CellData>();
        foreach (var cell in cells)
        {
            if (cell.topCell != null && !rs.Contains(cell.topCell) && !cells.Contains(cell.topCell))
                rs.Add(cell.topCell);
            if (cell.bottomCell != null && !rs.Contains(cell.bottomCell) && !cells.Contains(cell.bottomCell))
                rs.Add(cell.bottomCell);
            if (cell.leftCell != null && !rs.Contains(cell.leftCell) && !cells.Contains(cell.leftCell))
                rs.Add(cell.leftCell);
            if (cell.rightCell != null && !rs.Contains(cell.rightCell) && !cells.Contains(cell.rightCell))
                rs.Add(cell.rightCell);
        }
        return rs;
    }

    /// <summary>
    /// Default hit with value 1 and the match color; FiveMatchData overrides it with 4.
    /// </summary>
    protected virtual void BlowCells()
    {
        foreach (var cell in cells)
            cell.TakeHit(1, color);
    }
    
    protected virtual void OnMatchBlown(FieldData field)
    {
    }

    /// <summary>
    /// Sorts ascending by order and fits List.Sort.
    /// </summary>
    public static int CompareByOrder(BaseMatchData a, BaseMatchData b)
    {
        return a.order - b.order;
    }

    /// <summary>
    /// Проверка на то, остаются ли ячейки на месте. Если какая-то останавливает приток фишек, матч будет невалиден
    /// Или когда в одну из ячеек ставят лазер
    /// </summary>
    public bool IsValid
    {
        get
        {
            // Fails when the main cell has lost its colored brick. It also fails when any match
            // cell is empty, uncolored or holds a color other than the match color.
            var draggable = mainCell.fixedBrick;
            if (draggable == null || !draggable.isColored)
            {
                return false;
            }
            foreach (var cell in cells)
            {
                var brick = cell.fixedBrick;
                if (brick == null || !brick.isColored || brick.color != color)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Adds the move's cells, skipping both swap cells and any cell already present, so repeated
    /// merges add nothing twice.
    /// </summary>
    public void MergeMove(MoveData move)
    {
        foreach (var moveCell in move.cells)
        {
            if (moveCell != move.primarySwapCell && moveCell != move.secondarySwapCell && !cells.Contains(moveCell))
            {
                cells.Add(moveCell);
            }
        }
    }
}

public class FiveMatchData : BaseMatchData
{
	public FiveMatchData() : base(4)
	{
		this._scoreCount = SettingsLibrary.Instance.client.fiveMatchScore;
	}

    public static FiveMatchData TryCreate(CellData mainCell, CellData leftCell1, CellData leftCell2,
        CellData rightCell1, CellData rightCell2, CellData topCell1, CellData topCell2, CellData bottomCell1, CellData bottomCell2)
    {
        // A line needs two matched cells on each side of the main cell. If both axes qualify, the
        // horizontal one is used; otherwise null is returned.
        var isHorizontal = leftCell2 != null && rightCell2 != null;
        var isVertical = topCell2 != null && bottomCell2 != null;
        FiveMatchData match = null;
        if (isHorizontal || isVertical)
        {
            match = new FiveMatchData();
            var list = match.cells;
            match.mainCell = mainCell;
            // Cells are stored as main, near pair, far pair (horizontally: main, left1, right1,
            // left2, right2). The list starts empty, so each Insert appends.
            list.Insert(0, mainCell);
            var cur = 1;
            if (isHorizontal)
            {
                list.Insert(cur++, leftCell1);
                list.Insert(cur++, rightCell1);
                list.Insert(cur++, leftCell2);
                list.Insert(cur, rightCell2);
            }
            else
            {
                list.Insert(cur++, topCell1);
                list.Insert(cur++, bottomCell1);
                list.Insert(cur++, topCell2);
                list.Insert(cur, bottomCell2);
            }
        }
        return match;
    }

    protected override void BlowCells()
    {
        // With a lead cell, every simple brick among the match cells starts its transform
        // animation toward it before the hits land.
        if (leadCell != null)
        {
            foreach (var cell in cells)
            {
                if (cell.fixedBrick == null)
                    continue;
                var simpleBrickState = cell.fixedBrick.State as SimpleBrickState;
                if (simpleBrickState != null)
                    simpleBrickState.TransformAnimation(leadCell);
            }
        }
        foreach (var cell in cells)
            cell.TakeHit(4, color);
    }

    /// <summary>
    /// Makes every five-match spawn a special brick with id 4, which also selects the "match_3ex"
    /// sound in Blow.
    /// </summary>
    protected override  BrickParams GetTransformBrickParameterObject()
    {
        return new BrickParams() {id = 4};
    }
}
