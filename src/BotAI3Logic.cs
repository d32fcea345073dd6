/*
 * Picks the bot's next swap by simulating every available move on a private copy of the level and
 * ranking the outcomes. FindBestMove rebuilds the copy through Refresh and snapshots the real
 * level. For each move, CalcRating restores that snapshot, applies the swap, runs the copy to rest
 * with MakeStable and stores the ratings on the move. GetAppxRating and CalcScore turn the
 * resulting board into a heuristic number. Ties fall through condition progress, board heuristic
 * and blown bricks, and finally to the inherited CompareMoves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BotAI3Logic : BotAI2Logic
{
	/// <summary>
	/// Off-screen simulation level reused for every candidate move; each rating reloads it from a
	/// snapshot, so no board state carries over from one move to the next.
	/// </summary>
	private LevelData testData = new LevelData();

	public BotAI3Logic(FieldData field, MainLogic mainLogic, Action recordResultsCallback = null) : base(field, mainLogic, recordResultsCallback)
	{
		// Init runs once here; later reuse goes through Refresh and LoadFromObject.
		testData.Init();
	}

	protected override MoveData FindBestMove()
	{
		List<MoveData> availableMoves = _field.swapManager.swapSearchManager.AvailableMoves;

		// With no moves, the list is refreshed, its count and the current time are logged, and an
		// exception ends the call.
		if (availableMoves.Count == 0)
		{
			_field.swapManager.swapSearchManager.RefreshMoves();
			availableMoves = _field.swapManager.swapSearchManager.AvailableMoves;
			Debug.Log(availableMoves.Count);
			Debug.Log(_field.level.timeLineManager.CurrentTime);
			throw new Exception();
		}

		// Rebuilt from the real level's library item before the snapshot is taken, so the copy
		// starts in a playable, settled state.
		Refresh(testData);
		LevelSaveData mySave = _field.level.SaveToObject();

		MoveData bestMove = availableMoves[0];
		bool potentialCalculated = false;

		// Ranking order: higher conditionRating wins unless the two are within 0.001, then higher
		// appxRating, then higher gemBlow, then CompareMoves. Example: best 0.5 and 120, move
		// 0.5004 and 90; the ratings count as equal and 90 < 120, so best is kept.
		foreach (var move in availableMoves)
		{
			CalcRating(testData, mySave, move);

			if (move.conditionRating >= bestMove.conditionRating)
			{
				if (Math.Abs(move.conditionRating - bestMove.conditionRating) < 0.001f)
				{
					if (move.appxRating >= bestMove.appxRating)
					{
						if (move.appxRating == bestMove.appxRating)
						{
							if (move.gemBlow >= bestMove.gemBlow)
							{
								if (move.gemBlow == bestMove.gemBlow)
								{
									// Potentials are built at most once per call and only when a
									// full tie needs CompareMoves.
									if (!potentialCalculated)
									{
										UpdatePotentials();
										potentialCalculated = true;
									}

									if (CompareMoves(move, bestMove) < 0)
									{
										continue;
									}
								}

								bestMove = move;
							}
						}
						else
						{
							bestMove = move;
						}
					}
				}
				else
				{
					bestMove = move;
				}
			}
		}

		return bestMove;
	}

	private void CalcRating(LevelData level, LevelSaveData save, MoveData move)
	{
		// A simulation that ended in failure is rebuilt from scratch before the snapshot is loaded
		// again.
		if (level.isFinished && level.failedRestrictions.Count > 0)
		{
			Refresh(level);
		}

		level.LoadFromObject(save);
		level.field.Update(100);
		level.field.TryToSwap(move, false);
		MakeStable(level);

		// gemBlow holds the copy's TotalBrickBlow after the swap and its cascades have settled.
		move.gemBlow = level.TotalBrickBlow;

		// A move that makes the level fail gets -1 and int.MinValue, so it ranks below any move
		// with a non-negative completion percentage.
		if (level.isFinished && level.FailedRestrictionType != -1)
		{
			move.conditionRating = -1;
			move.appxRating = int.MinValue;
		}
		else
		{
			move.conditionRating = level.conditionManager.CompletePercentage;
			move.appxRating = GetAppxRating(level);
		}
	}

	private int GetAppxRating(LevelData levelData)
	{
		int appxRating = 0;

		foreach (var cell in levelData.field.cells)
		{
			appxRating += CalcScore(cell);
		}

		int movesCount = levelData.field.swapManager.swapSearchManager.AvailableMoves.Count;
		// Each remaining move up to five adds 5: 3 moves give 15, 7 moves give 25.
		appxRating += Math.Min(5, movesCount) * 5;

		return appxRating;
	}

	/// <summary>
	/// Penalizes obstacles and rewards special bricks on one cell, with the inherited
	/// CalcInaccessible scaling some penalties. Example: a bomb brick with a line neighbor and a
	/// color-bomb neighbor scores 30 + 30 + 75 = 135.
	/// </summary>
	private int CalcScore(CellData cell)
	{
		int moveScore = 0;

		if (cell.hasTrash)
		{
			moveScore -= (cell.GetElementData(typeof(TrashCED)) as TrashCED).level * 10;
		}

		if (cell.hasFog)
		{
			moveScore -= 15;
		}

		if (cell.coversBricks)
		{
			moveScore -= (CalcInaccessible(cell) + 20) * cell.coversBrickLevel;
		}

		if (cell.hasShell)
		{
			moveScore -= 8 + (CalcInaccessible(cell) * 3);
		}

		if (cell.hasColorShell)
		{
			moveScore -= 18 + (CalcInaccessible(cell) * 4);
		}

		if (cell.hasSpiderLeg)
		{
			moveScore -= 10;
		}

		// Leaf shells count only while the real level, not the copy, has an unfinished Belka
		// condition.
		if (cell.hasShellLeaf && _field.level.conditionManager.Belka != null && !_field.level.conditionManager.Belka.IsDone)
		{
			moveScore -= 12;
			moveScore -= CalcInaccessible(cell) * 3;

			if (cell.hasPregeneratedNut)
			{
				moveScore -= 20;
				moveScore -= CalcInaccessible(cell) * 5;
			}
		}

		if (cell.fixedBrick != null)
		{
			if (cell.fixedBrick.State is BombBrickState)
			{
				moveScore += 30;

				foreach (var nCell in cell.GetCrossNeighbor())
				{
					if (nCell.fixedBrick != null)
					{
						if (nCell.fixedBrick.State is BombBrickState)
						{
							moveScore += 35;
						}
						else if (nCell.fixedBrick.State is LineBrickState)
						{
							moveScore += 30;
						}
						else if (nCell.fixedBrick.State is ColorBombBrickState)
						{
							moveScore += 75;
						}
					}
				}
			}
			else if (cell.fixedBrick.State is LineBrickState)
			{
				moveScore += 25;

				foreach (var nCell in cell.GetCrossNeighbor())
				{
					if (nCell.fixedBrick != null)
					{
						if (nCell.fixedBrick.State is BombBrickState)
						{
							moveScore += 30;
						}
						else if (nCell.fixedBrick.State is LineBrickState)
						{
							moveScore += 25;
						}
						else if (nCell.fixedBrick.State is ColorBombBrickState)
						{
							moveScore += 100;
						}
					}
				}
			}
			else if (cell.fixedBrick.State is ColorBombBrickState)
			{
				moveScore += 50;

				foreach (var nCell in cell.GetCrossNeighbor())
				{
					if (nCell.fixedBrick != null)
					{
						if (nCell.fixedBrick.State is BombBrickState)
						{
							moveScore += 75;
						}
						else if (nCell.fixedBrick.State is LineBrickState)
						{
							moveScore += 100;
						}
						else if (nCell.fixedBrick.State is ColorBombBrickState)
						{
							moveScore += 150;
						}
					}
				}
			}

			// A rune on a floored cell costs 300. Otherwise the walk down bottomCell stops at a
			// rune receiver, or costs 300 at the first floor. Each non-fall-through cell passed on
			// the way costs CalcInaccessible + 1.
			if (cell.fixedBrick.State is RuneBrickState)
			{
				if (cell.hasFloor)
				{
					moveScore -= 300;
				}
				else
				{
					CellData nCell = cell.bottomCell;

					while (nCell != null)
					{
						if (nCell.hasRuneReceiver)
						{
							break;
						}

						if (nCell.hasFloor)
						{
							moveScore -= 300;
							break;
						}

						if (!nCell.isFallThrough)
						{
							moveScore -= CalcInaccessible(nCell) + 1;
						}

						nCell = nCell.bottomCell;
					}
				}
			}

			if (cell.fixedBrick.State is GarbageBrickState)
			{
				moveScore -= 5;
			}

			if (cell.fixedBrick.State is AntilineBrickState)
			{
				moveScore -= 10;
			}
		}

		return moveScore;
	}

	private void Refresh(LevelData level)
	{
		level.Clear();
		level.SetConditions(_field.level.LibItem);
		level.Load(_field.level.LibItem);
		level.StartPlaying();
		level.field.Update(100);
		MakeStable(level);
	}

	/// <summary>
	/// Steps the copy 70 at a time until it finishes or both the field and the timeline report
	/// stable.
	/// </summary>
	private void MakeStable(LevelData data)
	{
		while (!data.isFinished && (!data.field.IsStable || !data.timeLineManager.IsStable))
		{
			data.Update(70);
		}
	}
}
