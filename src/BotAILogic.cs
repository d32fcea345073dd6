/*
 * Drives a bot as an input source. Each Update either settles a finished level or, once the board
 * and timeline are at rest, picks a swap and performs it. Picking relies on an 8 by 10 potentials
 * grid that UpdatePotentials fills from obstacles and special bricks. ComapreMoves then ranks each
 * move by the summed potentials of the cells its swap would match. A second grid counts the
 * blocked sides of each cell and raises the weight of hard-to-reach targets. Start must run before
 * play so that the enabled-cell count used for color bombs is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BotAILogic : IInputLogic
{
	FieldData _field;
	LevelData _level;
	MainLogic _mainLogic;
	/// <summary>
	/// Indexed [row][col] and sized 8 by 10 in the constructor, so field coordinates must stay
	/// inside that range.
	/// </summary>
	public List<List<int>> potentials;
	int _numEnabledCells;
	/// <summary>
	/// Counts consecutive input updates in which turnsPassed did not change.
	/// </summary>
	int _antistupor;
	int _lastTurnsPassed;
	/// <summary>
	/// For each cell, 0 to 4: the number of sides with no neighbor, a disabled neighbor, or one
	/// that blocks bricks.
	/// </summary>
	List<List<int>> _hardReachPotential;
	/// <summary>
	/// Potential-weighted measure of how blocked the board is; bonuses are scaled by (1 + index *
	/// k).
	/// </summary>
	float _hardToReachIndex;
	public bool _continueAfterFail;
	private Action _recordResultsCallback;

	public BotAILogic(FieldData field, MainLogic mainLogic, Action recordResultsCallback)
	{
		_mainLogic = mainLogic;
		_field = field;
		_recordResultsCallback = recordResultsCallback;
		_level = field.level;
		potentials = new List<List<int>>();
		_hardReachPotential = new List<List<int>>();

		for (int row = 0; row < 8; ++row)
		{
			potentials.Add(new List<int>());
			_hardReachPotential.Add(new List<int>());
			for (int col = 0; col < 10; ++col)
			{
				potentials[row].Add(0);
				_hardReachPotential[row].Add(0);
			}
		}
	}

	public void Start()
	{
		// Counted once; UpdatePotentials divides it by the colour count to value color bombs.
		_numEnabledCells = 0;

		foreach(CellData cell in _field.cells)
		{
			if (cell.isEnabled)
			{
				++_numEnabledCells;
			}
		}
	}

	public void Finish() { }
	public void Pause() { }
	public void Resume() { }
	public void NotifyUserIsActive() { }

	public void Update(int timePassed)
	{
		// Finish handling runs first, so a level that ended during the last move is settled before
		// any new input.
		if (_level.isFinished)
		{
			TryComplete();
		}

		if (!_level.isFinished)
		{
			TryUpdateInput(timePassed);
		}
	}

	protected void TryUpdateInput(int timePassed)
	{
		// Input is held while the main conditions are complete and the final effect is still
		// running.
		if (!_level.isMainConditionsComplete || _level.isFinalEffectDone)
		{
			if (_field.IsStable && _level.timeLineManager.IsStable)
			{
				UpdateInput(timePassed);
			}
		}
	}

	/// <summary>
	/// On success it aborts the level and marks MainLogic finished and successful. On failure the
	/// callback runs first. Then, with _continueAfterFail and FailedRestrictionType 2 or 3, the
	/// level switches to bot infinite mode instead of being aborted.
	/// </summary>
	protected void TryComplete()
	{
		if (_level.isConditionsComplete)
		{
			_level.AbortPlaying (0);
			_mainLogic.isFinished = true;
			_mainLogic.isSuccess = true;

			if (_recordResultsCallback != null)
			{
				_recordResultsCallback();
			}
		}
		else if (_level.FailedRestrictionType >= 0)
		{
			if (_recordResultsCallback != null)
			{
				_recordResultsCallback();
			}

			if (_continueAfterFail && (_level.FailedRestrictionType == 3 || _level.FailedRestrictionType == 2))
			{
				_level.SetBotInfiniteMode();
			}
			else
			{
				_mainLogic.Level.AbortPlaying(0);
				_mainLogic.isFinished = true;
				_mainLogic.isSuccess = false;
			}
		}
	}

	public void UpdateInput(int timePassed)
	{
		UpdateStupor();
		UpdatePotentials();

		// Reset after the potentials are built, so this turn's move scores use a multiplier of 1
		// for over-match bonuses.
		_hardToReachIndex = 0;
		var availableMoves = _field.swapManager.swapSearchManager.AvailableMoves;

		if (availableMoves.Count == 0)
		{
			_field.swapManager.swapSearchManager.RefreshMoves();
			availableMoves = _field.swapManager.swapSearchManager.AvailableMoves;
			Debug.Log(availableMoves.Count);
			Debug.Log(_field.level.timeLineManager.CurrentTime);
			throw new Exception();
		}

		MoveData bestMove = availableMoves[0];

		// A candidate replaces the best when ComapreMoves(best, candidate) is negative; equal
		// moves fall to a coin flip, so ties pick an arbitrary one.
		for(int index = 0; index < availableMoves.Count; ++index)
		{
			if (ComapreMoves(bestMove, availableMoves[index]) < 0)
			{
				bestMove = availableMoves[index];
			}
		}

		// After more than three idle updates, the chosen swap and its other cells are logged.
		if (_antistupor > 3)
		{
			Debug.Log(_field.level.timeLineManager.CurrentTime + "\n" + "stupor swap [" + bestMove.primarySwapCell.row + " " + bestMove.primarySwapCell.col +
				"]\n->\n[" + bestMove.secondarySwapCell.row + " " + bestMove.secondarySwapCell.col + "]");

			if (bestMove.cells[2] != null && bestMove.cells[1] != null)
			{
				Debug.Log("other cells [" + bestMove.cells[1].row + " " + bestMove.cells[1].col + 
					"]\n[" + bestMove.cells[2].row + " " + bestMove.cells[2].col + "]");
			}
			else
			{
				Debug.Log("other cells are empty");
			}
		}

		_field.swapManager.TryToSwap(bestMove.primarySwapCell, bestMove.secondarySwapCell.row, bestMove.secondarySwapCell.col, false);

		// On time-limited levels, botTimeCompensation is passed to UpdateTimeCount after each bot
		// swap.
		if (_field.level.LibItem.IsTimeRestricted)
		{
			_field.level.UpdateTimeCount(SettingsLibrary.Instance.client.botTimeCompensation);
		}
	}

	/// <summary>
	/// Example: if the potential-weighted average of blocked sides is 2, the index becomes 2 - 0.7
	/// = 1.3; averages at or below 0.7 give 0.
	/// </summary>
	void UpdateHardToReachIndex()
	{
		_hardToReachIndex = 0;
		int totalCellPotential = 0;

		for (int index = 0; index < _field.cells.Length; ++index)
		{
			if (_field.cells[index].isEnabled)
			{
				totalCellPotential += potentials[_field.cells[index].row][_field.cells[index].col];
				_hardToReachIndex += potentials[_field.cells[index].row][_field.cells[index].col] *
					_hardReachPotential[_field.cells[index].row][_field.cells[index].col];
			}
		}

		_hardToReachIndex /= totalCellPotential;
		_hardToReachIndex = Math.Max(0, _hardToReachIndex - 0.7f);
	}

	void UpdateStupor()
	{
		// Any turn progress resets the counter; once it passes 3, the move list is rebuilt.
		if (_lastTurnsPassed != _level.turnsPassed)
		{
			_lastTurnsPassed = _level.turnsPassed;
			_antistupor = 0;
		}
		else
		{
			++_antistupor;
		}

		if (_antistupor > 3)
		{
			Debug.Log("antistupor");
			_field.swapManager.swapSearchManager.RefreshMoves();
		}
	}

	/// <summary>
	/// Starts from ClearPotentials and adds per-cell bonuses. Example at index 0: a bomb brick on
	/// row 3 scores 3 base + 1 brick + 7 = 11.
	/// </summary>
	public void UpdatePotentials()
	{
		bool catAvailable = _level.conditionManager.Cat != null && !_level.conditionManager.Cat.IsDone;
		ClearPotentials();

		foreach(CellData cell in _field.cells)
		{
			if (!cell.isEnabled)
			{
				continue;
			}

			if (cell.coversBricks)
			{
				// The cell becomes its old value plus 1 plus its blocked-side count.
				potentials[cell.row][cell.col] = ++potentials[cell.row][cell.col] +
					_hardReachPotential[cell.row][cell.col];
			}

			if (cell.fixedBrick != null)
			{
				if (!cell.fixedBrick.isRune && !cell.fixedBrick.isCaterpillar)
				{
					++potentials[cell.row][cell.col];
				}

				if (cell.fixedBrick.State is BombBrickState || cell.fixedBrick.State is LineBrickState)
				{
					potentials[cell.row][cell.col] += (int)(7 * (1 + _hardToReachIndex * 2));
				}

				if (cell.fixedBrick.State is ColorBombBrickState)
				{
					// Example: 60 enabled cells and 5 colours give 12 at index 0.
					potentials[cell.row][cell.col] += (int)((float)_numEnabledCells / (float)_level.LibItem.Colors.Count *
						(1 + _hardToReachIndex * 3));
				}

				if (cell.fixedBrick.State is LocustBrickState)
				{
					// A locust on row 6 gains 28 plus three times its blocked sides. Every cell in
					// its column from row 6 to the column's end gains a further 3.
					potentials[cell.row][cell.col] += (10 - cell.row) * 7;
					potentials[cell.row][cell.col] += _hardReachPotential[cell.row][cell.col] * 3;

					for (int row = cell.row; row < _field.cellCols[cell.col].Length; ++row)
					{
						potentials[row][cell.col] += 9 - cell.row;
					}
				}

				if (cell.fixedBrick.State is RuneBrickState)
				{
					// A rune adds 3 to its column from its own row through row 7.
					for (int row = cell.row; row < 8; ++row)
					{
						potentials[row][cell.col] += 3;
					}
				}

				if (cell.fixedBrick.State is TimerBombBrickState)
				{
					TimerBombBrickState tbb = (TimerBombBrickState)cell.fixedBrick.State;
					// Fewer turns left means more value: TurnsLeft 1 gives 3 + 72 = 75, and 9 or
					// more gives 11.
					potentials[cell.row][cell.col] += 3 + (10 - Math.Min(9, tbb.TurnsLeft)) * 8;
					potentials[cell.row][cell.col] += _hardReachPotential[cell.row][cell.col];
				}

				if (cell.fixedBrick.hasStar || cell.fixedBrick.hasAditionalTime)
				{
					potentials[cell.row][cell.col] += 5;
				}
				else if (cell.fixedBrick.hasMark)
				{
					potentials[cell.row][cell.col] += 20;
					potentials[cell.row][cell.col] += _hardReachPotential[cell.row][cell.col] * 3;
				}

				if (cell.fixedBrick.State is FishBrickState && catAvailable)
				{
					potentials[cell.row][cell.col] += 20;
				}
			}

			if (cell.hasShell || cell.hasColorShell)
			{
				potentials[cell.row][cell.col] += 18;
				potentials[cell.row][cell.col] += _hardReachPotential[cell.row][cell.col] * 4;
			}

			if (cell.interestedCaterpillar != null)
			{
				potentials[cell.row][cell.col] += 12;
			}
		}
	}

	/// <summary>
	/// A higher type wins outright. For type 0, a totalScore below zero marks a score not yet
	/// computed, so UpdateMoveScore fills it on demand, and the higher totalScore wins. Any other
	/// tie returns a random ±1, so the result can differ between calls.
	/// </summary>
	int ComapreMoves(MoveData move1, MoveData move2)
	{
		if (move1.type != move2.type)
		{
			return move1.type > move2.type ? 1 : -1;
		}

		if (move1.type == 0)
		{
			if (move1.totalScore < 0)
			{
				UpdateMoveScore(move1);
			}

			if (move2.totalScore < 0)
			{
				UpdateMoveScore(move2);
			}

			if (move1.totalScore != move2.totalScore)
			{
				return move1.totalScore > move2.totalScore ? 1 : -1;
			}
		}

		return UnityEngine.Random.value < 0.5f ? 1 : -1;
	}

	/// <summary>
	/// A color bomb swapped with a line adds 100, with a bomb 20, and with another color bomb 200;
	/// a colored partner adds the potentials of every brick of its colour. A bomb with a line adds
	/// each field cell's potential minus 2, then halves the total.
	/// </summary>
	void UpdateComboMoveScore(MoveData move)
	{
		if (move.primarySwapCell.fixedBrick.State is ColorBombBrickState || move.secondarySwapCell.fixedBrick.State is ColorBombBrickState)
		{
			var targetCell = move.primarySwapCell.fixedBrick.State is ColorBombBrickState ? move.secondarySwapCell : move.primarySwapCell;

			if (targetCell.fixedBrick.State is LineBrickState)
			{
				move.totalScore += 100;
			}

			if (targetCell.fixedBrick.State is BombBrickState)
			{
				move.totalScore += 20;
			}

			if (targetCell.fixedBrick.State is ColorBombBrickState)
			{
				move.totalScore += 200;
			}

			if (targetCell.fixedBrick.isColored)
			{
				ColorLibItem clItem = targetCell.fixedBrick.color;

				for (int cIndex = 0; cIndex < _field.cells.Length; ++cIndex)
				{
					if (_field.cells[cIndex].fixedBrick != null && _field.cells[cIndex].fixedBrick.isColored)
					{
						if (_field.cells[cIndex].fixedBrick.color == clItem)
						{
							move.totalScore += potentials[_field.cells[cIndex].row][_field.cells[cIndex].col];
						}
					}
				}
			}
		}

		if (move.primarySwapCell.fixedBrick.State is BombBrickState || move.secondarySwapCell.fixedBrick.State is BombBrickState)
		{
			if (move.primarySwapCell.fixedBrick.State is LineBrickState || move.secondarySwapCell.fixedBrick.State is LineBrickState)
			{
				for (int pIndex = 0; pIndex < _field.cells.Length; ++pIndex)
				{
					move.totalScore += potentials[_field.cells[pIndex].row][_field.cells[pIndex].col] - 2;
				}

				move.totalScore /= 2;
			}
		}
	}

	void UpdateMoveScore(MoveData move)
	{
		List<BaseMatchData> matches = _field.matchManager.GetSwapResultMatches(move.primarySwapCell, move.secondarySwapCell);
		// Extra cells beyond three in the first two matches: matches of 5 and 4 give 2 + 1 = 3,
		// worth 21 at index 0.
		int overMatchScore = matches.Count > 0 ? Math.Max(0, matches[0].cells.Count - 3) : 0;
		overMatchScore += matches.Count > 1 ? Math.Max(0, matches[1].cells.Count - 3) : 0;
		// The brick swap is its own inverse, and the second call restores the board, so the two
		// calls must stay paired.
		TemporarySwapBricks(move);
		move.score = GetMatchesPotential(matches);
		move.totalScore = (int)(move.score + (overMatchScore * 7) * (1 + _hardToReachIndex * 2));
		TemporarySwapBricks(move);
	}

	void TemporarySwapBricks(MoveData move)
	{
		BrickData tempBrick = move.primarySwapCell.fixedBrick;
		move.primarySwapCell.fixedBrick = move.secondarySwapCell.fixedBrick;
		move.secondarySwapCell.fixedBrick = tempBrick;
	}

	int GetMatchesPotential(List<BaseMatchData> matches)
	{
		int matchPotential = 0;

		for (int mIndex = 0; mIndex < matches.Count; ++mIndex)
		{
			List<CellData> mCells = matches[mIndex].cells;

			for (int cIndex = 0; cIndex < mCells.Count; ++cIndex)
			{
				matchPotential += potentials[mCells[cIndex].row][mCells[cIndex].col];
			}
		}

		return matchPotential;
	}

	void ClearPotentials()
	{
		for (int row = 0; row < 8; ++row)
		{
			potentials.Add(new List<int>());

			for (int col = 0; col < 10; ++col)
			{
				// The base potential equals the row index, so larger row indices start higher.
				// This requires GetCell to return a cell for every one of the 80 positions.
				potentials[row][col] = row;
				_hardReachPotential[row][col] = 0;
				CellData cell = _field.GetCell(row, col, false);

				if (cell.leftCell == null || !cell.leftCell.isEnabled || cell.leftCell.blocksBricks)
				{
					_hardReachPotential[row][col] += 1;
				}

				if (cell.topCell == null || !cell.topCell.isEnabled || cell.topCell.blocksBricks)
				{
					_hardReachPotential[row][col] += 1;
				}

				if (cell.bottomCell == null || !cell.bottomCell.isEnabled || cell.bottomCell.blocksBricks)
				{
					_hardReachPotential[row][col] += 1;
				}

				if (cell.rightCell == null || !cell.rightCell.isEnabled || cell.rightCell.blocksBricks)
				{
					_hardReachPotential[row][col] += 1;
				}
			}
		}
	}

	public bool ContinueAfterFail { get { return _continueAfterFail; } set { _continueAfterFail = value; } }
}
