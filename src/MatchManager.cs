/*
 * Finds and blows matches on the field. MatchAtSwap, MatchAtLanding and MatchSimple blow the best
 * match around one cell at once. MatchEverything scans every cell and queues what it finds, and
 * Update blows the queue one match per call. When a landing match would grow with bricks still
 * falling, a trigger pairs that brick with the cell, and Trigger rechecks the cell once the brick
 * arrives. Init must supply the field first, since every search reads its cells and rules manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class MatchManager {
	private FieldData _field;
	private List<BaseMatchData> _sheduledMatches = new List<BaseMatchData>();
	private List<TriggerStruct> _triggers = new List<TriggerStruct>();
	/// <summary>
	/// Set whenever a full scan finds something. Update then rescans once the queue drains, so
	/// cascades keep being checked until a scan comes back empty.
	/// </summary>
	private bool _needsToRefreshMatches;

	public MatchManager() {
	}

	public void Init(FieldData field) {
		this._field = field;
		this._sheduledMatches.Clear();
	}

	/// <summary>
	/// Blows at most one queued match per call. The flag is cleared before the rescan so that the
	/// scan itself can set it again.
	/// </summary>
	public void Update(int timePassed) {
		this.UpdateSheduledMatches();
		if (this._sheduledMatches.Count == 0 && this._needsToRefreshMatches) {
			this._needsToRefreshMatches = false;
			this.MatchEverything();
		}
	}

	/// <summary>
	/// Picks and removes the queued match ranking highest by CompareByOrder, with ties going to the
	/// earlier entry. An empty queue leaves matchNo at 0 and removes nothing. An invalid pick is
	/// dropped and the method recurses over the rest, until one valid match blows or the queue
	/// empties.
	/// </summary>
	private void UpdateSheduledMatches() {
		BaseMatchData match = null;
		int matchNo = 0;
		for (int i = 0; i < this._sheduledMatches.Count; i++) {
			BaseMatchData found = this._sheduledMatches[i];
			if (match == null || BaseMatchData.CompareByOrder(found, match) > 0) {
				match = found;
				matchNo = i;
			}
		}
		if (matchNo < this._sheduledMatches.Count) {
			this._sheduledMatches.RemoveAt(matchNo);
		}
		if (match != null && match.IsValid) {
			match.Blow();
		} else if (this._sheduledMatches.Count > 0) {
			this.UpdateSheduledMatches();
		}
	}

	public void Clear() {
		this._sheduledMatches.Clear();
		this._triggers.Clear();
	}

	/// <summary>
	/// Queues one initialised match for each cell where the factory builds one, without blowing
	/// any. The result tells whether anything was queued.
	/// </summary>
	public bool MatchEverything() {
		bool foundAny = false;
		foreach (CellData cell in this._field.cells) {
			BaseMatchData match = MatchDataFactory.CreateFromCell(cell, false, false, this._field.level.rulesManager.AllowSquareMatches);
			if (match == null) {
				continue;
			}
			foundAny = true;
			this._needsToRefreshMatches = true;
			match.Init(this._field);
			this._sheduledMatches.Add(match);
		}
		return foundAny;
	}

	/// <summary>
	/// Evaluates both swapped cells before blowing either. Each match absorbs the swap move the
	/// search manager finds in the opposite direction, if there is one.
	/// </summary>
	public bool MatchAtSwap(CellData primaryCell, CellData secondaryCell) {
		var match1 = this.BestMatchWhichIncludesCell(primaryCell, false, false, this._field.level.rulesManager.AllowSquareMatches);
		var match2 = this.BestMatchWhichIncludesCell(secondaryCell, false, false, this._field.level.rulesManager.AllowSquareMatches);
		if (match1 != null) {
			var tempMove = this._field.swapManager.swapSearchManager.FindAvailableSwapMove(secondaryCell, primaryCell);
			if (tempMove != null) {
				match1.MergeMove(tempMove);
			}
		}
		if (match2 != null) {
			var tempMove = this._field.swapManager.swapSearchManager.FindAvailableSwapMove(primaryCell, secondaryCell);
			if (tempMove != null) {
				match2.MergeMove(tempMove);
			}
		}
		// With two matches, match2's cells are fall-locked while match1 blows, so bricks cannot
		// drop into them before match2 blows. The locks are lifted right after.
		if (match1 != null && match2 != null) {
			foreach (CellData item in match2.cells) {
				this._field.fallManager.AddCellFallLock(item);
			}
		}
		if (match1 != null) {
			match1.leadCell = primaryCell;
			match1.Blow();
		}
		if (match2 != null) {
			match2.leadCell = secondaryCell;
			match2.Blow();
		}
		if (match1 != null && match2 != null) {
			foreach (CellData item in match2.cells) {
				this._field.fallManager.RemoveCellFallLock(new object[] { item });
			}
		}
		if (match1 == null) {
			this.ShowFlyFeedback(primaryCell);
		}
		if (match2 == null) {
			this.ShowFlyFeedback(secondaryCell);
		}
		return match1 != null || match2 != null;
	}

	/// <summary>
	/// Searches again with ignoreFly set, then pulses each cell of the resulting match that has a
	/// fly.
	/// </summary>
	private void ShowFlyFeedback(CellData cell) {
		BaseMatchData flyMatch = this.BestMatchWhichIncludesCell(cell, false, true, this._field.level.rulesManager.AllowSquareMatches);
		if (flyMatch != null) {
			for (int i = 0; i < flyMatch.cells.Count; i++) {
				if (flyMatch.cells[i].hasFly) {
					flyMatch.cells[i].FeedbackImpulse();
				}
			}
		}
	}

	public bool IsStable {
		get {
			return this._sheduledMatches.Count == 0 && !this._needsToRefreshMatches;
		}
	}

	/// <summary>
	/// Collects and removes every trigger waiting on this brick. i steps back after RemoveAt so the
	/// next entry is not skipped. Each stored cell is then rechecked, which may add new triggers.
	/// </summary>
	public void Trigger(BrickData brick) {
		List<CellData> targetCells = null;
		for (int i = 0; i < this._triggers.Count; i++) {
			if (this._triggers[i].brick == brick) {
				if (targetCells == null) {
					targetCells = new List<CellData>();
				}
				targetCells.Add(this._triggers[i].cell);
				this._triggers.RemoveAt(i);
				i--;
			}
		}
		if (targetCells == null) {
			return;
		}
		for (int i = 0; i < targetCells.Count; i++) {
			this.MatchAtLanding(targetCells[i]);
		}
	}

	/// <summary>
	/// Exchanges only the fixedBrick references, searches around both cells, then swaps the
	/// references back. No brick is moved or notified. The zero to two returned matches are
	/// initialised but not blown.
	/// </summary>
	public List<BaseMatchData> GetSwapResultMatches(CellData primaryCell, CellData secondaryCell) {
		var tempBrick = primaryCell.fixedBrick;
		primaryCell.fixedBrick = secondaryCell.fixedBrick;
		secondaryCell.fixedBrick = tempBrick;
		List<BaseMatchData> res = new List<BaseMatchData>(2);
		var match1 = this.BestMatchWhichIncludesCell(primaryCell, false, false, this._field.level.rulesManager.AllowSquareMatches);
		var match2 = this.BestMatchWhichIncludesCell(secondaryCell, false, false, this._field.level.rulesManager.AllowSquareMatches);
		if (match1 != null) {
			res.Add(match1);
		}
		if (match2 != null) {
			res.Add(match2);
		}
		tempBrick = primaryCell.fixedBrick;
		primaryCell.fixedBrick = secondaryCell.fixedBrick;
		secondaryCell.fixedBrick = tempBrick;
		return res;
	}

	/// <summary>
	/// Compares the match made only of settled bricks with the one that also counts incoming
	/// bricks. On an equal order the settled match blows now. If the incoming one ranks higher, a
	/// trigger is stored for each brick still falling into it, and the cell is rechecked when that
	/// brick lands. Nothing happens when neither match exists.
	/// </summary>
	public void MatchAtLanding(CellData cell) {
		BaseMatchData match1 = this.BestMatchWhichIncludesCell(cell, false, false, this._field.level.rulesManager.AllowSquareMatches);
		// allowIncoming lets cells whose brick is still falling count, so this match can exceed
		// match1.
		BaseMatchData match2 = this.BestMatchWhichIncludesCell(cell, true, false, this._field.level.rulesManager.AllowSquareMatches);
		if (match1 != null && (match2 == null || BaseMatchData.CompareByOrder(match1, match2) >= 0)) {
			match1.leadCell = cell;
			match1.Blow();
			return;
		}
		if (match2 != null) {
			for (int i = 0; i < match2.cells.Count; i++) {
				if (match2.cells[i].fixedBrick == null) {
					this._triggers.Add(new TriggerStruct() {
						brick = match2.cells[i].incomingBrick,
						cell = cell
					});
				}
			}
		}
	}

	public List<BaseMatchData> GetMatchList() {
		var totalNumberOfCells = this._field.cells.Length;
		var res = new List<global::BaseMatchData>(totalNumberOfCells);
		for (int i = 0; i < totalNumberOfCells; i++) {
			BaseMatchData match = MatchDataFactory.CreateFromCell(this._field.cells[i], false, false, this._field.level.rulesManager.AllowSquareMatches);
			if (match != null) {
				res.Add(match);
			}
		}
		return res;
	}

	public bool MatchSimple(CellData cell) {
		BaseMatchData match = BestMatchWhichIncludesCell(cell, false, false, this._field.level.rulesManager.AllowSquareMatches);
		if (match != null) {
			match.leadCell = cell;
			match.Blow();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns null at once for a cell with no settled brick, unless incoming bricks are allowed
	/// and one is on its way. Otherwise it tries candidates from the cell itself, from up to two
	/// steps in each of the four directions, and from the top-left neighbour when squares are
	/// allowed. Only the winner is initialised.
	/// </summary>
	private BaseMatchData BestMatchWhichIncludesCell(CellData cell, bool allowIncoming, bool ignoreFly = false, bool allowSquares = false) {
		BaseMatchData res;
		if (cell.fixedBrick == null && !(allowIncoming && cell.incomingBrick != null)) {
			return null;
		}
		res = MatchDataFactory.CreateFromCell(cell, allowIncoming, ignoreFly, allowSquares);
		if (cell.leftCell != null) {
			res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.leftCell, allowIncoming, ignoreFly, allowSquares), cell);
			if (cell.leftCell.leftCell != null) {
				res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.leftCell.leftCell, allowIncoming, ignoreFly, allowSquares), cell);
			}
		}
		if (cell.rightCell != null) {
			res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.rightCell, allowIncoming, ignoreFly, allowSquares), cell);
			if (cell.rightCell.rightCell != null) {
				res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.rightCell.rightCell, allowIncoming, ignoreFly, allowSquares), cell);
			}
		}
		if (cell.topCell != null) {
			res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.topCell, allowIncoming, ignoreFly, allowSquares), cell);
			if (cell.topCell.topCell != null) {
				res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.topCell.topCell, allowIncoming, ignoreFly, allowSquares), cell);
			}
		}
		if (cell.bottomCell != null) {
			res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.bottomCell, allowIncoming, ignoreFly, allowSquares), cell);
			if (cell.bottomCell.bottomCell != null) {
				res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.bottomCell.bottomCell, allowIncoming, ignoreFly, allowSquares), cell);
			}
		}
		if (allowSquares) {
			if (cell.topLeftCell != null) {
				res = this.GetBetterMatchWhichIncludesCell(res, MatchDataFactory.CreateFromCell(cell.topLeftCell, allowIncoming, ignoreFly, allowSquares), cell);
			}

		}
		if (res != null) {
			res.Init(this._field);
		}
		return res;
	}

	/// <summary>
	/// A candidate wins only with a strictly higher order and cells that include the target.
	/// Against order 2, an order-3 candidate holding the cell wins, while another order 2 loses, so
	/// earlier-checked positions keep ties.
	/// </summary>
	private BaseMatchData GetBetterMatchWhichIncludesCell(BaseMatchData match1, BaseMatchData match2, CellData cell) {
		if (match2 == null || (match1 != null && match2.order <= match1.order)) {
			return match1;
		}
		for (int i = 0; i < match2.cells.Count; i++) {
			if (match2.cells[i] == cell) {
				return match2;
			}
		}
		return match1;
	}

	/// <summary>
	/// Checks the cell and its four direct neighbours only, stopping at the first match found.
	/// Nothing is initialised or blown.
	/// </summary>
	public bool CheckCreatesMacthes(CellData cell) {
		BaseMatchData match = MatchDataFactory.CreateFromCell(cell, false, false, this._field.level.rulesManager.AllowSquareMatches);
		if (match != null) {
			return true;
		}
		if (cell.leftCell != null) {
			match = MatchDataFactory.CreateFromCell(cell.leftCell, false, false, this._field.level.rulesManager.AllowSquareMatches);
			if (match != null) {
				return true;
			}
		}
		if (cell.rightCell != null) {
			match = MatchDataFactory.CreateFromCell(cell.rightCell, false, false,
			                                        this._field.level.rulesManager.AllowSquareMatches);
			if (match != null) {
				return true;
			}
		}
		if (cell.topCell != null) {
			match = MatchDataFactory.CreateFromCell(cell.topCell, false, false, this._field.level.rulesManager.AllowSquareMatches);
			if (match != null) {
				return true;
			}
		}
		if (cell.bottomCell != null) {
			match = MatchDataFactory.CreateFromCell(cell.bottomCell, false, false, this._field.level.rulesManager.AllowSquareMatches);
			if (match != null) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Pairs a falling brick with the landing cell to recheck when Trigger runs for that brick.
	/// </summary>
	public class TriggerStruct {
		public CellData cell;
		public BrickData brick;
	}

}
