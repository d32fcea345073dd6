/*
 * Runs brick swaps on the field. TryToSwap accepts only allowed, orthogonally adjacent moves.
 * StartSwap locks both bricks and cells, and Update slides the bricks over SWAP_TIME before
 * committing them to their new cells. A user swap giving neither combo nor match plays back in
 * reverse. Locust swaps reuse the same animation, moving upward or along the shortest path to a
 * receiver.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SwapManager {
	public const int SWAP_TIME = 120;
	public SwapSearchManager swapSearchManager;
	private FieldData _field;
	private bool _isSwapInProgress;
	private bool _isInstant;
	private bool _mustMatch;
	private CellData _primaryCell;
	private CellData _secondaryCell;
	private BrickData _forwardBrick;
	private BrickData _backwardBrick;
	private int _deltaX;
	private int _deltaY;
	private float _totalTime;
	private List<Cell> _cellsAllowedForSwap = new List<Cell>();
	private List<CellData> _cellsWithLocustReceiver = new List<CellData>();

	public SwapManager() {
	}

	public void Init(FieldData field) {
		this.swapSearchManager = new SwapSearchManager();
		this.swapSearchManager.Init(field);
		this._field = field;
	}

	/// <summary>
	/// _totalTime is clamped to SWAP_TIME, or jumps straight to it for instant swaps. For a
	/// one-column move with 60 units elapsed, the forward brick sits half a column past its start
	/// and the backward brick half a column back.
	/// </summary>
	public void Update(int timePassed) {
		if (!this._isSwapInProgress) {
			return;
		}
		this._totalTime = this._isInstant ? SWAP_TIME : Mathf.Min(this._totalTime + timePassed, SWAP_TIME);
		float currentDeltaX = this._deltaX * this._totalTime / SWAP_TIME;
		float currentDeltaY = this._deltaY * this._totalTime / SWAP_TIME;
		this._forwardBrick.floatCol = this._primaryCell.col + currentDeltaX;
		this._forwardBrick.floatRow = this._primaryCell.row + currentDeltaY;
		this._backwardBrick.floatCol = this._secondaryCell.col - currentDeltaX;
		this._backwardBrick.floatRow = this._secondaryCell.row - currentDeltaY;
		if (this._forwardBrick.listener != null) {
			this._forwardBrick.listener.OnBrickPositionChange(false);
		}
		if (this._backwardBrick.listener != null) {
			this._backwardBrick.listener.OnBrickPositionChange(false);
		}
		// On completion, hit locks drop and the bricks are fixed to their new cells before any
		// check, so the searches see the swapped layout.
		if (System.Math.Abs(this._totalTime - SWAP_TIME) < 0.1f) {
			this._forwardBrick.RemoveHitLock();
			this._backwardBrick.RemoveHitLock();
			this._primaryCell.fixedBrick = this._backwardBrick;
			this._secondaryCell.fixedBrick = this._forwardBrick;
			this._backwardBrick.FixToCell(this._primaryCell, false);
			this._forwardBrick.FixToCell(this._secondaryCell, false);
			// Swaps that need no match count as successful. Otherwise a combo is tried first, then
			// a match with the secondary cell, which now holds the moved brick, as primary.
			bool madeCombo = !this._mustMatch || this._field.comboManager.OnSwap(this._primaryCell, this._secondaryCell);
			bool movedBrick = !this._mustMatch || madeCombo || this._field.matchManager.MatchAtSwap(this._secondaryCell, this._primaryCell);
			if (!madeCombo && !movedBrick) {
				// The reverse swap needs no match, so it ends at its own completion. The
				// in-progress flag stays set meanwhile.
				this.StartSwap(this._secondaryCell, this._primaryCell, false);
				AudioManager.Instance.PlaySound("fruitMoveTrue", false, 0.05f);
			} else {
				if (this._backwardBrick.State != null) {
					this._backwardBrick.State.OnCellChanged();
				}
				if (this._forwardBrick.State != null) {
					this._forwardBrick.State.OnCellChanged();
				}
				this._isSwapInProgress = false;
				this._backwardBrick = null;
				this._forwardBrick = null;
				if (this._mustMatch) {
					this._field.level.endTurnManager.OnUserMadeSwap();
				}
				AudioManager.Instance.PlaySound("fruitMoveFalse", false, 0.05f);
			}
			// These removals come after any reverse StartSwap, which has already added locks for
			// the same two cells.
			this._field.fallManager.RemoveCellFallLock(this._primaryCell);
			this._field.fallManager.RemoveCellFallLock(this._secondaryCell);
		}
	}

	public void Clear() {
		this._isSwapInProgress = false;
		this._mustMatch = false;
		this._isInstant = false;
	}

	public bool IsStable {
		get {
			return !this._isSwapInProgress;
		}
	}

	/// <summary>
	/// A non-empty allowed list refuses cells outside it by row and column. Otherwise the cell, its
	/// settled brick and both swap permissions decide.
	/// </summary>
	public bool IsAllowedToSwap(CellData cell) {
		if (this._cellsAllowedForSwap.Count > 0 && !this.IsCellInAllowedList(cell)) {
			return false;
		}
		return cell.fixedBrick != null && cell.AllowsSwap && cell.fixedBrick.AllowsSwap;
	}

	/// <summary>
	/// Ignored while a swap runs. From row 3 col 4, a move to col 5 is accepted, while row 4 col 5
	/// is rejected.
	/// </summary>
	public void TryToSwap(CellData fromCell, int toRow, int toCol, bool isInstant = false) {
		if (this._isSwapInProgress) {
			return;
		}
		int deltaCol = Mathf.Abs(fromCell.col - toCol);
		int deltaRow = Mathf.Abs(fromCell.row - toRow);
		if (deltaCol == 0) {
			if (deltaRow != 1) {
				return;
			}
		} else if (deltaRow == 0) {
			if (deltaCol != 1) {
				return;
			}
		} else {
			return;
		}
		var toCell = this._field.GetCell(toRow, toCol, true);
		if (toCell == null) {
			return;
		}
		this._isInstant = isInstant;
		if (this.IsAllowedToSwap(fromCell) && this.IsAllowedToSwap(toCell)) {
			// A combo handled before the swap counts the turn without any animation here.
			if (this._field.comboManager.OnPreSwap(fromCell, toCell)) {
				this._field.level.endTurnManager.OnUserMadeSwap();
                
				return;
			}
			if (fromCell.fixedBrick.listener != null) {
				fromCell.fixedBrick.listener.OnBrickIsPrimaryInSwap();
			}
			this.StartSwap(fromCell, toCell, true);
			if (this._field.listener != null) {
				this._field.listener.OnSwap();
			}
		}
	}

	private void StartSwap(CellData fromCell, CellData toCell, bool mustMatch) {
		this._mustMatch = mustMatch;
		this._primaryCell = fromCell;
		this._secondaryCell = toCell;
		this._forwardBrick = this._primaryCell.fixedBrick;
		this._backwardBrick = this._secondaryCell.fixedBrick;
		this._forwardBrick.AddHitLock();
		this._backwardBrick.AddHitLock();
		this._field.fallManager.AddCellFallLock(this._primaryCell);
		this._field.fallManager.AddCellFallLock(this._secondaryCell);
		this._deltaX = toCell.col - fromCell.col;
		this._deltaY = toCell.row - fromCell.row;
		this._isSwapInProgress = true;
		this._totalTime = 0;
	}

	/// <summary>
	/// Expects the locust cell's brick to hold a LocustBrickState. The cell above is preferred.
	/// When it is off the field or not swappable, the next path cell toward a receiver is used if
	/// it holds a brick. An upward swap clears the cached path. A target without a brick, or
	/// holding a locust, fails.
	/// </summary>
	public bool LocustSwap(CellData locustCell) {
		CellData targetCell = locustCell.topCell;
		if (locustCell.row - 1 < 0 || targetCell == null || !this.IsAllowedToSwap(targetCell)) {
			targetCell = this.GetNextLocustPathCell(locustCell);
			if (targetCell != null && targetCell.fixedBrick != null) {
				return this.ProcessSwapLocust(locustCell, targetCell);
			}
		}
		if (targetCell == null || targetCell.fixedBrick == null || (targetCell.fixedBrick != null && targetCell.fixedBrick.State is LocustBrickState)) {
			return false;
		}
		LocustBrickState locustState = locustCell.fixedBrick.State as LocustBrickState;
		locustState.pathToReceiver = null;
		return this.ProcessSwapLocust(locustCell, targetCell);
	}

	/// <summary>
	/// The path is computed once and cached on the brick state. Entry 1 is returned as the next
	/// step, and a path shorter than two entries gives null.
	/// </summary>
	public CellData GetNextLocustPathCell(CellData locustCell) {
		LocustBrickState locustState = locustCell.fixedBrick.State as LocustBrickState;
		CellData targetCell = null;
		if (locustState.pathToReceiver == null) {
			locustState.pathToReceiver = this.GetLocustPathToReceiver(locustCell);
		}
		if (locustState.pathToReceiver != null && locustState.pathToReceiver.Count > 1) {
			targetCell = locustState.pathToReceiver[1];
		}
		return targetCell;
	}

	/// <summary>
	/// Keeps the shortest path by entry count, with the first receiver winning ties. If no receiver
	/// is reachable, the result is null.
	/// </summary>
	private List<CellData> GetLocustPathToReceiver(CellData locustCell) {
		List<CellData> shortestPath = null;
		int minLength = int.MaxValue;
		foreach (CellData receiverCell in this._cellsWithLocustReceiver) {
			List<CellData> currentPath = this._field.locustManager.Pathfinder.GetPath(locustCell, receiverCell);
			if (currentPath != null && currentPath.Count < minLength) {
				shortestPath = currentPath;
				minLength = currentPath.Count;
			}
		}
		return shortestPath;
	}

	/// <summary>
	/// Both cells get a fall-lock timeout of 170, and the swap starts without needing a match, so
	/// no turn is counted.
	/// </summary>
	private bool ProcessSwapLocust(CellData locustCell, CellData targetCell) {
		if (targetCell == null) {
			return false;
		}
		if (locustCell.fixedBrick.listener != null) {
			locustCell.fixedBrick.listener.OnBrickIsPrimaryInSwap();
		}
		this._field.fallManager.SetCellLockTimeout(locustCell, 170, null);
		this._field.fallManager.SetCellLockTimeout(targetCell, 170, null);
		this.StartSwap(locustCell, targetCell, false);
		return true;
	}

	public void AddLocustReceiverCell(CellData cell) {
		this._cellsWithLocustReceiver.Add(cell);
	}

	public void AddSwapAllowedCell(Cell cell) {
		if (this.IsCellInAllowedList(cell)) {
			return;
		}
		this._cellsAllowedForSwap.Add(cell);
	}

	public void ClearAllowedCellsList() {
		this._cellsAllowedForSwap.Clear();
	}
	private bool IsCellInAllowedList(CellData cellData) {
		var currCell = new Cell(cellData.row, cellData.col);
		return this.IsCellInAllowedList(currCell);
	}
	private bool IsCellInAllowedList(Cell cell) {
		return this._cellsAllowedForSwap.Any(c => c.row == cell.row && c.col == cell.col);
	}
}
