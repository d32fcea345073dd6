/*
 * Colored brick that counts down turns as an actor, and each Play takes one turn off unless a skip
 * is pending. At zero it notifies the field listener, plays a sound and, after 1000, sets the
 * level's failed restriction type. Any non-bomb hit counts toward the timer bomb condition and
 * blows the brick.
 */
using System;

public class TimerBombBrickState : IBrickState, IActor
{
	private BrickData _brick;

	private int _turnsLeft;

	private bool _skipNextEndTurn;

	public void Load(BrickParams source, BrickData brick)
	{
		ColorLibItem tc;

		if (source.color > 0)
		{
			tc = ColorLibrary.Instance.GetItem(source.color);
		}
		else
		{
			tc = brick.field.level.GetRandomColor();
			brick.isRandomlyColored = true;
		}

		LoadManual(brick, tc, source.count);

		// This is set after LoadManual, which resets the flag to its own argument. A
		// non-pregenerated brick skips its first Play, while saved bricks are marked pregenerated
		// and do not skip.
		_skipNextEndTurn = !source.isPregenerated;
	}

	public void LoadManual(BrickData brick, ColorLibItem color, int value, bool skipNextTurn = false)
	{
		_brick = brick;

		brick.isTimerBomb = true;

		_brick.isColored = true;
		_brick.color = color;
		// At least one turn, so a count of 0 or less still goes off on the first counted Play.
		_turnsLeft = Math.Max(1, value);
		_brick.field.actorManager.Add(this);
		_skipNextEndTurn = skipNextTurn;

		_brick.field.timerBombManager.Register(this);
	}

	public ActorManager Manager {
		get;
		set;
	}

	public void Play()
	{
		if (_skipNextEndTurn)
		{
			_skipNextEndTurn = false;
			return;
		}

		_turnsLeft--;

		if (_turnsLeft <= 0)
		{
			if (_brick.field.listener != null)
				_brick.field.listener.OnTimeBombBoom(_brick);

			_brick.field.level.timeLineManager.Add(
				1000,
				param => SetBombRestriction((LevelData)param[0]),
				_brick.field.level,
				"TimerbombAnim"
			);

			AudioManager.Instance.PlaySound("bombTime", false, 0.7f);
		}

		if (_brick.listener != null)
			_brick.listener.OnStateSpecificDataChanged();
	}

	private void SetBombRestriction(LevelData level)
	{
		level.SetFailedRestrictionType(1);
	}

	public void Clear()
	{
		_brick.field.actorManager.Remove(this);
		_brick = null;
		_skipNextEndTurn = false;
	}

	public IBrickState PushToPool()
	{
		return null;
	}

	public void TakeHit(int type, ColorLibItem color = default(ColorLibItem))
	{
		if (type == HitType.BOMB)
			return; // не задетый бомбой, кирпич не взрывается

		_brick.field.level.conditionManager.CountByType(ConditionDataType.TIMER_BOMB);
		_brick.field.SimpleBlowBrick(_brick, false);
	}

	public void OnCellChanged()
	{
	}

	public void ResetTurns(int effectCount)
	{
		// Adds to the remaining turns rather than replacing them; for example, 2 left plus 3 gives
		// 5.
		_turnsLeft += effectCount;

		if (_brick.listener != null)
			_brick.listener.OnStateSpecificDataChanged();
	}

	public BrickParams SaveToObject()
	{
		return new BrickParams {
			color = _brick.color.id,
			count = _turnsLeft,
			isPregenerated = true
		};
	}

	public int TurnsLeft {
		get {
			return _turnsLeft;
		}
	}
}
