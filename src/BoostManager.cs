/*
 * Validates and runs the player's boosts on the current level. Most boosts queue their effect and
 * an end-turn notification on the level timeline with the same delay. The immediate ones call the
 * effects manager directly and notify only on success. The Can methods scan the board or the
 * target so callers can test whether a boost has anything to act on, and several process methods
 * repeat that check before acting. The optional boost panel is flagged busy for the length of a
 * slingshot.
 */
using UnityEngine;

public class BoostManager {
	private const int SLINGSHOT_HIT_DELAY = 350;

	private readonly LevelData _level;
	private BoostPanel _boostPanel;

	public BoostManager(LevelData level) {
		_level = level;
	}

	public void SetBoostPanel(BoostPanel bp) {
		_boostPanel = bp;
	}

	public bool TryProcessSlingshot(CellData cell) {
		// Slingshot rejects, in this order, fly cells, cells with nothing to hit, and uncovered
		// indestructible bricks. A covered indestructible brick is still accepted.
		if (cell.hasFly) {
			return false;
		}
		if (!cell.hasTrash && !cell.hasTreasure && !cell.hasJug && !cell.hasFog && cell.fixedBrick == null) {
			return false;
		}

		if (!cell.coversBricks && cell.fixedBrick != null && cell.fixedBrick.isIndestructible) {
			return false;
		}

		if (_boostPanel != null) {
			_boostPanel.BoostUsingNow = true;
		}

		// The cell's fall is locked for 350, and the type 3 hit and the end-turn notice both land
		// at 350. The panel's busy flag clears at 1050, that is 350 plus 700.
		_level.field.fallManager.SetCellLockTimeout(cell, SLINGSHOT_HIT_DELAY);
		_level.timeLineManager.Add(SLINGSHOT_HIT_DELAY, (param) => {
			cell.TakeHit((int) param[0]);
		}, 3, "slingshot boost");

		_level.timeLineManager.Add(SLINGSHOT_HIT_DELAY,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
				"slingshot boost endturnmanager notification");

		_level.timeLineManager.Add(SLINGSHOT_HIT_DELAY + 700, (param) => {
			if (_boostPanel != null) {
				_boostPanel.BoostUsingNow = false;
			}
		}, null, "slingshot boost wait end for boosts panel");

		if (_level.field.effectsManager.listener != null) {
			_level.field.effectsManager.listener.OnSlingShot(cell);
		}

		AudioManager.Instance.PlaySound("booster_slingshot");
		return true;
	}
	
	public void ProcessGlove(CellData firstCell, CellData secondCell) {
		_level.field.effectsManager.FreeSwap(firstCell, secondCell);
		_level.endTurnManager.OnUserUsedBoost();
	}

	public bool TryProcessMachete(CellData cell) {
		// Machete needs a fixed brick whose state implements ITransformableBrick, on a cell with
		// no cover, fly, web or spider leg.
		if (cell == null || cell.fixedBrick == null || !(cell.fixedBrick.State is ITransformableBrick) ||
		    cell.coversBricks || cell.hasFly || cell.hasWeb || cell.hasSpiderLeg) {
			return false;
		}

		_level.field.effectsManager.Transform(cell);
		AudioManager.Instance.PlaySound("fruitWater");
		return true;
	}

	public void ProcessShuffle() {
		_level.timeLineManager.Add(200,
			(param) => { _level.field.effectsManager.Shuffle(); }, null, "shuffle boost");

		_level.timeLineManager.Add(200,
			(param) => { _level.field.effectsManager.BoostShuffle(); }, null, "sound shuffle boost");

		_level.timeLineManager.Add(200,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
			"shuffle boost endturnmanager notification");
	}

	public void ProcessShovel() {
		_level.timeLineManager.Add(200,
			(param) => { _level.field.effectsManager.Shovel(); }, null, "shovel boost");

		_level.timeLineManager.Add(200,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
			"shovel boost endturnmanager notification");
	}

	public bool CanUseShovel() {
		for (int i = 0; i < _level.field.cells.Length; i++) {
			if (_level.field.cells[i].hasTrash) {
				return true;
			}
		}

		return false;
	}

	public void ProcessCutChains() {
		_level.timeLineManager.Add(200,
			(param) => { _level.field.effectsManager.CutChains(); }, null, "pincers boost");

		_level.timeLineManager.Add(200,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
			"pincers boost endturnmanager notification");
	}

	public bool CanUseCutChains() {
		for (int i = 0; i < _level.field.cells.Length; i++) {
			if (_level.field.cells[i].hasWeb) {
				return true;
			}
		}

		return false;
	}

	public bool TryProcessRocket(Vector2 currentDirection, CellData cell) {
		bool result = _level.field.effectsManager.Rocket(currentDirection, cell);
		// Rocket and sprawl line act immediately and report end of turn only when the effect
		// returns true.
		if (result) {
			_level.endTurnManager.OnUserUsedBoost();
		}

		return result;
	}

	public bool ProcessFreezeTime() {
		// The first property of boost library item 6 is read as seconds; for example, a value of 5
		// sets 5000 ms of frozen time. The method always returns true, so the time-restriction
		// check lives in CanFreezeTime.
		_level.frozenTimeLeft = BoostLibrary.Instance.GetItem(6).
			properties[0].value * 1000; //sec to ms
		if (_level.boostListener != null) {
			_level.boostListener.OnFrozenStatusChanged();
		}

		return true;
	}

	public bool CanFreezeTime() {
		return _level.isTimeRestricted;
	}

	public void ProcessSwatter() {
		_level.timeLineManager.Add(200,
			(param) => { _level.field.effectsManager.Swatter(); }, null, "swatter boost");

		_level.timeLineManager.Add(200,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
			"swatter boost endturnmanager notification");
	}

	/// <summary>
	/// The swatter is usable when some cell has a fly, some trash cell's TrashCED reports
	/// HasDrop(6), or the fly manager says it can generate. An empty cell array yields false.
	/// </summary>
	public bool CanUseSwatter() {
		for (int i = 0; i < _level.field.cells.Length; i++) {
			if (_level.field.cells[i].hasFly) {
				return true;
			}

			if (_level.field.cells[i].hasTrash && ((TrashCED) _level.field.cells[i].
				GetElementData(typeof(TrashCED))).HasDrop(6)) {
				
				return true;
			}
			
			if (_level.field.flyManager.CanPossiblyGenerate()) {
				return true;
			}
		}

		return false;
	}

	public void ProcessFan() {
		_level.timeLineManager.Add(200,
			(param) => { _level.field.effectsManager.Fan(); }, null, "fan boost");

		_level.timeLineManager.Add(200,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
			"fan boost endturnmanager notification");
	}

	/// <summary>
	/// The fan is usable when fog is anywhere on the board or some trash cell holds drop 10.
	/// </summary>
	public bool CanUseFan() {
		for (int i = 0; i < _level.field.cells.Length; i++) {
			if (_level.field.cells[i].hasFog) {
				return true;
			}

			if (_level.field.cells[i].hasTrash && ((TrashCED) _level.field.cells[i].
				GetElementData(typeof(TrashCED))).HasDrop(10)) {
				
				return true;
			}
		}

		return false;
	}

	public bool ProcessSprawlLine(Vector2 currentDirection, CellData cell) {
		bool result = _level.field.effectsManager.SprawlLine(currentDirection, cell);
		if (result) {
			_level.endTurnManager.OnUserUsedBoost();
		}

		return result;
	}

	public bool ProcessDistillation(CellData cell) {
		if (!CanUseDistillation(cell)) {
			return false;
		}

		// Distillation works on a 2x2 block whose top-left corner is the chosen cell.
		var cellList = new System.Collections.Generic.List<CellData>() {
			cell, 
			cell.rightCell, 
			cell.bottomCell, 
			cell.bottomRightCell 
		};

		for (var i = 0; i < cellList.Count; i++) {
			// Each of the four cells is fall-locked for 2100, and an end-turn notification with
			// the same delay is queued inside the loop.
			_level.field.fallManager.SetCellLockTimeout(cellList[i], 2100);
			_level.timeLineManager.Add(2100,
				(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
				"discillation boost endturnmanager notification");
		}

		_level.field.effectsManager.Distillation(cell);
		return true;
	}

	public bool CanUseDistillation(CellData cell) {
		if (cell == null) {
			return false;
		}

		var cellList = new System.Collections.Generic.List<CellData>() {
			cell, 
			cell.rightCell, 
			cell.bottomCell, 
			cell.bottomRightCell 
		};

		// Every cell of the block must exist and hold an uncovered, colored fixed brick; a single
		// null neighbour fails the whole check.
		for (var i = 0; i < cellList.Count; i++) {
			if (cellList[i] == null) {
				return false;
			}

			if (cellList[i].fixedBrick == null) {
				return false;
			}

			if (cellList[i].coversBricks) {
				return false;
			}

			if (!cellList[i].fixedBrick.isColored) {
				return false;
			}
		}

		return true;
	}

	public void ProcessRewind() {
		_level.timeLineManager.Add(50,
			(param) => { _level.field.effectsManager.RewindBoostEffect(); }, null, "rewind boost");

		_level.timeLineManager.Add(50,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
			"rewind endturnmanager notification");
	}

	public void ProcessDarts() {
		_level.timeLineManager.Add(200,
			(param) => { _level.field.effectsManager.Darts(); }, null, "darts boost");

		_level.timeLineManager.Add(200,
			(param) => { _level.endTurnManager.OnUserUsedBoost(); }, null,
			"darts boost endturnmanager notification");
	}

	public bool TryProcessLantern(CellData cell) {
		if (!CanUseLantern(cell)) {
			return false;
		}

		_level.field.effectsManager.LanternCrosshit(cell);
		_level.endTurnManager.OnUserUsedBoost();
		return true;
	}

	public bool CanUseLantern(CellData cell) {
		// A cell counts as destroyable if it is enabled and covers bricks, holds trash, or has a
		// fixed brick that is not indestructible.
		System.Func<CellData, bool> isDestroyableCell = new System.Func<CellData, bool>((targetCell) => {
			if(targetCell.isEnabled && targetCell.coversBricks) {
				return true;
			} else if(targetCell.hasTrash 
				|| (targetCell.fixedBrick != null && !targetCell.fixedBrick.isIndestructible)) {

				return true;
			}

			return false;
		});

		// The target itself must be enabled, have no transparent body and not hold an antiline
		// brick. Because it lies in both its own row and its own column, it can satisfy the scans
		// below by itself.
		if (cell == null || cell.hasTransparentBody || !cell.isEnabled ||
			(cell.fixedBrick != null && cell.fixedBrick.State is AntilineBrickState)) {

			return false;
		}

		foreach (var currentCell in cell.field.cellCols[cell.col]) {
			if (isDestroyableCell(currentCell)) {
				return true;
			}
		}
		
		foreach (var currentCell in cell.field.cellRows[cell.row]) {
			if (isDestroyableCell(currentCell)) {
				return true;
			}
		}

		return false;
	}
	
	public bool IsValidGloveTarget(CellData cell) {
		// A glove target needs a fixed brick, swapping allowed by both the cell and the brick, and
		// a state that is not caterpillar, rune or locust.
		return cell != null && cell.fixedBrick != null && cell.AllowsSwap && cell.fixedBrick.AllowsSwap &&
		       !(cell.fixedBrick.State is CaterpillarBrickState || cell.fixedBrick.State is RuneBrickState ||
		         cell.fixedBrick.State is LocustBrickState);
	}
}
