/*
 * A turn-counting actor that blocks bricks and swaps and rotates its cell through the effects
 * manager every period turns, after an optional initial delay. SaveToObject stores the remaining
 * count so that a reload resumes it.
 */
using System;
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class RotatorCED : BaseCellElementData, ICellFallModifier, IActor
	{
		private ActorManager _actorManager;

		private int _period;

		private int _turnLeft;

		private bool _isInInitialDelay;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_period = param.period;
			_period = Math.Max(1, _period);
			// A positive overrideDelay restores a saved countdown. Otherwise the first countdown
			// is period plus delay; for example, period 3 and delay 2 give 5.
			if (param.overrideDelay > 0)
			{
				_turnLeft = param.overrideDelay;
				_isInInitialDelay = param.isInitialDelay;
			}
			else
			{
				int delay = param.delay;
				_turnLeft = _period + delay;
				_isInInitialDelay = delay > 0;
			}
			
			_field.actorManager.Add(this);
			blocksBricks = true;
			parentCell.hasRotator = true;
		}

		public bool TestIsAllowsBrickFallOut(bool diagonalMode)
		{
			return false;
		}

		public bool TestIsAllowsBrickFallIn(bool diagonalMode)
		{
			return false;
		}

		public ActorManager Manager
		{
			get
			{
				return _actorManager;
			}
			set
			{
				_actorManager = value;
			}
		}

		public int TurnLeft
		{
			get
			{
				return _turnLeft;
			}
		}

		public override bool IsAllowSwap => false;

		public bool IsInInitialDelay => _isInInitialDelay;

		public int Period => _period;

		public void Play()
		{
			// With _turnLeft at 5, four calls count it down to 1, and the fifth call rotates the
			// cell and resets the count to _period.
			if (_turnLeft <= 1)
			{
				_parentCell.field.effectsManager.Rotate(_parentCell);
				_turnLeft = _period;
				_isInInitialDelay = false;
			}
			else
			{
				_turnLeft -= 1;
			}

			if (listener != null)
			{
				listener.OnElementSpecificDataChanged();
			}
		}

		public override void Clear()
		{
			_parentCell.hasRotator = false;
			_parentCell = null;
			_actorManager.Remove(this);
			_actorManager = null;
			base.Clear();
		}

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
				overrideDelay = _turnLeft,
				period = _period,
				isInitialDelay = _isInInitialDelay,
			};
		}
	}
}
