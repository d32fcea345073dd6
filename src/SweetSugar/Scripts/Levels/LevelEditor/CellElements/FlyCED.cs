/*
 * Turns a cell into a fly that bricks can fall into but not out of, and that jumps on its actor
 * turn to a cell picked by the fly manager. Play locks that destination against falls and
 * schedules Fly after a delay of 200. Fly schedules Land after a time based on distance. Land
 * moves the element to the destination, releases the lock and runs a landing match at the cell it
 * left. TakeHit sets _isDead so that pending Fly and Land callbacks do nothing, and Clear releases
 * any lock still held.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class FlyCED : BaseCellElementData, ICellFallModifier, IActor, IFeedbacker
	{
		private const int DELAY_BEFORE_FLIGHT = 200;

		private const int FLY_TIME_PER_CELL_MEAN = 45;

		private const int FLY_TIME_PER_CELL_VARIANCE = 15;

		public int incomingTime;

		public IFlyListener flyListener;

		public IFeedbacker feedbackListener;

		public BrickData previousBrick;

		private ActorManager _manager;

		private CellData _targetCell;

		private bool _skipNextTurn;

		private bool _isDead;

		private CellData _lockedCell;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_field.actorManager.Add(this);
			_parentCell.hasFly = true;
			_parentCell.AddBrickCover(0);
			_parentCell.HasFeedback = true;
			_field.flyManager.Register(this);
			// A fly created during play has isPregenerated false, so its first Play call only
			// clears this flag and it starts acting on the next call. A pregenerated fly acts on
			// its first call.
			_skipNextTurn = !param.isPregenerated;
			incomingTime = param.incomingTime;
			previousBrick = parentCell.fixedBrick;
		}

		public bool TestIsAllowsBrickFallOut(bool diagonalMode)
		{
			return false;
		}

		public bool TestIsAllowsBrickFallIn(bool diagonalMode)
		{
			return true;
		}

		public ActorManager Manager
		{
			get
			{
				return _manager;
			}

			set
			{
				_manager = value;
			}
		}

		public void Play()
		{
			if (_skipNextTurn)
			{
				_skipNextTurn = false;
				return;
			}

			// Nothing is scheduled when the fly manager returns no destination. The destination is
			// locked before the timeline entry is added so that no brick falls into it during the
			// delay, and _lockedCell remembers it for Clear.
			_targetCell = _field.flyManager.GetDestinationCell(this);
			if (_targetCell == null)
			{
				return;
			}

			if (flyListener != null)
			{
				flyListener.OnReadyToFly(_targetCell, DELAY_BEFORE_FLIGHT);
			}

			_field.fallManager.AddCellFallLock(_targetCell);
			_lockedCell = _targetCell;
			_field.level.timeLineManager.Add(DELAY_BEFORE_FLIGHT, delegate(object[] param)
			{
				Fly();
			}, new object[] { null, "fly before flight" });
		}

		private void Fly()
		{
			if (_isDead)
			{
				return;
			}

			// Flight time is the straight-line cell distance times 45, plus 15 times a random
			// offset. UnityEngine.Random.Range with int bounds excludes the upper bound, so the
			// offset is -1 or 0. For a target 3 rows and 4 columns away the distance is 5, and 5 ×
			// 45 = 225, giving 210 or 225.
			double flyTime = System.Math.Sqrt((_targetCell.row - _parentCell.row) * (_targetCell.row - _parentCell.row) +
													  (_targetCell.col - _parentCell.col) * (_targetCell.col - _parentCell.col)) * FLY_TIME_PER_CELL_MEAN + FLY_TIME_PER_CELL_VARIANCE *
													 UnityEngine.Random.Range(-1, 1);

			if (flyListener != null)
			{
				flyListener.OnFly(_targetCell, (int) flyTime);
			}

			_field.level.timeLineManager.Add((int) flyTime, delegate(object[] param)
			{
				Land();
			}, new object[] { null, "fly fly" });
		}

		private void Land()
		{
			if (_isDead)
			{
				return;
			}

			// The starting cell is kept before the transfer, so the landing match runs at the cell
			// the fly left, whatever _parentCell holds after TransferElementFrom.
			var parentCell = _parentCell;
			_targetCell.TransferElementFrom(_parentCell, typeof(FlyCED));
			_field.fallManager.RemoveCellFallLock(_targetCell);

			_lockedCell = null;
			_field.matchManager.MatchAtLanding(parentCell);
			if (flyListener != null)
			{
				flyListener.OnLand();
			}
		}

		public override void Clear()
		{
			_manager.Remove(this);
			_manager = null;
			previousBrick = null;
			_targetCell = null;
			// A flight that was scheduled but never landed still holds its target lock, and it is
			// released here so the cell does not stay locked after the fly is gone.
			if (_lockedCell != null)
			{
				_lockedCell.field.fallManager.RemoveCellFallLock(_lockedCell);
				_lockedCell = null;
			}
			base.Clear();
		}

		public override bool IsAllowSwap => false;

		public override bool TakeHit(int hitType, ColorLibItem hitColor)
		{
			// Bomb hits leave the fly untouched but still report true.
			if (hitType != HitType.BOMB)
			{
				if (listener != null)
				{
					listener.OnDestroyed();
				}

				var field = _field;
				var parentCell = _parentCell;
				_field.flyManager.Unregister(this);
				_field.level.ChangeScore(_libItem.points);
				_parentCell.RemoveElement(this);
				// _isDead makes any pending Fly or Land timeline callback return without acting.
				_isDead = true;
				// The locals keep the field and the cell for the delayed match, which runs after
				// the fly has been removed.
				field.delayedEffectManager.Add(new DelayedEffect(param => { field.matchManager.MatchAtLanding((CellData) param[0]); }, parentCell));
			}

			return true;
		}

		public override void OnChangeParentCell(CellData newCell)
		{
			previousBrick = _parentCell.fixedBrick;

			_parentCell.HasFeedback = false;
			_parentCell.hasFly = false;
			_parentCell.RemoveBrickCover();

			_parentCell = newCell;
			newCell.hasFly = true;
			newCell.HasFeedback = true;
			newCell.AddBrickCover(0);
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasFly = false;
			_parentCell.RemoveBrickCover();
		}

		public void FeedbackOn()
		{
			if (feedbackListener != null)
			{
				feedbackListener.FeedbackOn();
			}
		}

		public void FeedbackOff()
		{
			if (feedbackListener != null)
			{
				feedbackListener.FeedbackOff();
			}
		}

		public void FeedbackImpulse()
		{
			if (feedbackListener != null)
			{
				feedbackListener.FeedbackImpulse();
			}
		}

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
			};
		}
	}
}
