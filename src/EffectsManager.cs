/*
 * Runs the board effects of boosts and special bricks on a grid of CellData. Each public method
 * picks its target cells and locks them against falling through the field's fallManager. It then
 * queues hits, transforms and unlocks on the level's timeLineManager with millisecond delays, and
 * passes the cells and timings to the optional IEffectsListener for animation. Init must run
 * first, since nearly every method reads _field. LineHitEffect is the shared line sweep behind the
 * line, cross, lantern, pie and rocket effects, and ColorBombEffect does the same for the colour
 * bomb variants. Shuffle, Rotate and FreeSwap move BrickData by updating both the cell's
 * fixedBrick and the brick's FixToCell, so the two sides stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ZalmeNex;
using UnityEngine;

/// <summary>
/// Keeps little state of its own: the field, the listener, the current blower object and two static
/// counters. Each effect builds local lists, and the lambdas it schedules on the timeline capture
/// them.
/// </summary>
public class EffectsManager
{				
	#region Constants
	
	/// <summary>
	/// Flight step of the boomerang in ms. After a bounce at delay d, the k-th cell of the next
	/// straight segment is hit at d + k*50.
	/// </summary>
	private const int BOOMERANG_CELL_TIME_GAP = 50;
	/// <summary>
	/// The first dart lands at 500 ms. Each later dart's delay is multiplied by DARTS_DELAY_CHANGE
	/// and truncated, giving 500, 400, 320, 256 and so on.
	/// </summary>
	private const int DARTS_DELAY = 500;
	private const float DARTS_DELAY_CHANGE = 0.8f;
	/// <summary>
	/// Static and set from the client settings in Init, so the value comes from the most recent
	/// Init call on any instance.
	/// </summary>
	private static int _numDarts;
	/// <summary>
	/// Delay in ms before Shuffle's finish callback unlocks the cells and runs MatchEverything.
	/// </summary>
	public const int SHUFFLE_DURATION = 3000;
	
	public const int START_BOOST_BLOCKING_TIME = 500;


	/// <summary>
	/// Delay per cell of distance in LineHitEffect: a cell three steps from the epicenter is hit at
	/// 300 ms.
	/// </summary>
	public const int LINE_CELL_TIME_GAP = 100;
	/// <summary>
	/// Fan hits each fog cell at a random time in [0, 700) ms, because the integer Random.Range
	/// excludes its maximum.
	/// </summary>
	private const int FAN_MAX_DURATION = 700;


	/// <summary>
	/// Lantern variant of the line gap: a cell three steps away is hit at 90 ms instead of 300.
	/// </summary>
	public const int LINE_CELL_TIME_GAP_LANTERN = 30;
	
	public const int SPRAWL_LOCK_TIME = 400;
	
	/// <summary>
	/// Locust removal time is 1700 + r*400, where the integer Random.Range(-1, 1) gives r as -1 or
	/// 0, so the result is 1300 or 1700 ms.
	/// </summary>
	private const int LOCUST_REMOVE_MEAN_TIME = 1700;
	private const int LOCUST_REMOVE_VAR_TIME = 400;
	/// <summary>
	/// Passed through OnLineHit so the listener can tell a lantern sweep from an ordinary one.
	/// </summary>
	public const int LINE_HIT_TYPE_COMMON = 0;
	public const int LINE_HIT_TYPE_LANTERN = 1;
	
	/// <summary>
	/// LineHitEffect keeps each swept cell locked for maxTime + its own hit time * 0.3. With a 300
	/// ms sweep, a cell hit at 100 ms stays locked 330 ms.
	/// </summary>
	private const float LINE_BLOW_LOCK_DURATION_INCREASE = 0.3f;
	
	/// <summary>
	/// Colour bomb and transform delays are 600 + 400*r with r being -1 or 0, so each delay is 200
	/// or 600 ms. The sound checks in ColorBombEffect test exactly these two values.
	/// </summary>
	private const int COLOR_BOMB_DELAY_MEAN = 600;
	private const int COLOR_BOMB_DELAY_VARIANCE = 400;
	
	/// <summary>
	/// Seconds, as DOTween durations are given in seconds: the length of the blower's entrance in
	/// ShowBlower.
	/// </summary>
	private const float EFFECT_DELAY = 2.0f;
	private const int FIELD_SIZE = 8;
	/// <summary>
	/// HitEverything builds its dummy score-redirection cell at this row and column.
	/// </summary>
	private const int HALF_FIELD_SIZE = 4;
	/// <summary>
	/// DoubleBomb writes this into the epicenter bomb's blowRadius before hitting it.
	/// </summary>
	public const int BOMB_BOMB_RADIUS = 2;
	/// <summary>
	/// Pie times each target by Manhattan distance: a target two steps away is hit at 250 ms.
	/// </summary>
	public const int COIN_CELL_TIME_GAP = 125;
	private const int COIN_HIT_COUNT = 3;
	/// <summary>
	/// The blower instance most recently created by ShowBlower; its DOTween sequence destroys it
	/// when complete.
	/// </summary>
	private GameObject _blowerAnimation;
	/// <summary>
	/// Upper bound on random brick-pair swaps Shuffle tries while looking for enough available
	/// moves.
	/// </summary>
	private const int MAX_SHUFFLE_SWAP_COUNT = 162;
	/// <summary>
	/// Serves both as the colour bomb lock timeout and as the delay before a queued rewind or a
	/// second colour bomb pass.
	/// </summary>
	public const int REWIND_DELAY = 1000;
	/// <summary>
	/// Shuffle stops swapping once the swap search reports at least this many moves.
	/// </summary>
	private const int MIN_AVAILABLE_MOVES_AFTER_SHUFFLE = 3;
	public const int ROCKET_DELAY = 150;
	/// <summary>
	/// Rotate locks its cells for ROTATION_DURATION + 1 ms and moves the bricks when
	/// ROTATION_DURATION elapses.
	/// </summary>
	public const int ROTATION_DURATION = 600;
	/// <summary>
	/// Shovel adds this per row containing trash, and then shifts each cell by r*30 ms with r being
	/// -1 or 0.
	/// </summary>
	public const int SHOVEL_LINE_DELAY = 150;
	public const int SHOVEL_LINE_DELAY_VAR = 30;
	/// <summary>
	/// SprawlLine adds 350 ms per cell step along the flight direction after the initial fly-in
	/// delay.
	/// </summary>
	private const int SPRAWL_LINE_CELL_GAP = 350;
	private const float SPRAWL_LINE_INIT_FLY_SPEED = 0.0005f; // cells per ms
	/// <summary>
	/// Swatter hits its shuffled flies at 200, 500, 800 ms and so on.
	/// </summary>
	private const int SWATTER_INITIAL_DELAY = 200;
	private const int SWATTER_CELL_TIME_GAP = 300;
	/// <summary>
	/// Swissknife transform delays are 400 + 200*r with r being -1 or 0, so 200 or 400 ms. Locks
	/// last 600 ms to cover the later case.
	/// </summary>
	private const int SWISSKNIFE_DELAY_MEAN = 400;
	private const int SWISSKNIFE_DELAY_VARIANCE = 200;
	private const int TRANSFORM_EFFECT_DELAY = 400;
	/// <summary>
	/// KillLocust releases all locust fall locks at this time, after the latest possible removal at
	/// 1700 ms.
	/// </summary>
	public const int DISTILLATION_MATCH_DELAY = 2100;
	/// <summary>
	/// SpawnWaterDrop feeds the whale, counts the condition and releases the match-cell locks at
	/// this delay.
	/// </summary>
	private const int WHALE_FEED_DELAY = 950;
	
	#endregion

	#region Fields
	
	private FieldData _field;
	private IEffectsListener _listener;

	/// <summary>
	/// Static post-increment counter giving each Rotate call a distinct effect id (0, 1, 2…) for
	/// its lock labels and listener callbacks.
	/// </summary>
	private static int _idCounter;
	/// <summary>
	/// The only three states TransformRandomBrickToSpecial picks from; a line pick is further split
	/// into horizontal or vertical.
	/// </summary>
	private readonly Type[] _specialBrickTypes = new Type[] {typeof(LineBrickState), typeof(BombBrickState), typeof(ColorBombBrickState)};
	
	#endregion
	
	#region Public methods

	/// <summary>
	/// Uses the predictive path's length as the bounce count when a path is given, otherwise the
	/// first property of boost library item 2. BoomerangEffect fills bounceCells and bounceTimes
	/// recursively, and the listener gets them once the whole flight is planned.
	/// </summary>
	public void Boomerang(CellData epicenter, int horDirection, int verDirection, BoomerangPredictivePath predictivePath = null)
	{
		int bouncesCount = predictivePath != null && predictivePath.Len > 0 ?
			predictivePath.Len : BoostLibrary.Instance.GetItem(2).properties[0].value;

		List<CellData> affectedCells = new List<CellData>();
		List<CellData> bounceCells = new List<CellData>();
		List<int> bounceTimes = new List<int>();
		BoomerangEffect(epicenter, horDirection, verDirection, bouncesCount, 0, affectedCells, epicenter, bounceCells, bounceTimes, predictivePath);
		if (_listener != null)
		{
			_listener.OnBoomerang(epicenter, bounceCells, bounceTimes);
		}
	}
	
	/// <summary>
	/// Plans one straight flight segment starting at currentCell and schedules a hit on each cell
	/// it crosses. On leaving the board, Stop either ends the flight or recurses with a new
	/// direction. affectedCells is shared across all recursion levels, so the last segment can
	/// release every cell's fall lock at once.
	/// </summary>
	private void BoomerangEffect(CellData epicenter, int horDirection, int verDirection, 
		int bouncesLeft, int delay, List<CellData> affectedCells, CellData currentCell, 
		List<CellData> bounceCells, List<int> bounceTimes, BoomerangPredictivePath predictivePath = null)
	{
		// Maps the remaining bounces to a path entry. With Len 3: bouncesLeft 3 reads entry 0, 2
		// reads 1, 1 reads 2, and 0 reads entry 2 again.
		if (predictivePath != null && predictivePath.Len > 0)
		{
			horDirection = predictivePath.GetAt(predictivePath.Len - (bouncesLeft == 0 ? bouncesLeft + 1 : bouncesLeft)).horizontal;
			verDirection = predictivePath.GetAt(predictivePath.Len - (bouncesLeft == 0 ? bouncesLeft + 1 : bouncesLeft)).vertical;
		}

		AudioManager.Instance.PlaySound("birdFly");
		
		// Releases the fall lock on every cell the whole flight touched.
		Action<List<CellData>> RemoveLocks = (cells) =>
		{
			foreach (CellData cell in cells)
			{
				_field.fallManager.RemoveCellFallLock(cell);
			}
		};
		// newCenter is the last in-board cell of the segment and i is the number of cells flown.
		// The next segment starts at delay + (i+1)*50, one gap after the last scheduled hit.
		Action<CellData, int> Stop = (newCenter, i) =>
		{
			// Final segment: records the end point and time, schedules the unlock of all affected
			// cells then, and delays the stop sound by the same time in seconds.
			if (bouncesLeft == 0)
			{
				int time = delay + (i + 1) * BOOMERANG_CELL_TIME_GAP;
				bounceCells.Add(newCenter);
				bounceTimes.Add(time);
				_field.level.timeLineManager.Add(time, param =>
				{
					RemoveLocks((List<CellData>)param[0]);
				}, affectedCells);
				AudioManager.Instance.PlaySound("birdFlyStop_2", false, time / 1000f);
				return;
			}
			int newHorDirection = 0;
			int newVerDirection = 0;
			if (predictivePath == null || predictivePath.Len == 0)
			{
				// Redraws until the direction is non-zero and is not a straight reversal. On an
				// edge the component can only point inward or be 0; at a corner, for example,
				// (0,0) is rejected and (1,1), (1,0) or (0,1) remain.
				while ((newHorDirection == 0 && newVerDirection == 0) || 
				       (newHorDirection == -horDirection && newVerDirection == -verDirection))
				{
					if (newCenter.col == _field.MinCellCol)
					{
						newHorDirection = UnityEngine.Random.value < 0.5f ? 1 : 0;
					}
					else if (newCenter.col == _field.MaxCellCol)
					{
						newHorDirection = UnityEngine.Random.value < 0.5f ? -1 : 0;
					}
					else
					{
						newHorDirection = UnityEngine.Random.value < 0.5f ? -1 : 1;
					}

					if (newCenter.row == _field.MinCellRow)
					{
						newVerDirection = UnityEngine.Random.value < 0.5f ? 1 : 0;
					}
					else if (newCenter.row == _field.MaxCellRow)
					{
						newVerDirection = UnityEngine.Random.value < 0.5f ? -1 : 0;
					}
					else
					{
						newVerDirection = UnityEngine.Random.value < 0.5f ? -1 : 1;
					}
				}
			}
			BoomerangEffect(epicenter, newHorDirection, newVerDirection, bouncesLeft - 1, 
				delay + (i + 1) * BOOMERANG_CELL_TIME_GAP, affectedCells, newCenter, bounceCells, bounceTimes, predictivePath);
		};
			
		// Each segment start is locked and recorded as a bounce point at its own delay.
		_field.fallManager.AddCellFallLock(currentCell);
		affectedCells.Add(currentCell);
		bounceCells.Add(currentCell);
		bounceTimes.Add(delay);
		// The epicenter's brick is blown immediately, while later bounce points are hit at their
		// delay.
		if (epicenter == currentCell)
		{
			_field.SimpleBlowBrick(epicenter.fixedBrick);
		}
		else
		{
			_field.level.timeLineManager.Add(delay, param =>
			{
				currentCell.TakeHit((int)param[0]);
			}, 3);
		}

		CellData c = currentCell;
		int i = 0;
		// Steps in the current direction until the next coordinate falls off the board. Example:
		// with delay 0, three cells are hit at 50, 100 and 150 ms, and the next segment starts at
		// 200 ms.
		while (true)
		{
			int col = c.col + horDirection;
			int row = c.row + verDirection;
			if (col > _field.MaxCellCol || col < _field.MinCellCol || row > _field.MaxCellRow || row < _field.MinCellRow)
			{
				Stop(c, i);
				break;
			}
			c = _field.cellCols[col][row];
			
			// Copies the loop variable so each scheduled lambda hits its own cell.
			CellData cell = c;
			int time = delay + (i + 1) * BOOMERANG_CELL_TIME_GAP;
			_field.level.timeLineManager.Add(time, param =>
			{
				cell.TakeHit((int)param[0]);
			}, 3);
			_field.fallManager.AddCellFallLock(c);
			affectedCells.Add(c);
			i++;
		}

	}
	
	/// <summary>
	/// Cuts every web on the board with pincers. Web cells are split into a left and a right half
	/// and grouped by row into PincerEffectData entries, and each web is repeated once per level.
	/// The listener gets the pincers; hits are then scheduled from each pincer's delays, and all
	/// web cells are unlocked after a time built from the modifiers table.
	/// </summary>
	public void CutChains()
	{
		List<CellData> affectedCells = new List<CellData>();
		
		Func<CellData, CellData, int> SortCellsY = (cell1, cell2) =>
		{
			if (cell1.row < cell2.row)
			{
				return -1;
			}
			if (cell1.row > cell2.row)
			{
				return 1;
			}
			return 0;
		};
		Func<CellData, CellData, int> SortCellsXLeft = (cell1, cell2) =>
		{
			if (cell1.col < cell2.col)
			{
				return -1;
			}
			if (cell1.col > cell2.col)
			{
				return 1;
			}
			return 0;
		};
		Func<CellData, CellData, int> SortCellsXRight = (cell1, cell2) =>
		{
			if (cell1.col > cell2.col)
			{
				return -1;
			}
			if (cell1.col < cell2.col)
			{
				return 1;
			}
			return 0;
		};
		
		Action UnlockCells = () =>
		{
			for (int i = 0; i < affectedCells.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(affectedCells[i]);
			}
		};
		Action<CellData> CutChain = data =>
		{
			// Only cells with hasWeb reach here, so the WebCED lookup is expected to succeed.
			WebCED webCED = (WebCED) data.GetElementData(typeof(WebCED));
			webCED.TakeHit(1);
		};
		
		List<CellData> leftSide = new List<CellData>();
		List<CellData> rightSide = new List<CellData>();
		for (int i = 0; i < _field.cellRows.Length; i++)
		{
			for (int j = 0; j < _field.cellRows[i].Length; j++)
			{
				if (_field.cellRows[i][j].hasWeb)
				{
					_field.fallManager.AddCellFallLock(_field.cellRows[i][j]);
					affectedCells.Add(_field.cellRows[i][j]);
					// Halves by column: with ColCount 9, columns up to 4 go left and the rest go
					// right.
					if (_field.cellRows[i][j].col <= Math.Floor((float) _field.ColCount/2))
					{
						leftSide.Add(_field.cellRows[i][j]);
					}
					else
					{
						rightSide.Add(_field.cellRows[i][j]);
					}
				}
			}
		}

		// Fewer than 8 webs gives at most 4 targets per pincer, otherwise 8.
		bool lowWebsCount = affectedCells.Count < 8;
		int targetsLimitPerPincer = lowWebsCount ? 4 : 8;
		int maxTargetsCount = 0;
		int currentPincerIndex = -1;
		PincerEffectData currentPincer = null;
		List<PincerEffectData> pincers = new List<PincerEffectData>();
		// Sorts a side's cells by row and walks them. A new pincer starts on the first cell, on a
		// new row, or when the current one is full. The i-- repeats the same cell while hits
		// remain, so a level 2 web is added to pincers twice.
		Action<List<CellData>, Func<CellData, CellData, int>, int> FillPincers =
			(cells, sortFuncX, startX) =>
			{
				if (cells.Count == 0)
				{
					return;
				}

				cells.Sort((cell1, cell2) => SortCellsY(cell1, cell2));
				
				int newRow = 0;
				// Remembers where this side's pincers begin so that only they get the horizontal
				// sort below.
				int firstIndex = currentPincerIndex + 1;
				int amountOfHitsForCurrentIndex = 0;
				bool isFirstRun = true;
				for (int i = 0; i < cells.Count; i++)
				{
					CellData cell = cells[i];

					if (isFirstRun || amountOfHitsForCurrentIndex <= 0)
					{
						WebCED webCed = cell.GetElementData(typeof(WebCED)) as WebCED;
						amountOfHitsForCurrentIndex = webCed.level;

						if (amountOfHitsForCurrentIndex == 3)
						{
							amountOfHitsForCurrentIndex = 3;
						}
					}
					
					if (isFirstRun || cell.row > newRow || 
					    currentPincer.targets.Count >= targetsLimitPerPincer)
					{
						currentPincerIndex++;
						// Pincers start at the side's x position and at a y of row * 60.
						currentPincer = new PincerEffectData(startX, cell.row * 60);
						pincers.Add(currentPincer);
						newRow = cell.row;
					}
					currentPincer.AddTarget(cell, amountOfHitsForCurrentIndex);
					maxTargetsCount = Math.Max(maxTargetsCount, currentPincer.targets.Count);
					amountOfHitsForCurrentIndex--;

					if (amountOfHitsForCurrentIndex > 0)
					{
						i--;
					}

					isFirstRun = false;
				}

				// Orders each pincer's targets from its own side: ascending column for the left,
				// descending for the right.
				for (int i = firstIndex; i <= currentPincerIndex; i++)
				{
					pincers[i].targets.Sort((cell1, cell2) => sortFuncX(cell1, cell2));
				}
			};
		
		FillPincers(leftSide, SortCellsXLeft, -180);
		FillPincers(rightSide, SortCellsXRight, 900);
		
		// Seconds summed over the first maxTargetsCount + 1 entries give the unlock time. For
		// example, 2 targets give 1 + 0 + 0.618 = 1.618 s, or 1618 ms. A pincer holds at most 8
		// targets, so at most 9 entries are read.
		float[] modifiers = new[] {1f, 0f, 0.618f,
			0.618f,
			0.618f,
			0.618f,
			0.618f,
			0.618f,
			0.618f,
			0.618f,
			0.618f};
		
		_listener.OnCutChains(pincers);
		
		for (int i = 0; i < pincers.Count; i++)
		{
			float duration = 0;
			
			// Delays add up along the pincer, so each target is cut at the running total converted
			// from seconds to ms.
			for (int j = 0; j < pincers[i].targets.Count; j++)
			{
				duration += pincers[i].delays[j];
				_field.level.timeLineManager.Add((int)(duration * 1000),
					param =>
					{
						CutChain((CellData)param[0]);
					}, pincers[i].targets[j]);
			}
		}
		
		float time = 0;
		for (int i = 0; i < maxTargetsCount + 1; i++)
		{
			time += modifiers[i];
		}

		_field.level.timeLineManager.Add((int)(time * 1000), param =>
		{
			UnlockCells();
		});
	}

	/// <summary>
	/// Picks up to _numDarts distinct random bricks, excluding colour bombs, pies, boomerangs,
	/// swissknives and indestructible bricks, and hits each with value 3. Delays shrink by 0.8 per
	/// dart (500, 400, 320…), so later darts land earlier. If there are fewer targets than darts,
	/// only the available ones are hit.
	/// </summary>
	public void Darts()
	{
		List<CellData> availableTargets = new List<CellData>();
		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].fixedBrick != null && !(_field.cells[i].fixedBrick.State is ColorBombBrickState) &&
			    !(_field.cells[i].fixedBrick.State is PieBrickState) && !(_field.cells[i].fixedBrick.State is BoomerangBrickState) 
			    && !(_field.cells[i].fixedBrick.State is SwissknifeBrickState) && !_field.cells[i].fixedBrick.isIndestructible)
			{
				availableTargets.Add(_field.cells[i]);
			}
		}

		List<CellData> targetCells = new List<CellData>();
		List<int> times = new List<int>();

		int delay = DARTS_DELAY;
		for (int i = 0; i < _numDarts && availableTargets.Count > 0; i++)
		{
			CellData target = availableTargets.GetRandomElement();
			availableTargets.Remove(target);
			targetCells.Add(target);
			times.Add(delay);
			_field.level.timeLineManager.Add(delay, param =>
			{
				target.TakeHit((int)param[0]);
			}, 3, "hit individual dart");
			delay = (int) (delay * DARTS_DELAY_CHANGE);
		}

		for (int i = 0; i < targetCells.Count && targetCells.Count > 0; i++)
		{
			// Each dart's cell stays locked until 10 ms after its own hit.
			_field.fallManager.SetCellLockTimeout(targetCells[i], times[i] + 10, "hit individual dart");
		}
		if (_listener != null)
		{
			_listener.OnDarts(targetCells, times);
		}
	}
	
	/// <summary>
	/// Must run before any effect, since every method dereferences _field; it also refreshes the
	/// static dart count.
	/// </summary>
	public void Init(FieldData field)
	{
		_field = field;
		_numDarts = SettingsLibrary.Instance.client.dartsNum;
	}

	//if isVertical = false, the hit is horizontal
	public void LineHit(bool isVertical, CellData epicenterCell)
	{
		int maxTime = LineHitEffect(isVertical, epicenterCell);
		if (_listener != null)
		{
			_listener.OnLineHit(isVertical, epicenterCell, maxTime);
		}
	}

	/// <summary>
	/// Hits every cell within a square of the given radius around the epicenter, excluding the
	/// epicenter itself, so radius 1 covers up to 8 cells. Their score is redirected to the
	/// epicenter. Each cell is locked for 240–269 ms and hit immediately rather than through the
	/// timeline.
	/// </summary>
	public void CircleHit(int radius, CellData epicenterCell)
	{
		List<CellData> blowCells = new List<CellData>();
		foreach (CellData cell in _field.cells)
		{
			if (Math.Abs(cell.row - epicenterCell.row) <= radius && 
			    Math.Abs(cell.col - epicenterCell.col) <= radius && cell != epicenterCell)
			{
				blowCells.Add(cell);
			}
		}
		
        if (_listener != null)
        {
             _listener.SetScoreRedirection(blowCells, epicenterCell);
        }

        if (_listener != null)
	    {
            _listener.OnCircleBoom(epicenterCell, radius);
	    }
		
        foreach (CellData cell in blowCells)
        {
            _field.fallManager.SetCellLockTimeout(cell, UnityEngine.Random.Range(240, 270), "circleHit");	 
        }
        
        foreach (CellData cell in blowCells)
        {
            cell.TakeHit(3);
        }
	}

	/// <summary>
	/// Runs the isVertical true sweep, then the false one, and finally hits the epicenter itself,
	/// which LineHitEffect never hits. A listed epicenter gets SimpleHit, which can also blow its
	/// brick.
	/// </summary>
	public void Crosshit(CellData epicenterCell, List<CellData> cellsForSimpleHit = null)
	{
		int maxTimeH = LineHitEffect(true, epicenterCell, cellsForSimpleHit);
		if (_listener != null)
		{
			_listener.OnLineHit(true, epicenterCell, maxTimeH);
		}
		int maxTimeV = LineHitEffect(false, epicenterCell, cellsForSimpleHit);
		if (_listener != null)
		{
			_listener.OnLineHit(false, epicenterCell, maxTimeV);
		}

		if (cellsForSimpleHit != null && cellsForSimpleHit.Contains(epicenterCell))
		{
			SimpleHit(epicenterCell);
		}
		else
		{
			epicenterCell.TakeHit(3);
		}

	}
	
	/// <summary>
	/// Fires three isVertical false sweeps through the epicenter's column at rows -1..+1, then
	/// three isVertical true sweeps through its row at columns -1..+1. The diagonal corners lie on
	/// both sets of sweeps, so they are passed as ignoreCells to the second set to avoid being
	/// scheduled twice.
	/// </summary>
	public void LargeCrossHit(CellData epicenterCell, List<CellData> cellsForSimpleHit = null)
	{
		for (int i = epicenterCell.row - 1; i <= epicenterCell.row + 1; i++)
		{
			CellData cell = _field.GetCell(i, epicenterCell.col, true);
			if (cell != null)
			{
				int maxTimeV = LineHitEffect(false, cell, cellsForSimpleHit);
				if (_listener != null)
				{
					_listener.OnLineHit(false, cell, maxTimeV);
				}
			}
		}
		
		List<CellData> diagonalCells = new List<CellData>();

		// If the top neighbour blocks effects, the sweep started from it returns at once and never
		// reaches the top corners. They are then left out of the ignore list so the column sweeps
		// still hit them. The bottom works the same way.
		bool shouldIncludeTopLeftAndRight =
			epicenterCell.topCell == null || epicenterCell.topCell.fixedBrick == null ||
			!(epicenterCell.topCell.fixedBrick.blocksFX && !epicenterCell.topCell.DisablesAntiline);
		bool shouldIncludeBottomLeftAndRight =
			epicenterCell.bottomCell == null || epicenterCell.bottomCell.fixedBrick == null ||
			!(epicenterCell.bottomCell.fixedBrick.blocksFX && !epicenterCell.bottomCell.DisablesAntiline);
		
		if (shouldIncludeTopLeftAndRight && epicenterCell.topLeftCell != null)
		{
			diagonalCells.Add(epicenterCell.topLeftCell);
		}
		if (shouldIncludeTopLeftAndRight && epicenterCell.topRightCell != null)
		{
			diagonalCells.Add(epicenterCell.topRightCell);
		}
		
		if (shouldIncludeBottomLeftAndRight && epicenterCell.bottomLeftCell != null)
		{
			diagonalCells.Add(epicenterCell.bottomLeftCell);
		}
		if (shouldIncludeBottomLeftAndRight && epicenterCell.bottomRightCell != null)
		{
			diagonalCells.Add(epicenterCell.bottomRightCell);
		}
	
		for (int i = epicenterCell.col - 1; i <= epicenterCell.col + 1; i++)
		{
			CellData cell = _field.GetCell(epicenterCell.row, i, true);
			if (cell != null)
			{
				int maxTimeV = LineHitEffect(true, cell, cellsForSimpleHit, diagonalCells);
				if (_listener != null)
				{
					_listener.OnLineHit(true, cell, maxTimeV);
				}
			}
		}

		Action<CellData> TakeSideHit = (cell) =>
		{
			if (cellsForSimpleHit == null || !cellsForSimpleHit.Contains(cell))
			{
				cell.TakeHit(3);
			}
			else
			{
				SimpleHit(cell);
			}
		};
		
		// A blocking epicenter makes the sweeps started from it return 0 without hitting its left
		// and right neighbours, and the column sweeps through those neighbours skip their own
		// start cells. So all four neighbours are hit directly here.
		if (epicenterCell.fixedBrick != null && epicenterCell.fixedBrick.blocksFX && 
		    !epicenterCell.DisablesAntiline)
		{
			if (epicenterCell.rightCell != null)
			{
				TakeSideHit(epicenterCell.rightCell);
			}
			if (epicenterCell.leftCell != null)
			{
				TakeSideHit(epicenterCell.leftCell);
			}
			if (epicenterCell.topCell != null)
			{
				TakeSideHit(epicenterCell.topCell);
			}
			if (epicenterCell.bottomCell != null)
			{
				TakeSideHit(epicenterCell.bottomCell);
			}

		}
		
		// The epicenter is hit last, after all sweeps are scheduled.
		TakeSideHit(epicenterCell);

		if (_listener != null)
		{
			_listener.OnLargeCrossHit(epicenterCell);
		}
	}

	/// <summary>
	/// Hits the first uncovered brick in _field.cells order whose state is one of the six special
	/// kinds, and reports whether one was found.
	/// </summary>
	public bool HitRandomSpecialBrick()
	{
		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].fixedBrick != null && !_field.cells[i].coversBricks)
			{
				if (_field.cells[i].fixedBrick.State is LineBrickState || 
				    _field.cells[i].fixedBrick.State is BombBrickState ||
				    _field.cells[i].fixedBrick.State is PieBrickState ||
				    _field.cells[i].fixedBrick.State is SwissknifeBrickState ||
				    _field.cells[i].fixedBrick.State is BoomerangBrickState ||
				    _field.cells[i].fixedBrick.State is ColorBombBrickState)
				{
					_field.cells[i].TakeHit(3);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Counts uncovered bricks of the same six special kinds that HitRandomSpecialBrick looks for.
	/// </summary>
	public int GetSpecialBrickCount()
	{
		int count = 0;
		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].fixedBrick != null && !_field.cells[i].coversBricks)
			{
				if (_field.cells[i].fixedBrick.State is LineBrickState || 
				    _field.cells[i].fixedBrick.State is BombBrickState ||
				    _field.cells[i].fixedBrick.State is PieBrickState ||
				    _field.cells[i].fixedBrick.State is SwissknifeBrickState ||
				    _field.cells[i].fixedBrick.State is BoomerangBrickState ||
				    _field.cells[i].fixedBrick.State is ColorBombBrickState)
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Turns the first SimpleBrickState brick in the caller's list into a random special. The loop
	/// runs over a copy because the chosen cell is removed from the caller's list, so the next call
	/// picks another cell. With needComet, the transform is handed to LevelScreen as the comet
	/// callback and onFinish is not called here; otherwise both run at once.
	/// </summary>
	public void TransformRandomBrickToSpecial(List<CellData> cells, Action<BrickData> onFinish, bool needComet)
	{
		List<CellData> cellsToChooseFrom = cells.ToList();
		foreach (CellData cell in cellsToChooseFrom)
		{
			if (cell.fixedBrick != null && cell.fixedBrick.State is SimpleBrickState)
			{
				Action callback = null;
				
				Type type = _specialBrickTypes.GetRandomElement();
				if (type == typeof(LineBrickState))
				{
					float rand = UnityEngine.Random.Range(0, 1.0f);
					if (rand > 0.5f)
					{
						callback = ((SimpleBrickState) cell.fixedBrick.State).TransformToHorLine;
					}
					else
					{
						callback = ((SimpleBrickState) cell.fixedBrick.State).TransformToVerLine;
					}
				}
				else if (type == typeof(BombBrickState))
				{
					callback = ((SimpleBrickState) cell.fixedBrick.State).TransformToBomb;
				}
				else if (type == typeof(ColorBombBrickState))
				{
					callback = ((SimpleBrickState) cell.fixedBrick.State).TransformToColorBomb;
				}
				
				if (needComet)
				{
					LevelScreen.Instance.ShowCometFromFlask(cell, callback);
				}
				else
				{
					callback();
					if (onFinish != null)
					{
						onFinish(cell.fixedBrick);
					}
				}
				
				cell.fixedBrick.WinEffect = true;
				
				cells.Remove(cell);
				break;
			}
		}
	}

	/// <summary>
	/// cells is the same array object as _field.cells, not a copy, so the order Shuffle leaves is
	/// the order later loops over the field see. The first simple brick in that order becomes a
	/// boomerang; nothing changes if none exists.
	/// </summary>
	public void TransformRandomBrickToBoomerang()
	{
		CellData[] cells = _field.cells;
		cells.Shuffle();
		foreach (CellData cell in cells)
		{
			if (cell.fixedBrick != null && cell.fixedBrick.State is SimpleBrickState)
			{
				((SimpleBrickState) cell.fixedBrick.State).TransformToBoomerang();
				break;
			}
		}
	}

	/// <summary>
	/// Same search as the boomerang transform, producing a pie.
	/// </summary>
	public void TransformRandomBrickToPie()
	{
		CellData[] cells = _field.cells;
		cells.Shuffle();
		foreach (CellData cell in cells)
		{
			if (cell.fixedBrick != null && cell.fixedBrick.State is SimpleBrickState)
			{
				((SimpleBrickState) cell.fixedBrick.State).TransformToPie();
				break;
			}
		}
	}

	/// <summary>
	/// Same search again, producing a colour bomb.
	/// </summary>
	public void TransformRandomBrickToColorBomb()
	{
		CellData[] cells = _field.cells;
		cells.Shuffle();
		foreach (CellData cell in cells)
		{
			if (cell.fixedBrick != null && cell.fixedBrick.State is SimpleBrickState)
			{
				((SimpleBrickState) cell.fixedBrick.State).TransformToColorBomb();
				break;
			}
		}
	}
    
	/// <summary>
	/// Redirects all scores to a dummy cell at the field centre. The epicenter and target bricks
	/// are blown and hit immediately, and every other cell is hit at 50 ms times its Euclidean
	/// distance; for example, 3 rows and 4 columns away gives 250 ms. The fall locks are added and
	/// removed within this call, around the immediate hits only.
	/// </summary>
	public void HitEverything(CellData epicenterCell, CellData targetCell)
	{
		if(_listener != null)
		{
			CellData dummyCell = new CellData(_field, HALF_FIELD_SIZE, HALF_FIELD_SIZE);
			_listener.SetScoreRedirection(_field.cells.ToList(), dummyCell);
			_listener.OnHitEverything(epicenterCell);
		}
		
		for (int i = 0; i < _field.cells.Length; i++)
		{
			_field.fallManager.AddCellFallLock(_field.cells[i]);
		}
		
		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i] == targetCell || _field.cells[i] == epicenterCell)
			{
				_field.SimpleBlowBrick(_field.cells[i].fixedBrick);
				_field.cells[i].TakeHit(3);
			}
			else
			{
				CellData cell = _field.cells[i];
				int time = (int)(50 * Math.Sqrt((epicenterCell.row - cell.row) * (epicenterCell.row - cell.row) + 
				                                (epicenterCell.col - cell.col) * (epicenterCell.col - cell.col)));
				_field.level.timeLineManager.Add(time, param =>
				{
					((CellData)param[0]).TakeHit(3);
				}, cell);
			}
		}
		for (int i = 0; i < _field.cells.Length; i++)
		{
			_field.fallManager.RemoveCellFallLock(_field.cells[i]);
		}
	}

	/// <summary>
	/// Runs a color1 sweep from the epicenter now and defers the color2 sweep through
	/// delayedEffectManager. The callback reads the brick's FixedCell at run time, so the second
	/// sweep starts wherever the brick then sits. AddHitLock here and RemoveHitLock in the callback
	/// bracket the epicenter hit, after which the brick is blown.
	/// </summary>
	public void BombColorBomb(ColorLibItem color1, ColorLibItem color2, 
		CellData epicenterCell, List<CellData> cellsForSimpleHit = null)
	{
		BrickData brick = epicenterCell.fixedBrick;
		Action<object[]> callback = param =>
		{
			CellData cell = brick.FixedCell;
			
			cell.TakeHit(3);
			
			object[] result = ColorBombEffect(color2, false, cell);
			if (_listener != null)
			{
				_listener.OnColorBombHit((List<CellData>) result[0],
					(List<int>) result[1], cell, color2);
			}

			brick.RemoveHitLock();
			_field.SimpleBlowBrick(brick);
		};
		
		brick.AddHitLock();

		object[] result1 = ColorBombEffect(color1, false, epicenterCell, cellsForSimpleHit);
		if (_listener != null)
		{
			_listener.OnColorBombHit((List<CellData>) result1[0],
				(List<int>) result1[1], epicenterCell, color1);
		}

		epicenterCell.TakeHit(3);
		_field.delayedEffectManager.Add(new DelayedEffect(callback));

	}

	/// <summary>
	/// With sprawl set, cells of the colour get SprawlerEffect instead of hits. The epicenter is
	/// locked for twice the colour bomb duration (2000 ms) and simple-hit, not forced, at 600 ms.
	/// </summary>
	public void SprawlingColorBomb(ColorLibItem color, CellData epicenterCell, List<CellData> cellsForSimpleHit = null)
	{
		object[] result = ColorBombEffect(color, false, epicenterCell, null, true);
		if (_listener != null)
		{
			_listener.OnColorBombHit((List<CellData>) result[0], (List<int>) result[1], epicenterCell, color);
		}
		_field.fallManager.SetCellLockTimeout(epicenterCell, GetColorBombMaxDuration() * 2,
			"sprawlingColorBomb");
		
		_field.level.timeLineManager.Add(COLOR_BOMB_DELAY_MEAN, param =>
			{
				SimpleHit((CellData)param[0], (bool)param[1]);
			}, epicenterCell, false);
	}

	/// <summary>
	/// The first pass turns same-coloured simple bricks into line bricks. At REWIND_DELAY a second,
	/// ordinary pass hits those same-coloured cells. cellsForSimpleHit must be non-empty here,
	/// since its first cell's brick is hit with value 1 at 600 ms.
	/// </summary>
	public void TransformingColorBomb(ColorLibItem color, CellData epicenterCell,
		List<CellData> cellsForSimpleHit = null)
	{
		object[] result = ColorBombEffect(color, true, epicenterCell, null, false);
		if (_listener != null)
		{
			_listener.OnColorBombHit((List<CellData>) result[0], (List<int>) result[1],
				epicenterCell, color);
		}

		_field.fallManager.SetCellLockTimeout(epicenterCell, GetColorBombMaxDuration() * 2,
			"transformingColorBomb");

		_field.level.timeLineManager.Add(COLOR_BOMB_DELAY_MEAN, param =>
			{
				((CellData) param[0]).fixedBrick.TakeHit(1);
			}, cellsForSimpleHit[0]);
		
		_field.level.timeLineManager.Add(COLOR_BOMB_DELAY_MEAN, param =>
			{
				SimpleHit((CellData) param[0], (bool) param[1]);
			}, epicenterCell, false);
		
		_field.level.timeLineManager.Add(REWIND_DELAY, param =>
		{
			ColorBombEffect((ColorLibItem) param[0], (bool) param[1], 
				(CellData) param[2], (List<CellData>) param[3]);
		}, color, false, epicenterCell, cellsForSimpleHit);
	}

	/// <summary>
	/// 1000 ms; callers double it for the epicenter lock.
	/// </summary>
	private static int GetColorBombMaxDuration()
	{
		return REWIND_DELAY;
	}

	public void ColorBomb(ColorLibItem color, CellData epicenter)
	{
		object[] result = ColorBombEffect(color, false, epicenter);

		if (_listener != null)
		{
			_listener.OnColorBombHit((List<CellData>) result[0], (List<int>) result[1], epicenter, color);
		}
	}

	/// <summary>
	/// Hits the epicenter's four side cells at once, then gathers every brick whose color equals
	/// the given one. Each cell is transformed, sprawled or hit at 200 or 600 ms. Returns an object
	/// array holding the cell list at index 0 and a delay list of the same order at index 1, which
	/// callers cast back for OnColorBombHit.
	/// </summary>
	private object[] ColorBombEffect(ColorLibItem color, bool turnIntoLineBricks, 
		CellData epicenterCell, List<CellData> cellsForSimpleHit = null, bool sprawl = false)
	{
		TakeHitForSideCells(epicenterCell, color);
		
		List<CellData> affectedCells = new List<CellData>();
		List<int> hitDelayList = new List<int>();

		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].fixedBrick != null && _field.cells[i].fixedBrick.color == color)
			{
				hitDelayList.Add(COLOR_BOMB_DELAY_MEAN + COLOR_BOMB_DELAY_VARIANCE *
				                 UnityEngine.Random.Range(-1, 1));
				affectedCells.Add(_field.cells[i]);
			}
		}
		
		foreach (CellData affectedCell in affectedCells)
		{
			_field.fallManager.SetCellLockTimeout(affectedCell, REWIND_DELAY, "colorBombEffect");
		}
		
		bool transformLineSoundPlayed = false;
		bool sprawlerSoundPlayed = false;
		for (int i = 0; i < affectedCells.Count; i++)
		{
			if (turnIntoLineBricks)
			{
				if (affectedCells[i].fixedBrick.State is SimpleBrickState)
				{
					_field.level.timeLineManager.Add(hitDelayList[i], param =>
					{
						TransformToLine((CellData) param[0]);
					}, affectedCells[i]);
				}
			}
			else if (sprawl)
			{
				_field.level.timeLineManager.Add(hitDelayList[i], param =>
				{
					SprawlerEffect((CellData) param[0]);
				}, affectedCells[i]);
			}
			else
			{
				if (affectedCells[i].fixedBrick != null && affectedCells[i].fixedBrick.State is SimpleBrickState)
				{
					// Plays the match sound at most once per delay value, timed to the first cell
					// with that delay.
					if (hitDelayList[i] == COLOR_BOMB_DELAY_MEAN && !transformLineSoundPlayed)
					{
						AudioManager.Instance.PlaySound("fruitBigMatch", false, hitDelayList[i] / 1000f);
						transformLineSoundPlayed = true;
					}
					if (hitDelayList[i] == COLOR_BOMB_DELAY_MEAN - COLOR_BOMB_DELAY_VARIANCE && !sprawlerSoundPlayed)
					{
						AudioManager.Instance.PlaySound("fruitBigMatch", false, hitDelayList[i] / 1000f);
						sprawlerSoundPlayed = true;
					}
				}
				if (cellsForSimpleHit == null || !cellsForSimpleHit.Contains(affectedCells[i]))
				{
					// Copies the index for the closure; the lambda also bomb-hits that cell's own
					// side cells with the colour.
					int t = i;
					
					_field.level.timeLineManager.Add(hitDelayList[i],
						param =>
						{
							affectedCells[t].TakeHit((int) param[0]);
							TakeHitForSideCells(affectedCells[t], color);
						}, 3);
				}
				else
				{
					// Cells the caller wants destroyed outright are hit-locked now and passed to
					// SimpleHit at their delay.
					affectedCells[i].fixedBrick.AddHitLock();
					_field.level.timeLineManager.Add(hitDelayList[i], param =>
					{
						SimpleHit((CellData) param[0]);
					}, affectedCells[i]);
				}
			}
		}

		_field.fallManager.SetCellLockTimeout(epicenterCell, REWIND_DELAY, "colorBombEffect");
		
		object[] result = new object[2];
		result[0] = affectedCells;
		result[1] = hitDelayList;

		return result;
	}

	/// <summary>
	/// Gives each existing orthogonal neighbour a BOMB hit, carrying the colour when one is given.
	/// </summary>
	private void TakeHitForSideCells(CellData centerCell, ColorLibItem color = null)
	{
		List<CellData> cells = GetSideHitCells(centerCell);
		foreach (CellData cell in cells)
		{
			cell.TakeHit(HitType.BOMB, color);
		}
	}
	
	/// <summary>
	/// Collects up to four orthogonal neighbours; missing ones at the board edge are skipped.
	/// </summary>
	private List<CellData> GetSideHitCells(CellData cell)
	{
		List<CellData> blowCells = new List<CellData>();

		if(cell.topCell != null && !blowCells.Contains(cell.topCell))
		{
			blowCells.Add(cell.topCell);
		}
		if(cell.bottomCell != null && !blowCells.Contains(cell.bottomCell))
		{
			blowCells.Add(cell.bottomCell);
		}
		if(cell.leftCell != null && !blowCells.Contains(cell.leftCell))
		{
			blowCells.Add(cell.leftCell);
		}
		if(cell.rightCell != null && !blowCells.Contains(cell.rightCell))
		{
			blowCells.Add(cell.rightCell);
		}

		return blowCells;
	}

	/// <summary>
	/// epicenter must hold a BombBrickState, since its state is cast directly. The second bomb's
	/// cell is locked while it is blown forced, the epicenter's radius is raised to
	/// BOMB_BOMB_RADIUS, and the epicenter is hit.
	/// </summary>
	public void DoubleBomb(CellData epicenter, CellData secondBombCell)
	{
		_field.fallManager.AddCellFallLock(secondBombCell);
		
		_field.SimpleBlowBrick(secondBombCell.fixedBrick, true);
		
		((BombBrickState) epicenter.fixedBrick.State).blowRadius = BOMB_BOMB_RADIUS;
		epicenter.fixedBrick.TakeHit(3);
		
		_field.fallManager.RemoveCellFallLock(secondBombCell);
	}

	/// <summary>
	/// Strips the additional-time element from each brick that reports having one.
	/// </summary>
	public void RemoveAdditionalTime()
	{
		for (int i = 0; i < _field.cells.Length; i++)
		{
			BrickData brick = _field.cells[i].fixedBrick;
			if (brick != null && brick.hasAditionalTime)
			{
				brick.RemoveBrickElement(brick.BrickElement);
			}
		}
	}

	/// <summary>
	/// Collects shufflable bricks and locks their cells, then redistributes the bricks randomly. It
	/// swaps random pairs until the swap search finds enough moves or the try limit runs out. The
	/// listener animates the move, and after SHUFFLE_DURATION the cells are notified and unlocked,
	/// and MatchEverything's result goes to the callback.
	/// </summary>
	public void Shuffle(Action<bool> callback = null)
	{
		Debug.Log("Shuffle started");
		
		List<CellData> shufflableCells = new List<CellData>();
		List<BrickData> shufflableBricks = new List<BrickData>();
		
		List<CellData> sprawlerCells = new List<CellData>();
		List<BrickData> sprawlerBricks = new List<BrickData>();

		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].fixedBrick != null)
			{
				if (_field.cells[i].fixedBrick.IsShufflable)
				{
					shufflableCells.Add(_field.cells[i]);
					shufflableBricks.Add(_field.cells[i].fixedBrick);
					_field.fallManager.AddCellFallLock(_field.cells[i]);
				}
			}
		}
		
		// Fewer than three bricks: the locks just taken are released and the callback gets false
		// without any change.
		if (shufflableBricks.Count + sprawlerBricks.Count < 3)
		{
			for (int i = 0; i < shufflableBricks.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(shufflableBricks[i].FixedCell);
			}

			if (callback != null)
			{
				callback(false);
			}
			return;
		}

		shufflableBricks.Shuffle();
		sprawlerBricks.Shuffle();

		// Both sides are written so each cell's fixedBrick and each brick's cell agree.
		for (int i = 0; i < shufflableCells.Count; i++)
		{
			shufflableCells[i].fixedBrick = shufflableBricks[i];
			shufflableBricks[i].FixToCell(shufflableCells[i]);
		}
		
		for (int i = 0; i < sprawlerCells.Count; i++)
		{
			sprawlerCells[i].fixedBrick = sprawlerBricks[i];
			sprawlerBricks[i].FixToCell(sprawlerCells[i]);
		}

		_field.swapManager.swapSearchManager.RefreshMoves();
		
		// Swaps two distinct random bricks and their cells. The draw repeats while a == b, which
		// is why each branch requires at least two bricks.
		Action refreshMoves = () =>
		{
			int a = 0;
			int b = 0;
			if (shufflableBricks.Count >= 2)
			{
				while (a == b)
				{
					a = UnityEngine.Random.Range(0, shufflableBricks.Count);
					b = UnityEngine.Random.Range(0, shufflableBricks.Count);
				}
				shufflableBricks[a].FixToCell(shufflableCells[b]);
				shufflableBricks[b].FixToCell(shufflableCells[a]);

				shufflableCells[a].fixedBrick = shufflableBricks[b];
				shufflableCells[b].fixedBrick = shufflableBricks[a];
			}

			a = b = 0;
			if (sprawlerBricks.Count >= 2)
			{
				while (a == b)
				{
					a = UnityEngine.Random.Range(0, sprawlerBricks.Count);
					b = UnityEngine.Random.Range(0, sprawlerBricks.Count);
				}

				sprawlerBricks[a].FixToCell(sprawlerCells[b]);
				sprawlerBricks[b].FixToCell(sprawlerCells[a]);

				sprawlerCells[a].fixedBrick = sprawlerBricks[b];
				sprawlerCells[b].fixedBrick = sprawlerBricks[a];
			}
		};

		// Each round checks the move count first, so an already playable result takes no swaps. If
		// 162 swaps never reach 3 moves, the last arrangement is kept.
		for (int i = 0; i < MAX_SHUFFLE_SWAP_COUNT; i++)
		{
			if (_field.swapManager.swapSearchManager.NumberOfAvailableMoves >= MIN_AVAILABLE_MOVES_AFTER_SHUFFLE)
			{
				break;
			}
			refreshMoves();
			_field.swapManager.swapSearchManager.RefreshMoves();
		}

		shufflableBricks = shufflableBricks.Concat(sprawlerBricks).ToList();
		shufflableCells = shufflableCells.Concat(sprawlerCells).ToList();
		
		if (_listener != null)
		{
			_listener.OnShuffle(shufflableBricks);
		}
		
		// Runs after the animation: state notification first, then unlock, then the listener, and
		// finally the match pass whose result the callback receives.
		Action<object[]> finish = p =>
		{
			for (int i = 0; i < shufflableCells.Count; i++)
			{
				shufflableCells[i].fixedBrick.State.OnCellChanged();
			}
			for (int i = 0; i < shufflableCells.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(shufflableCells[i]);
			}
			if (_listener != null)
			{
				_listener.OnShuffleComplete();
			}
			
			if (callback != null)
			{
				callback(_field.matchManager.MatchEverything());
			}
			else
			{
				_field.matchManager.MatchEverything();
			}
		};
		
		_field.level.timeLineManager.Add(SHUFFLE_DURATION, finish);
		AudioManager.Instance.PlaySound("shuffle");
	}
	#endregion

	#region Private methods
	
	/// <summary>
	/// Sweeps outward in both directions along one axis (top/bottom when isVertical, left/right
	/// otherwise). The first blocking cell on each side is included and ends that side. Returns 0
	/// at once, scheduling nothing, if the epicenter itself blocks. The epicenter is locked for
	/// maxTime but never hit here; callers hit it.
	/// </summary>
	private int LineHitEffect(bool isVertical, CellData epicenterCell,
		List<CellData> cellsForSimpleHit = null, List<CellData> ignoreCells = null, int timeGap = -1)
	{
	    if (epicenterCell.fixedBrick != null && epicenterCell.fixedBrick.blocksFX && !epicenterCell.DisablesAntiline)
        {
            return 0;
        }

		if (timeGap < 0)
		{
			timeGap = LINE_CELL_TIME_GAP;
		}
		int maxTime = 0;
		List<CellData> affectedCells = new List<CellData>();
		List<int> hitTimes =new List<int>();

		bool ended = false;

		int time;
		CellData c = isVertical ? epicenterCell.topCell : epicenterCell.leftCell;
		while (c != null && !ended)
		{
			affectedCells.Add(c);
			ended = c.fixedBrick != null && c.fixedBrick.blocksFX && !c.DisablesAntiline;
			// Euclidean distance times the gap; along one axis this is steps * gap. For example,
			// gap 100 and a cell 3 away give 300 ms.
			time = (int)(timeGap * Math.Sqrt((epicenterCell.row - c.row) * (epicenterCell.row - c.row) + (epicenterCell.col - c.col) * (epicenterCell.col - c.col)));
			hitTimes.Add(time);
			maxTime = Math.Max(maxTime, time);

			c = isVertical ? c.topCell : c.leftCell;
		}

		ended = false;
		c = isVertical ? epicenterCell.bottomCell : epicenterCell.rightCell;
		while (c != null && !ended)
		{
			affectedCells.Add(c);
			ended = c.fixedBrick != null && c.fixedBrick.blocksFX && !c.DisablesAntiline;
			time = (int)(timeGap * Math.Sqrt((epicenterCell.row - c.row) * (epicenterCell.row - c.row) + (epicenterCell.col - c.col) * (epicenterCell.col - c.col)));
			hitTimes.Add(time);
			maxTime = Math.Max(maxTime, time);
			c = isVertical ? c.bottomCell : c.rightCell;
		}

		for (int i = 0; i < affectedCells.Count; i++)
		{
			CellData affectedCell = affectedCells[i];
			if (affectedCell == epicenterCell)
			{
				continue;
			}
			// Ignored cells get neither a lock nor a hit from this sweep.
			if (ignoreCells != null && ignoreCells.Contains(affectedCell))
			{
				continue;
			}
			
			// Lock runs past the whole sweep. With maxTime 300, a cell hit at 100 ms is locked 330
			// ms and one at 300 ms is locked 390 ms.
			int finalTime = (int) (maxTime + hitTimes[i] * LINE_BLOW_LOCK_DURATION_INCREASE);
			_field.fallManager.SetCellLockTimeout(affectedCell, finalTime, "lineHitEffect");

			if (cellsForSimpleHit == null || !cellsForSimpleHit.Contains(affectedCell))
			{
				// Two events at the same time: the value-3 hit, then the blast notification to the
				// listener.
				_field.level.timeLineManager.Add(hitTimes[i], param =>
				{
					((CellData) param[0]).TakeHit((int) param[1]);
				}, affectedCell, 3);

				_field.level.timeLineManager.Add(hitTimes[i], param =>
				{
					NotifyBlast((CellData) param[0]);
				}, affectedCell);
			}
			else
			{
				affectedCell.fixedBrick.AddHitLock();
				_field.level.timeLineManager.Add(hitTimes[i], param =>
				{
					SimpleHit((CellData) param[0]);
				}, affectedCell);
			}
		}

		_field.fallManager.SetCellLockTimeout(epicenterCell, maxTime, "lineHitEffect ");

		return maxTime;
	}

	private void NotifyBlast(CellData cell)
	{
		if (_listener != null)
		{
			_listener.OnLineHitCellBlast(cell);
		}
	}

	/// <summary>
	/// Replaces an uncovered coloured brick with a brick of id 14, level 1, keeping its colour.
	/// With fillEmptyCells, an enabled empty cell gets the same id without a colour. A coloured
	/// incoming brick is blown first, while a non-coloured one leaves the cell untouched. A filled
	/// empty cell gets a deferred simple match check.
	/// </summary>
	public void SprawlerEffect(CellData cell, bool fillEmptyCells = false)
	{
		if (cell.fixedBrick != null)
		{
			if (!cell.coversBricks && cell.fixedBrick.isColored)
			{
				ColorLibItem color = cell.fixedBrick.color;
				_field.SimpleBlowBrick(cell.fixedBrick, true);
				_field.SpawnBrick(cell, new BrickParams
				{
					id = 14,
					level = 1,
					color = color.id
				});

				_field.fallManager.SetCellLockTimeout(cell, SPRAWL_LOCK_TIME, "aftersprawl to full");
			}
		}
		else if (fillEmptyCells && !cell.coversBricks && !cell.blocksBricks && cell.isEnabled)
		{
			if (cell.incomingBrick != null)
			{
				if (cell.incomingBrick.isColored)
				{
					_field.SimpleBlowBrick(cell.incomingBrick, true);
				}
				else
				{
					return;
				}
			}

			_field.SpawnBrick(cell, new BrickParams
			{
				id = 14,
				level = 1
			});

			_field.fallManager.SetCellLockTimeout(cell, SPRAWL_LOCK_TIME, "aftersprawl to empty");

			_field.delayedEffectManager.Add(new DelayedEffect(param =>
			{
				_field.matchManager.MatchSimple((CellData) param[0]);
			}, cell));
		}
	}

	/// <summary>
	/// Reads web and honey before the hit because TakeHit may change them. The brick is blown only
	/// when the cell had neither and the brick is not a caterpillar or rune. The hit lock is held
	/// only across the TakeHit call.
	/// </summary>
	private void SimpleHit(CellData cell, bool isForced = true)
	{
		if (cell.fixedBrick != null)
		{
			cell.fixedBrick.AddHitLock();
		}

		bool hasWeb = cell.hasWeb;
		bool hasHoney = cell.hasHoney;
		cell.TakeHit(3);

		if (cell.fixedBrick != null)
		{
			cell.fixedBrick.RemoveHitLock();
			
			if (!cell.fixedBrick.isCaterpillar && !cell.fixedBrick.isRune && !hasWeb && !hasHoney)
			{
				_field.SimpleBlowBrick(cell.fixedBrick, isForced);
			}
		}
	}
	
	/// <summary>
	/// Only simple bricks change; the line direction is a 50/50 choice.
	/// </summary>
	private void TransformToLine(CellData cell)
	{
		if (cell.fixedBrick != null && cell.fixedBrick.State is SimpleBrickState)
		{
			if (UnityEngine.Random.value < 0.5f)
			{
				((SimpleBrickState) cell.fixedBrick.State).TransformToHorLine();
			}
			else
			{
				((SimpleBrickState) cell.fixedBrick.State).TransformToVerLine();
			}
		}
	}

	/// <summary>
	/// The brick's state must implement ITransformableBrick; its machete transform is deferred by
	/// TRANSFORM_EFFECT_DELAY while the listener animates at once.
	/// </summary>
	public void Transform(CellData cell)
	{
		ITransformableBrick state = (cell.fixedBrick.State as ITransformableBrick);

		_field.level.timeLineManager.Add(TRANSFORM_EFFECT_DELAY, param => 
				state.TransformByMachete(),
				null, "transform effect"
		);

		if (_listener != null)
		{
			_listener.OnMacheteTransform(cell);
		}
	}
	
	public void BoostShuffle(Action callback = null)
	{
		if (_listener != null)
		{
			_listener.OnBoostShuffle();
		}
	}

	/// <summary>
	/// Skips locked, covered, empty or colourless cells. Tries the level's colours in random order,
	/// setting brick.color only to test CheckCreatesMacthes. The old colour is restored before
	/// ChangeColor, so ChangeColor starts from the real current colour. If every colour would
	/// create a match, the brick stays as it was.
	/// </summary>
	public void TryRecolorBrickWithoutMatches(CellData cell)
	{
		if (cell.fallLockCount != 0 || cell.coversBricks || cell.fixedBrick == null || !cell.fixedBrick.isColored)
		{
			return;
		}
		
		BrickData brick = cell.fixedBrick;

		List<ColorLibItem> colors = _field.level.CopyColors();
		colors.Shuffle();

		ColorLibItem oldColor = brick.color;
		for (int i = 0; i < colors.Count; i++)
		{
			if (colors[i] != oldColor)
			{
				brick.color = colors[i];
				bool creates = _field.matchManager.CheckCreatesMacthes(brick.FixedCell);
				if (!creates)
				{
					brick.color = oldColor;
					brick.ChangeColor(colors[i]);
					return;
				}
			}
		}
		brick.color = oldColor;
	}

	#endregion

	public IEffectsListener listener
	{
		get { return _listener; }
		set { _listener = value; }
	}

	/// <summary>
	/// Returns 0, 1, 2… across all instances, as the counter is static.
	/// </summary>
	private static int GetId()
	{
		return _idCounter++;
	}

	/// <summary>
	/// Hits every fog cell at a random time under 700 ms and unlocks them all at the latest of
	/// those times (0 if there is no fog). It also removes 10 from the drop of each trash cell.
	/// </summary>
	public void Fan()
	{
		Action<List<CellData>> UnlockCells = cells =>
		{
			for (int i = 0; i < cells.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(cells[i]);
			}
		};
		
		List<CellData> affectedCells = new List<CellData>();
		
		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].hasFog)
			{
				affectedCells.Add(_field.cells[i]);
			}
		}

		int delay = 0;
		for (int i = 0; i < affectedCells.Count; i++)
		{
			_field.fallManager.AddCellFallLock(affectedCells[i]);
			int time = UnityEngine.Random.Range(0, FAN_MAX_DURATION);
			delay = Math.Max(time, delay);
			int t = i;
			_field.level.timeLineManager.Add(time,
				param =>
				{
					affectedCells[t].TakeHit((int) param[0]);
				}, 3, "hit cell with fog");
		}
		
		_field.level.timeLineManager.Add(delay,
			param =>
			{
				UnlockCells((List<CellData>)param[0]);
			}, affectedCells, "unlock cells after destroying fog");

		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].hasTrash)
			{
				((TrashCED) _field.cells[i].GetElementData(typeof(TrashCED))).RemoveFromDrop(10, false);
			}
		}

		if (listener != null)
		{
			listener.OnFan(affectedCells);
		}
	}

	/// <summary>
	/// Both FixToCell calls read the cells' current bricks before the references are exchanged;
	/// swapping the references first would fix the same brick twice. MatchAtSwap then runs on the
	/// new arrangement.
	/// </summary>
	public void FreeSwap(CellData firstCell, CellData secondCell)
	{
		firstCell.fixedBrick.FixToCell(secondCell, false);
		secondCell.fixedBrick.FixToCell(firstCell, false);

		BrickData brick = firstCell.fixedBrick;
		firstCell.fixedBrick = secondCell.fixedBrick;
		secondCell.fixedBrick = brick;

		_field.matchManager.MatchAtSwap(secondCell, firstCell);
		
		if(_listener != null)
		{
			_listener.OnFreeSwap(firstCell, secondCell);
		}
	}

	/// <summary>
	/// Same as Crosshit but with the 30 ms gap, the lantern hit type and no simple-hit list; the
	/// epicenter is hit after both sweeps.
	/// </summary>
	public void LanternCrosshit(CellData epicenterCell)
	{
		int maxTimeH = LineHitEffect(true, epicenterCell, null, null, LINE_CELL_TIME_GAP_LANTERN);
		if (_listener != null)
		{
			_listener.OnLineHit(true, epicenterCell, maxTimeH, LINE_HIT_TYPE_LANTERN);
		}
		int maxTimeV = LineHitEffect(false, epicenterCell, null, null, LINE_CELL_TIME_GAP_LANTERN);
		if (_listener != null)
		{
			_listener.OnLineHit(false, epicenterCell, maxTimeV, LINE_HIT_TYPE_LANTERN);
		}
		epicenterCell.TakeHit(3);
		
		if (_listener != null)
		{
			_listener.OnLanternHit(epicenterCell);
		}
	}

	/// <summary>
	/// Locks every locust cell and removes each locust at 1300 or 1700 ms. The blower stays on
	/// screen for the longest fly time among the locust columns, all locks are released at 2100 ms,
	/// and every locust receiver is shown.
	/// </summary>
	public void KillLocust()
	{
		List<CellData> affectedCells = new List<CellData>();

		// Removes the brick's hit lock and then hits it with value 3.
		Action<CellData> RemoveLocust = cell =>
		{
			cell.fixedBrick.RemoveHitLock();
			cell.fixedBrick.TakeHit(3);
		};
		Action Finish = () =>
		{
			foreach (CellData affectedCell in affectedCells)
			{
				_field.fallManager.RemoveCellFallLock(affectedCell);
			}
		};

		float time = 0;

		for (int i = 0; i < _field.cells.Length; i++)
		{
			CellData cell = _field.cells[i];
			if (cell.fixedBrick != null && cell.fixedBrick.State is LocustBrickState)
			{
				float currTime = LocustBrickViewState.getFlyTime(cell.col);
				if (time < currTime)
				{
					time = currTime;
				}
				
				affectedCells.Add(cell);
				_field.fallManager.AddCellFallLock(cell);
				int duration = LOCUST_REMOVE_MEAN_TIME + UnityEngine.Random.Range(-1, 1) * LOCUST_REMOVE_VAR_TIME;
				int t = i;
				_field.level.timeLineManager.Add(duration, param =>
				{
					RemoveLocust((CellData) param[0]);
				}, _field.cells[t]);
			}
		}

		ShowBlower(time);
		
		_field.level.timeLineManager.Add(DISTILLATION_MATCH_DELAY, param =>
		{
			Finish();
		});

		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].hasLocustReceiver)
			{
				((LocustReceiverCED) _field.cells[i].GetElementData(typeof(LocustReceiverCED))).Show();
			}
		}
		if (_listener != null)
		{
			_listener.OnLocustReset();
		}
	}

	/// <summary>
	/// Does nothing when duration is not positive. The timeline, in seconds, runs as follows. From
	/// 0 to 2 the blower moves from x 780 to 480 while scaling from 2 to 1 and fading in. From 2 to
	/// 2 + duration it moves to x 0 and scales to 0.8. In the last 0.5 s it moves to x -300, scales
	/// to 0 and fades out, after which it is destroyed.
	/// </summary>
	private void ShowBlower(float duration)
	{
		if (duration > 0)
		{
			UnityEngine.Transform parent = LevelScreen.Instance.GetFieldView().gameObject.transform;
			GameObject blower = Resources.Load<GameObject>("Level/blower_anim");

			_blowerAnimation = UnityEngine.Object.Instantiate(blower);
			SpriteRenderer[] spriteRenderers = _blowerAnimation.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer spriteRenderer in spriteRenderers)
			{
				spriteRenderer.sortingLayerName = "UI";
			}
			CanvasGroup canvasGroup = _blowerAnimation.GetComponent<CanvasGroup>();
			_blowerAnimation.transform.SetParent(parent);
			_blowerAnimation.transform.localPosition = new Vector3(780f, -240f, 0);

			Sequence sequence = DOTween.Sequence();
			_blowerAnimation.transform.localScale = new Vector3(2, 2, 2);
			canvasGroup.alpha = 0;

			sequence.Insert(0, _blowerAnimation.transform.DOLocalMoveX(480f, EFFECT_DELAY, false));
			sequence.Insert(0, _blowerAnimation.transform.DOScale(1f, EFFECT_DELAY));
			sequence.Insert(0, canvasGroup.DOFade(1f, EFFECT_DELAY));
			
			sequence.Insert(EFFECT_DELAY, _blowerAnimation.transform.DOLocalMoveX(0, duration, false));
			sequence.Insert(EFFECT_DELAY, _blowerAnimation.transform.DOScale(0.8f, duration));
			
			sequence.Insert(EFFECT_DELAY + duration, _blowerAnimation.transform.DOLocalMoveX(-300f, 0.5f, false));
			sequence.Insert(EFFECT_DELAY + duration, _blowerAnimation.transform.DOScale(0, 0.5f));
			sequence.Insert(EFFECT_DELAY + duration, canvasGroup.DOFade(0, 0.5f));
			sequence.OnComplete(() => UnityEngine.Object.Destroy(_blowerAnimation));
		}
	}

	/// <summary>
	/// Blows the epicenter, then scans up to 10 cells in the given direction and picks at most 3
	/// targets by priority. The order is non-rune bricks, then enabled empty cells without
	/// treasure, then runes or treasure, then the rest. Each target at Manhattan distance d gets,
	/// at d*125 ms, a line sweep with isVertical = (horDirection != 0) and a hit of COIN_HIT_COUNT.
	/// </summary>
	public void Pie(CellData epicenter, int horDirection, int verDirection)
	{
		Action<CellData> PieLineHit = c =>
		{
			int maxTime = LineHitEffect(horDirection != 0, c);
			if (_listener != null)
			{
				_listener.OnLineHit(horDirection != 0, c, maxTime);
			}
		};
		
		// Tops result up to 3 from one priority group. If all options fit they are appended in
		// order; otherwise they are shuffled and the first few taken. For example, with 1 chosen
		// and 5 options, 2 random options are added.
		Func<List<CellData>, List<CellData>, List<CellData>> HitSortFunc = (result, options) =>
		{
			if (result.Count >= 3 || options.Count == 0)
			{
				return result;
			}
			if (result.Count + options.Count <= 3)
			{
				return result.Concat(options).ToList();
			}
			options.Shuffle();
			for (int i = 0; result.Count + 1 <= 3 && options.Count > i; i++)
			{
				result.Add(options[i]);
			}
			return result;
		};
		
		CellData c = epicenter;
		_field.fallManager.AddCellFallLock(epicenter);
		_field.SimpleBlowBrick(epicenter.fixedBrick);
		
		List<CellData> cellsWithBricks = new List<CellData>();
		List<CellData> haveToHits = new List<CellData>();
		List<CellData> runes = new List<CellData>();
		List<CellData> freeCells = new List<CellData>();
		for (int i = 0; i < 10; i++)
		{
			int col = c.col + horDirection;
			int row = c.row + verDirection;
			if (col > _field.MaxCellCol || col < _field.MinCellCol || row > _field.MaxCellRow || row < _field.MinCellRow)
			{
				break;
			}
			c = _field.cellCols[col][row];
			bool isRune = c.fixedBrick != null && c.fixedBrick.isRune;
			if (c.fixedBrick != null && !isRune)
			{
				cellsWithBricks.Add(c);
			}
			else if (c.isEnabled && !c.hasTreasure && !isRune)
			{
				haveToHits.Add(c);
			}
			else if (isRune || c.hasTreasure)
			{
				runes.Add(c);
			}
			else
			{
				freeCells.Add(c);
			}
		}
		List<CellData> resultingCells = new List<CellData>();
		resultingCells = HitSortFunc(resultingCells, cellsWithBricks);
		resultingCells = HitSortFunc(resultingCells, haveToHits);
		resultingCells = HitSortFunc(resultingCells, runes);
		resultingCells = HitSortFunc(resultingCells, freeCells);
		
		Action UnlockCells = () =>
		{
			_field.fallManager.RemoveCellFallLock(epicenter);
			for (int i = 0; i < resultingCells.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(resultingCells[i]);
			}
		};
		
		int duration = 0;
		int maxDistance = 0;
		for (int i = 0; i < resultingCells.Count; i++)
		{
			int dist = Math.Abs(resultingCells[i].row - epicenter.row) + Math.Abs(resultingCells[i].col - epicenter.col);
			int time = dist * COIN_CELL_TIME_GAP;
			maxDistance = Math.Max(maxDistance, dist);
			_field.fallManager.AddCellFallLock(resultingCells[i]);
			_field.level.timeLineManager.Add(time, param =>
			{
				PieLineHit((CellData)param[0]);
			}, resultingCells[i]);
			CellData resCell = resultingCells[i];
			_field.level.timeLineManager.Add(time, param =>
			{
				resCell.TakeHit((int) param[0]);
			}, COIN_HIT_COUNT);

			duration = Math.Max(duration, time);
		}
		// Unlocks the epicenter and all targets when the farthest target is hit.
		_field.level.timeLineManager.Add(duration, param =>
		{
			UnlockCells();
		});
		
		if (_listener != null)
		{
			_listener.OnPie(epicenter, horDirection, verDirection, maxDistance);
		}
		AudioManager.Instance.PlaySound("ball");
	}

	/// <summary>
	/// Queues the level rewind after REWIND_DELAY and tells the listener at once.
	/// </summary>
	public void RewindBoostEffect()
	{
		_field.level.timeLineManager.Add(REWIND_DELAY, param => { _field.level.EnqueueRewind(); }, null, "delayed rewind");

		if (_listener != null)
		{
			_listener.OnRewind();
		}
	}

	/// <summary>
	/// horizontal (direction.x == 0) selects the column's cells, otherwise the row's. A negative x
	/// or y starts at the array's last cell, otherwise the first. Returns false without scheduling
	/// anything when no cell in the line has elements or a non-rune, non-caterpillar brick.
	/// </summary>
	public bool Rocket(Vector2 currentDirection, CellData cell)
	{
		bool horizontal = currentDirection.x == 0;
		CellData[] cells = horizontal ? _field.cellCols[cell.col] : _field.cellRows[cell.row];

		bool leftToRight = currentDirection.x < 0 || currentDirection.y < 0;
		CellData epicenter = cells[leftToRight ? cells.Length - 1 : 0];
		
		bool hittableCellFound = false;
		for (int i = 0; i < cells.Length; i++)
		{
			if (cells[i].isEnabled && cells[i].elements.Count > 0 || 
			    cells[i].fixedBrick != null && !cells[i].fixedBrick.isRune && !cells[i].fixedBrick.isCaterpillar)
			{
				hittableCellFound = true;
				break;
			}
		}
		if (!hittableCellFound)
		{
			return false;
		}
		
		// The sweep is scheduled at 250 ms and the epicenter hit 1 ms later, so the sweep's locks
		// are set before the epicenter is hit.
		_field.level.timeLineManager.Add(250, param =>
			{
				LineHitEffect((bool)(param[0]), 
					(CellData) param[1]);
			}, horizontal, epicenter, "rocket launch");
		
		_field.level.timeLineManager.Add(251, param =>
		{
			epicenter.TakeHit((int)param[0]);
		}, 3, "rocket cell 0");

		CellData lastCell = epicenter;
		
		// Walks bottom (horizontal) or left from the epicenter to the first blocking cell.
		// lastCell ends up null when nothing blocks.
		bool ended = false;
		while (lastCell != null && !ended)
		{
			ended = ended || (lastCell.fixedBrick != null && lastCell.fixedBrick.blocksFX && !lastCell.DisablesAntiline);
			if (!ended)
			{
				lastCell = horizontal ? lastCell.bottomCell : lastCell.leftCell;
			}
		}

		if (_listener != null)
		{
			_listener.OnRocket(horizontal, leftToRight, epicenter, lastCell);
		}
		
		return true;
	}

	/// <summary>
	/// The ring lists the eight neighbours clockwise from the top. Only rotatable cells take part,
	/// in ring order beginning after the first valid one, with that first one appended last. Valid
	/// indices 0, 2 and 5 give the order [2, 5, 0]. A single valid cell gives [i], and the move
	/// changes nothing.
	/// </summary>
	public void Rotate(CellData centerCell)
	{
		int effectId = GetId();
		
		List<CellData> cells = new List<CellData>()
		{
			centerCell.topCell,
			(centerCell.topCell != null) ? centerCell.topCell.rightCell : null,
			centerCell.rightCell,
			(centerCell.rightCell != null) ? centerCell.rightCell.bottomCell : null,
			centerCell.bottomCell,
			(centerCell.bottomCell != null) ? centerCell.bottomCell.leftCell : null,
			centerCell.leftCell,
			(centerCell.leftCell != null) ? centerCell.leftCell.topCell : null,
		};
		List<int> indexes = new List<int>();
		int currentCellIndex = NextValidForRotationCell(0, cells);
		if (currentCellIndex == -1)
		{
			return;
		}
		int start = currentCellIndex;
		currentCellIndex = NextValidForRotationCell(currentCellIndex, cells);
		if (currentCellIndex == -1)
		{
			return;
		}
		while (currentCellIndex != start)
		{
			indexes.Add(currentCellIndex);
			currentCellIndex = NextValidForRotationCell(currentCellIndex, cells);
		}
		indexes.Add(currentCellIndex);
		
		List<CellData> targetCells = new List<CellData>();
		for (int i = 0; i < indexes.Count; i++)
		{
			targetCells.Add(cells[indexes[i]]);
			// Each cell is locked 1 ms past the rotation and hit-locked until UnlockCells releases
			// it.
			_field.fallManager.SetCellLockTimeout(targetCells[i], ROTATION_DURATION + 1, "rotateEffect " + effectId);
			targetCells[i].AddHitLock();
		}
		
		if (_listener != null)
		{
			_listener.OnRotation(centerCell, indexes, targetCells, effectId);
		}
		
		// Moves each brick one step forward along targetCells, so cell i takes the brick of i-1
		// and cell 0 takes the last brick. Where the incoming brick is null, fog is moved from the
		// previous cell instead. Hit locks are released as each cell is filled.
		Action<object[]> UnlockCells = p =>
		{
			BrickData brickData = targetCells[targetCells.Count - 1].fixedBrick;
			
			for (int i = targetCells.Count - 1; i > 0; i--)
			{
				targetCells[i].fixedBrick = targetCells[i-1].fixedBrick;
				if (targetCells[i].fixedBrick != null)
				{
					targetCells[i].fixedBrick.FixToCell(targetCells[i], false);
					targetCells[i].fixedBrick.State.OnCellChanged();
				}
				else
				{
					targetCells[i].TransferElementFrom(targetCells[i-1], typeof(FogCED));
				}
				targetCells[i].RemoveHitLock();
			}
			targetCells[0].fixedBrick = brickData;
			targetCells[0].RemoveHitLock();
			if (targetCells[0].fixedBrick != null)
			{
				targetCells[0].fixedBrick.FixToCell(targetCells[0], false);
				targetCells[0].fixedBrick.State.OnCellChanged();
			}
			else
			{
				targetCells[0].TransferElementFrom(targetCells[targetCells.Count - 1], typeof(FogCED));
			}
			
			if (_listener != null)
			{
				_listener.OnRotationComplete(effectId);
			}
		};
		_field.level.timeLineManager.Add(ROTATION_DURATION, UnlockCells, null, "completeRotation " + effectId);
		AudioManager.Instance.PlaySound("fruitShuffle");
	}

	/// <summary>
	/// Scans circularly from index + 1. Returns index itself if it is the only rotatable cell, and
	/// -1 if no cell is rotatable.
	/// </summary>
	private int NextValidForRotationCell(int index, List<CellData> cells)
	{
		int nextIndex = (index + 1) % cells.Count;
		while (!CellHasSomethingRotatable(cells[nextIndex]) && nextIndex != index)
		{
			nextIndex = (nextIndex + 1) % cells.Count;
		}
		if (nextIndex == index && !CellHasSomethingRotatable(cells[nextIndex]))
		{
			return -1;
		}
		return nextIndex;
	}

	/// <summary>
	/// A cell rotates only if it exists, is enabled, is not fall-locked, and both it and its brick
	/// allow swapping.
	/// </summary>
	private bool CellHasSomethingRotatable(CellData cell)
	{
		if (cell == null || !cell.isEnabled || cell.fallLockCount > 0)
		{
			return false;
		}
		if (cell.fixedBrick != null && cell.AllowsSwap && cell.fixedBrick.AllowsSwap)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Goes through the rows in order, adding 150 ms for each row that holds trash. Rows 2 and 5
	/// with trash, for example, get 150 and 300 ms, each cell shifted by 0 or -30. All cells unlock
	/// 30 ms after the last row delay.
	/// </summary>
	public void Shovel()
	{
		List<CellData> affectedCells = new List<CellData>();

		Action<CellData> DestroyTrash = cell =>
		{
			TrashCED trashCED = (TrashCED) cell.GetElementData(typeof(TrashCED));
			trashCED.TakeShovelHit();
		};
		Action UnlockCells = () =>
		{
			for (int i = 0; i < affectedCells.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(affectedCells[i]);
			}
		};
		int delay = 0;
		int lastRow = -1;
		for (int i = 0; i < _field.cellRows.Length; i++)
		{
			for (int j = 0; j < _field.cellRows[i].Length; j++)
			{
				if (_field.cellRows[i][j].hasTrash)
				{
					if (lastRow != i)
					{
						lastRow = i;
						delay += SHOVEL_LINE_DELAY;
					}
					_field.fallManager.AddCellFallLock(_field.cellRows[i][j]);
					int time = delay + UnityEngine.Random.Range(-1, 1) * SHOVEL_LINE_DELAY_VAR;
					_field.level.timeLineManager.Add(time, param =>
					{
						DestroyTrash((CellData) param[0]);
					}, _field.cellRows[i][j]);
					affectedCells.Add(_field.cellRows[i][j]);
				}
			}
		}

		_field.level.timeLineManager.Add(delay + SHOVEL_LINE_DELAY_VAR, param =>
		{
			UnlockCells();
		});

		if (_listener != null)
		{
			_listener.OnShovel();
		}
	}
	
	/// <summary>
	/// Targets enabled cells in the rocket-like line that neither block nor cover bricks and are
	/// empty or hold a coloured brick. Returns false if none qualify. Each target gets
	/// SprawlBoostEffect at its time, and a full match pass and the unlock follow at the last time.
	/// </summary>
	public bool SprawlLine(Vector2 currentDirection, CellData cell)
	{
		bool horizontal = currentDirection.x == 0;
		CellData[] cells = horizontal ? _field.cellCols[cell.col] : _field.cellRows[cell.row];

		List<CellData> affectedCells = new List<CellData>();

		Action UnlockCells = () =>
		{
			for (int i = 0; i < affectedCells.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(affectedCells[i]);
			}
		};

		for (int i = 0; i < cells.Length; i++)
		{
			if (!cells[i].blocksBricks && !cells[i].coversBricks && cells[i].isEnabled)
			{
				if (cells[i].fixedBrick == null ||
				    (cells[i].fixedBrick != null && cells[i].fixedBrick.isColored))
				{
					affectedCells.Add(cells[i]);
				}
			}
		}

		if (affectedCells.Count == 0)
		{
			return false;
		}

		// Fly-in time from the launch cell to the first target, in ms: a row difference of 0 gives
		// 0.5 / 0.0005 = 1000 ms.
		double delay = ((Math.Sqrt((affectedCells[0].row - cell.row) * (affectedCells[0].row - cell.row) + 
		                          (affectedCells[0].row - cell.row) * (affectedCells[0].row - cell.row)) + 0.5)/ SPRAWL_LINE_INIT_FLY_SPEED);

		List<int> delays = new List<int>();
		CellData prevCell = affectedCells[0];
		int timeSum = (int) delay;
		for (int i = 0; i < affectedCells.Count; i++)
		{
			// Adds 350 ms times the step projected on the direction. For direction (0,1) and
			// consecutive rows, each target is 350 ms after the previous; the first adds 0 since
			// prevCell starts as itself.
			timeSum += (int) (SPRAWL_LINE_CELL_GAP * ((affectedCells[i].row - prevCell.row) * currentDirection.y +
			                                         (affectedCells[i].col - prevCell.col) * currentDirection.x));
			delays.Add(timeSum);
			prevCell = affectedCells[i];

			_field.level.timeLineManager.Add(timeSum, param =>
			{
				SprawlBoostEffect((CellData) param[0]);
			}, affectedCells[i], "sprawl boost effect");
			
			_field.fallManager.AddCellFallLock(affectedCells[i]);
		}

		_field.level.timeLineManager.Add(timeSum, param =>
		{
			_field.matchManager.MatchEverything();
		}, null, "sprawl boost aftermatch everything");
		
		_field.level.timeLineManager.Add(timeSum, param =>
		{
			UnlockCells();
		}, null, "sprawl boost unlock cells");

		if (_listener != null)
		{
			_listener.OnSprawlLine(affectedCells, delays);
		}
		
		return true;
	}

	/// <summary>
	/// A sprawler below level 2 levels up and spreads to its four neighbours, while a sprawler at
	/// level 2 or above takes a hit of 3. Any other cell goes through SprawlerEffect without
	/// fillEmptyCells, so empty cells reaching here stay empty.
	/// </summary>
	private void SprawlBoostEffect(CellData cell)
	{
		if (cell.fixedBrick != null && cell.fixedBrick.State is SprawlerBrickState)
		{
			SprawlerBrickState sprawlerBrickState = cell.fixedBrick.State as SprawlerBrickState;
			if (sprawlerBrickState.Level < 2)
			{
				sprawlerBrickState.LevelUp();
				if (cell.topCell != null)
				{
					SprawlerEffect(cell.topCell);
				}
				if (cell.leftCell != null)
				{
					SprawlerEffect(cell.leftCell);
				}
				if (cell.rightCell != null)
				{
					SprawlerEffect(cell.rightCell);
				}
				if (cell.bottomCell != null)
				{
					SprawlerEffect(cell.bottomCell);
				}
			}
			else
			{
				sprawlerBrickState.TakeHit(3);
			}
		}
		else
		{
			SprawlerEffect(cell);
		}
	}
	
	/// <summary>
	/// Removes 6 from each trash cell's drop and notifies the fly manager even when there are no
	/// flies, then returns false in that case. Otherwise the flies are shuffled and hit 300 ms
	/// apart from 200 ms on, and all are unlocked one gap after the last hit.
	/// </summary>
	public bool Swatter()
	{
		List<CellData> affectedCells = new List<CellData>();
		List<int> delays = new List<int>();
		
		Action UnlockCells = () =>
		{
			for (int i = 0; i < affectedCells.Count; i++)
			{
				_field.fallManager.RemoveCellFallLock(affectedCells[i]);
			}
		};
		
		for (int i = 0; i < _field.cells.Length; i++)
		{
			if (_field.cells[i].hasFly)
			{
				affectedCells.Add(_field.cells[i]);
			}
			if (_field.cells[i].hasTrash)
			{
				((TrashCED) _field.cells[i].GetElementData(typeof(TrashCED))).RemoveFromDrop(6, false);
			}
		}
		
		_field.flyManager.OnSwatter();
		
		if (affectedCells.Count == 0)
		{
			return false;
		}
		affectedCells.Shuffle();
		int delay = SWATTER_INITIAL_DELAY;
		for (int i = 0; i < affectedCells.Count; i++)
		{
			delays.Add(delay);
			_field.fallManager.AddCellFallLock(affectedCells[i]);
			int t = i;
			_field.level.timeLineManager.Add(delay, param =>
			{
				affectedCells[t].TakeHit((int) param[0]);
			}, 3);
			delay += SWATTER_CELL_TIME_GAP;
		}

		if (_listener != null)
		{
			_listener.OnSwatter(affectedCells, delays);
		}
		_field.level.timeLineManager.Add(delay, param =>
		{
			UnlockCells();
		}, null, "unlock cells after swatter");
		
		return true;
	}

	/// <summary>
	/// Pairs the transformed cells with their delays in the same order, for OnSwissknifeHit.
	/// </summary>
	public struct SwissknifeParam
	{
		public List<CellData> cells;
		public List<int> delays;
	}

	/// <summary>
	/// Turns same-colour simple bricks into line bricks, locks the epicenter for 600 ms, and
	/// simple-hits it, not forced, at 400 ms.
	/// </summary>
	public void Swissknife(ColorLibItem color, CellData epicenterCell, List<CellData> cellsForSimpleHit = null)
	{
		SwissknifeParam result = SwissknifeEffect(color, epicenterCell);
		if (_listener != null)
		{
			_listener.OnSwissknifeHit(result.cells, result.delays, epicenterCell, color);
		}
		
		_field.fallManager.SetCellLockTimeout(epicenterCell, GetSwissKnifeMaxDuration(), "swissknife");

		_field.level.timeLineManager.Add(SWISSKNIFE_DELAY_MEAN, param =>
		{
			SimpleHit((CellData) param[0], (bool) param[1]);
		}, epicenterCell, false);
	}

	/// <summary>
	/// Matches bricks by color.id, not by the colour object, and only simple ones. Each is
	/// transformed at 200 or 400 ms and locked for 600 ms.
	/// </summary>
	private SwissknifeParam SwissknifeEffect(ColorLibItem color, CellData epicenterCell)
	{
		List<CellData> cells = new List<CellData>();
		List<int> delays = new List<int>();
		
		foreach (CellData cell in _field.cells)
		{
			if (cell.fixedBrick != null && cell.fixedBrick.State is SimpleBrickState && cell.fixedBrick.color.id == color.id)
			{
				delays.Add(SWISSKNIFE_DELAY_MEAN + SWISSKNIFE_DELAY_VARIANCE * UnityEngine.Random.Range(-1, 1));
				cells.Add(cell);
			}
		}
		
		foreach (CellData cell in cells)
		{
			_field.fallManager.SetCellLockTimeout(cell, SWISSKNIFE_DELAY_MEAN + SWISSKNIFE_DELAY_VARIANCE, "swissknifeEffect");
		}

		for (int i = 0; i < cells.Count; i++)
		{
			_field.level.timeLineManager.Add(delays[i], param =>
			{
				TransformToLine((CellData) param[0]);
			}, cells[i]);
		}
		
		_field.fallManager.SetCellLockTimeout(epicenterCell, SWISSKNIFE_DELAY_MEAN + SWISSKNIFE_DELAY_VARIANCE, "swissknifeEffect");

		SwissknifeParam param1 = new SwissknifeParam
		{
			cells = cells,
			delays = delays
		};
		return param1;
	}

	private int GetSwissKnifeMaxDuration()
	{
		return SWISSKNIFE_DELAY_MEAN + SWISSKNIFE_DELAY_VARIANCE;
	}

	/// <summary>
	/// PromiseFeed picks the whale to feed, or null. With a whale, the feed, the condition count
	/// and the locks on the matched cells all use WHALE_FEED_DELAY. The listener is notified in
	/// both cases, with a null whale when none was promised.
	/// </summary>
	public void SpawnWaterDrop(List<CellData> matchCells)
	{
		WhaleCED targetWhale = _field.whaleManager.PromiseFeed();

		if (targetWhale != null)
		{
			_field.level.timeLineManager.Add(WHALE_FEED_DELAY, param =>
				{
					targetWhale.Feed();
				}, null, "feed whale");

			_field.level.timeLineManager.Add(WHALE_FEED_DELAY,
				param => { _field.level.conditionManager.CountByType((int) param[0]); }, 14,
				"increment whale condition");

			for (int i = 0; i < matchCells.Count; i++)
			{
				_field.fallManager.SetCellLockTimeout(matchCells[i], WHALE_FEED_DELAY, "locked to spawn water drop");
			}
		}

		if (_listener != null)
		{
			_listener.OnFeedWhale(targetWhale, matchCells, WHALE_FEED_DELAY);
		}
	}

	public void Distillation(CellData cell)
	{
	}
}
