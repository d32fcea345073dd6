/*
 * A jug that blocks bricks and fills after three counted hits. When full it resets its counter and
 * counts condition type 15.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class JugCED : BaseCellElementData, ICellFallModifier
	{
		private const int HIT_COUNT = 3;

		private int _hitCount;

		private IJugListener _listener;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			blocksBricks = true;
			_isPregenerated = true;
			parentCell.hasJug = true;
			Reset();
		}

		internal void AddListener(IJugListener listener)
		{
			_listener = listener;
		}

		private void Reset()
		{
			_hitCount = HIT_COUNT;
		}

		public bool TestIsAllowsBrickFallOut(bool diagonalMode)
		{
			return false;
		}

		public bool TestIsAllowsBrickFallIn(bool diagonalMode)
		{
			return false;
		}

		public override bool IsAllowSwap => false;

		public override bool TakeHit(int hitType, ColorLibItem hitColor)
		{
			// Hits are not counted while web or a spider leg covers the cell, or once the fountain
			// condition is done. Every path returns base.TakeHit.
			if (_parentCell.hasWeb || _parentCell.hasSpiderLeg)
			{
				return base.TakeHit(hitType, hitColor);
			}

			if (_field.level.conditionManager.ConditionByType(typeof (FountainConditionData)).IsDone)
			{
				return base.TakeHit(hitType, hitColor);
			}

			_hitCount--;
			if (_listener != null)
			{
				// OnHit gets the number of hits so far: 1, then 2, then 3 on the filling hit.
				_listener.OnHit(HIT_COUNT - _hitCount);
			}

			if (_hitCount == 0)
			{
				if (_listener != null)
				{
					_listener.OnFilled();
				}
				// The counter goes back to 3 so the jug can fill again.
				Reset();
				_field.level.conditionManager.CountByType(15);
			}
			return base.TakeHit(hitType, hitColor);
		}
	}
}
