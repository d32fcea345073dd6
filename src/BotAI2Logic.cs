/*
 * Plays a match-three level automatically as an input logic. Each Update either settles a finished
 * level through TryComplete or, once the field and timeline are stable, makes one swap. A move is
 * chosen by rebuilding two per-cell grids and then comparing every available move, first by type
 * and then by a lazily computed score. The first grid is an inaccessibility rating; the second is
 * a potential that sums how valuable clearing each cell is. With probability stupidityFactor, a
 * random move replaces the scored choice. Start must run first so the enabled-cell count used for
 * colour-bomb scoring is set.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections.Generic;
using ZalmeNex;

public class BotAI2Logic : IInputLogic {
	protected FieldData _field;
	protected LevelData _level;

	protected MainLogic _mainLogic;

	protected int _numEnabledCells;
	/// <summary>
	/// Counts consecutive input calls made while turnsPassed stays unchanged.
	/// </summary>
	protected int _antistupor;
	protected int _lastTurnsPassed;

	/// <summary>
	/// Set by UpdatePotentials. It scales the value of bombs, lines, colour bombs and match
	/// bonuses, so harder-to-reach boards favour special bricks.
	/// </summary>
	protected float _hardToReachIndex;

	/// <summary>
	/// Indexed by cell or by row/column. It is rebuilt from scratch on each move search.
	/// </summary>
	private readonly PotencialField potential = new PotencialField();
	private readonly PotencialField inaccessible = new PotencialField();

	public bool _continueAfterFail;
	protected Action _recordResultsCallback;

	/// <summary>
	/// Compared with Random.value in [0,1). A value of 0 never plays randomly; 1 or above always
	/// does.
	/// </summary>
	public float stupidityFactor;

	public BotAI2Logic(FieldData field, MainLogic mainLogic,
		Action recordResultsCallback = null) {
		_mainLogic = mainLogic;
		_field = field;
		_recordResultsCallback = recordResultsCallback;
		_level = field.level;
	}

	public void Start() {
		// -1 makes the first UpdateStupor call see a turn change and reset the counter.
		_lastTurnsPassed = -1;

		// количество отзывчивых ячеек
		_numEnabledCells = 0;
		foreach (CellData cell in _field.cells) {
			if (cell.isEnabled)
				_numEnabledCells++;
		}
	}

	public void Finish() {

	}

	public void Pause() {

	}

	public void Resume() {

	}

	public void NotifyUserIsActive() {

	}

	public void Update(int timePassed) {
		// isFinished is read again after TryComplete instead of using else, so input is attempted
		// only if the level is still unfinished after completion handling.
		if (_level.isFinished)
			TryComplete();

		if (!_level.isFinished)
			TryUpdateInput(timePassed);
	}

	protected void TryUpdateInput(int timePassed) {
		// Input happens only while the main conditions are incomplete or the final effect is done,
		// and only once both field and timeline are stable, so no swap lands mid-cascade.
		if ((!_level.isMainConditionsComplete || _level.isFinalEffectDone) &&
			_field.IsStable && _level.timeLineManager.IsStable)
			UpdateInput(timePassed);
	}

	protected void TryComplete() {
		if (_level.isConditionsComplete) {
			_level.AbortPlaying();
			_mainLogic.isFinished = true;
			_mainLogic.isSuccess = true;
			_recordResultsCallback?.Invoke();
		} else if (_level.FailedRestrictionType >= 0) {
			_recordResultsCallback?.Invoke();
			if (_continueAfterFail &&
				(_level.FailedRestrictionType == 3 ||
				 _level.FailedRestrictionType == 2)) {
				_level.SetBotInfiniteMode();
			} else {
				_mainLogic.Level.AbortPlaying();
				_mainLogic.isFinished = true;
				_mainLogic.isSuccess = false;
			}
		}
	}

	public void UpdateInput(int timePassed) {
		if (UnityEngine.Random.value < stupidityFactor) {
			MakeRandomMove();
			return;
		}

		// The stuck counter runs before the search, so a forced RefreshMoves happens before
		// FindBestMove reads the move list.
		UpdateStupor();
		MoveData move = FindBestMove();
		_field.swapManager.TryToSwap(move.primarySwapCell, move.secondarySwapCell.row, move.secondarySwapCell.col);
		UpdateTimeCount();
	}

	protected void UpdateTimeCount() {
		if (_field.level.LibItem.IsTimeRestricted) {
			_field.level.UpdateTimeCount(SettingsLibrary.Instance.client.botTimeCompensation);
		}
	}

	// бесящая часть
	protected virtual MoveData FindBestMove() {
		var availableMoves = _field.swapManager.swapSearchManager.AvailableMoves;
		// Even after refreshing and logging, an empty list still throws, so a turn with no listed
		// moves always ends in an exception.
		if (availableMoves.Count == 0) {
			_field.swapManager.swapSearchManager.RefreshMoves();
			availableMoves = _field.swapManager.swapSearchManager.AvailableMoves;
			Debug.Log(availableMoves.Count);
			Debug.Log(_field.level.timeLineManager.CurrentTime);
			throw new Exception("Can't find AvailableMoves");
		}

		// Must run before comparing, because both scoring methods read the potential and
		// hard-to-reach values it produces.
		UpdatePotentials();

		MoveData res = availableMoves[0];

		// Only a strictly better move replaces res, so ties keep the earliest move in the list.
		for (int i = 0; i < availableMoves.Count; i++) {
			if (CompareMoves(res, availableMoves[i]) < 0)
				res = availableMoves[i];
		}

		return res;
	}

	private void MakeRandomMove() {
		UpdateStupor();

		var availableMoves = _field.swapManager.swapSearchManager.AvailableMoves;
		MoveData move = availableMoves.GetRandomElement();

		_field.swapManager.TryToSwap(move.primarySwapCell, move.secondarySwapCell.row, move.secondarySwapCell.col);
		if (_field.level.LibItem.IsTimeRestricted) {
			_field.level.UpdateTimeCount(SettingsLibrary.Instance.client.botTimeCompensation);
		}
	}

	/// <summary>
	/// Example: after a turn change the counter is 0; the next same-turn calls raise it to 1, 2, 3,
	/// 4. The fifth consecutive call refreshes moves, and every later call does too until
	/// turnsPassed changes.
	/// </summary>
	private void UpdateStupor() {
		if (_lastTurnsPassed != _level.turnsPassed) {
			_lastTurnsPassed = _level.turnsPassed;
			_antistupor = 0;
		} else {
			_antistupor++;
		}

		if (_antistupor > 3) {
			Debug.Log("antistupor");
			_field.swapManager.swapSearchManager.RefreshMoves();
		}
	}

	protected void UpdatePotentials() {
		// The first loop resets every cell before the second adds into neighbours, columns and
		// crosses. Merging the loops would let a later reset erase those increments. CalcPotencial
		// also reads inaccessible for other cells, so all of them must be set first.
		foreach (var cell in _field.cells) {
			// чем ниже, тем выше, но можно и типа ниже пола реагой заспавнить
			potential[cell] = cell.row;

			inaccessible[cell] = CalcInaccessible(cell);
		}

		foreach (CellData cell in _field.cells)
			if (cell.isEnabled)
				CalcPotencial(cell, potential);

		// The index is the potential-weighted mean inaccessibility, minus 0.7, floored at 0, times
		// 0.7. A weighted mean of 2.7 gives (2.7 - 0.7) * 0.7 = 1.4.
		_hardToReachIndex = 0;
		int totalPotential = 0;
		foreach (CellData cell in _field.cells) {
			totalPotential += potential[cell];
			_hardToReachIndex += potential[cell] * inaccessible[cell];
		}

		_hardToReachIndex /= totalPotential;
		_hardToReachIndex = System.Math.Max(0, _hardToReachIndex - 0.7f) * 0.7f;
	}

	protected int CompareMoves(MoveData move1, MoveData move2) {
		// A higher SwapType wins regardless of score. Scores decide only between moves of the same
		// type.
		if (move1.type != move2.type)
			return move1.type > move2.type ? 1 : -1;

		switch (move1.type) {
			// A move is scored only while its totalScore is negative; a non-negative value is
			// treated as already computed and reused.
			case SwapType.SwapMove: {
					if (move1.totalScore < 0)
						UpdateMoveScore(move1);
					if (move2.totalScore < 0)
						UpdateMoveScore(move2);
				}
				break;
			case SwapType.SwapCombo: {
					if (move1.totalScore < 0)
						UpdateComboMoveScore(move1);
					if (move2.totalScore < 0)
						UpdateComboMoveScore(move2);
				}
				break;
		}

		if (move1.totalScore == move2.totalScore)
			return 0;
		return move1.totalScore > move2.totalScore ? 1 : -1;
	}

	/// <summary>
	/// Adds the potential of every cell the combo would explode onto the move's current totalScore.
	/// </summary>
	private void UpdateComboMoveScore(MoveData move) {
		foreach (CellData cell in move.GetExplosive())
			move.totalScore += potential[cell];
	}

	private void UpdateMoveScore(MoveData move) {
		List<BaseMatchData> matches = _field.matchManager.GetSwapResultMatches(
			move.primarySwapCell, move.secondarySwapCell);

		// The bonus counts cells beyond three in the first two matches only. A 5-cell and a 4-cell
		// match give 2 + 1 = 3, worth 3 * 7 * (1 + 2 * index), so 21 at index 0.
		int turnsToSpawnBombs = matches.Count > 0 ? System.Math.Max(0, matches[0].cells.Count - 3) :
			0;
		turnsToSpawnBombs += matches.Count > 1 ? System.Math.Max(0, matches[1].cells.Count - 3) : 0;

		// Bricks are swapped around the scoring, and the second identical call restores them, so
		// the two calls must stay paired.
		TemporarySwapBricks(move);
		move.score = GetMatchesPotential(matches);
		move.totalScore = (int)(move.score + turnsToSpawnBombs * 7
			* (1 + _hardToReachIndex * 2));
		TemporarySwapBricks(move);
	}

	private void TemporarySwapBricks(MoveData move) {
		BrickData auxBrick = move.primarySwapCell.fixedBrick;
		move.primarySwapCell.fixedBrick = move.secondarySwapCell.fixedBrick;
		move.secondarySwapCell.fixedBrick = auxBrick;
	}

	private int GetMatchesPotential(List<BaseMatchData> matches) {
		int res = 0;
		foreach (BaseMatchData match in matches) {
			foreach (CellData cell in match.cells) {
				res += potential[cell];
			}
		}

		return res;
	}

	/// <summary>
	/// Adds this cell's own score and then pushes extra potential onto other cells. This is why
	/// every cell's base must be set beforehand.
	/// </summary>
	protected void CalcPotencial(CellData cell,PotencialField field) {
		if (!cell.isEnabled)
			return;

		field[cell] += CalcScore(cell);

		if (cell.fixedBrick != null) {
			if (cell.fixedBrick.State is LocustBrickState) {
				// Example at row 3: adds 70 plus twice the inaccessibility, then every row from 3
				// to 7 in its column gets 6 more, including this cell.
				field[cell] += (10 - cell.row) * 10; // ну пусть будет
				field[cell] += inaccessible[cell] * 2;

				for (int r = cell.row; r < 8; r++)
					field[r, cell.col] += 9 - cell.row;
			}

			if (cell.fixedBrick.State is RuneBrickState) {
				for (int r = cell.row; r < 8; r++)
					field[r, cell.col] += 7;
			}
		}

		if (cell.hasJug) {
			DistributePotentialsAround(cell, 18, field);
		}

		if (cell.hasTrash || cell.hasTreasure) {
			DistributePotentialsAround(cell, (cell.hasTreasure) ? 18 : 8, field);
		}

		if (cell.hasFog) {
			DistributePotentialsAround(cell, 8, field);
		}

		// Applies when the previous caterpillar cell holds a caterpillar brick: this cell gains
		// 42, and the next caterpillar cell and the lower cells gain smaller amounts when enabled.
		if (cell.PrevCaterpillarCell != null && cell.PrevCaterpillarCell.fixedBrick != null
				&& cell.PrevCaterpillarCell.fixedBrick.State is CaterpillarBrickState) {
			field[cell] += 42;

			if (cell.NextCaterpillarCell != null && cell.NextCaterpillarCell.isEnabled)
				field[cell.NextCaterpillarCell] += 10;

			if (cell.bottomCell != null && cell.bottomCell.isEnabled)
				field[cell.bottomCell] += 6;

			if (cell.bottomRightCell != null && cell.bottomRightCell.isEnabled)
				field[cell.bottomRightCell] += 6;
		}
	}

	/// <summary>
	/// Only enabled neighbours receive the increment. Cells rated above 5 for inaccessibility also
	/// spread it along a cross through AddCross.
	/// </summary>
	private void DistributePotentialsAround(CellData cell, int increment, PotencialField field) {
		foreach (CellData neighbor in cell.GetNeighbor()) {
			if (neighbor.isEnabled)
				field[neighbor] += increment;
		}
		if (inaccessible[cell] > 5)
			field.AddCross(cell, increment);
	}

	/// <summary>
	/// Example: a covered cell with inaccessibility 3 holding a plain brick scores 1 + 3 + 1 = 5.
	/// </summary>
	private int CalcScore(CellData cell) {
		if (!cell.isEnabled)
			return 0;

		int res = 0;

		if (cell.coversBricks) {
			res++;
			res += inaccessible[cell];
		}

		if (cell.fixedBrick != null) {
			if (cell.fixedBrick.State is FishBrickState && _level.conditionManager.Cat != null
				&& !_level.conditionManager.Cat.IsDone) {
				res += 22;
			}
			if (!cell.fixedBrick.isRune && !cell.fixedBrick.isCaterpillar)
				res++;

			if (cell.fixedBrick.State is BombBrickState ||
				cell.fixedBrick.State is LineBrickState) {
				res += (int)(7 * (1 + _hardToReachIndex * 2));
			}

			if (cell.fixedBrick.State is ColorBombBrickState) {
				// Example: 60 enabled cells and 5 colours at index 0 give 60 / 5 = 12.
				res += (int)((float)_numEnabledCells / _level.LibItem.Colors.Count * (1 + _hardToReachIndex * 3));
			}

			if (cell.fixedBrick.State is TimerBombBrickState) {
				TimerBombBrickState bomb = (TimerBombBrickState)cell.fixedBrick.State;
				// TurnsLeft is capped at 9, so the multiplier is at least 1. With 2 turns left and
				// inaccessibility 3, the score is 5 + 8 * 10 + 3 = 88.
				res += 5 + (10 - Math.Min(9, bomb.TurnsLeft))
					* (7 + inaccessible[cell]);
				res += inaccessible[cell];
			}

			// Star or extra time takes precedence; a mark counts only when neither is present.
			if (cell.fixedBrick.hasStar || cell.fixedBrick.hasAditionalTime) {
				res += 5;
			} else if (cell.fixedBrick.hasMark) {
				res += 20;
				res += inaccessible[cell] * 3;
			}
		}

		if (cell.hasShell || cell.hasColorShell) {
			res += 18;
			res += inaccessible[cell] * 4;
		}

		if (cell.hasShellLeaf && _field.level.conditionManager.Belka != null
				&& !_field.level.conditionManager.Belka.IsDone) {
			res += 12;
			res += inaccessible[cell] * 3;

			if (cell.hasPregeneratedNut) {
				res += 20;
				res += inaccessible[cell] * 5;
			}
		}

		if (cell.hasSpiderLeg) {
			res += 10;
		}

		return res;
	}

	/// <summary>
	/// Ranges from 0 to 12: 4 for covering bricks, plus up to 2 per side. A side scores 2 when the
	/// neighbour is missing or blocked, and 1 when only the cell two steps away is blocked.
	/// </summary>
	protected int CalcInaccessible(CellData cell) {
		if (cell == null)
			return 0;
		if (!cell.isEnabled)
			return 0;

		int res = 0;

		if (cell.coversBricks) {
			res += 4;
		}

		if (cell.leftCell == null) {
			res += 2;
		} else if (NotAllow(cell.leftCell)) {
			res += 2;
		} else if (NotAllow(cell.leftCell.leftCell)) {
			res += 1;
		}

		if (cell.topCell == null) {
			res += 2;
		} else if (NotAllow(cell.topCell)) {
			res += 2;
		} else if (NotAllow(cell.topCell.topCell)) {
			res += 1;
		}

		if (cell.bottomCell == null) {
			res += 2;
		} else if (NotAllow(cell.bottomCell)) {
			res += 2;
		} else if (NotAllow(cell.bottomCell.bottomCell)) {
			res += 1;
		}

		if (cell.rightCell == null) {
			res += 2;
		} else if (NotAllow(cell.rightCell)) {
			res += 2;
		} else if (NotAllow(cell.rightCell.rightCell)) {
			res += 1;
		}

		return res;
	}

	/// <summary>
	/// A missing cell counts as blocked, so edges and holes both raise inaccessibility.
	/// </summary>
	private bool NotAllow(CellData cell) {
		return cell == null || !cell.isEnabled || cell.blocksBricks;
	}

	public bool ContinueAfterFail {
		get { return _continueAfterFail; }
		set { _continueAfterFail = value; }
	}
}
