/*
 * A fog cover that registers with the field's fog manager, blocks bricks, and refuses swaps and
 * brick falls both in and out. Any single hit destroys it; it reports to the fog manager, adds its
 * points and leaves the cell.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class FogCED : BaseCellElementData, ICellFallModifier
	{
		private FogManager _fogManager;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_fogManager = _field.fogManager;
			_parentCell.hasFog = true;
			_fogManager.Register(this);
			blocksBricks = true;
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasFog = false;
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
			if (listener != null)
			{
				listener.OnDestroyed();
			}

			// Every hit type destroys the fog, and the fog manager is told before the element
			// leaves its cell.
			_fogManager.OnFogDestroyed(this);
			_field.level.ChangeScore(_libItem.points);
			_parentCell.RemoveElement(this);
			AudioManager.Instance.PlaySound("bushBreak", false, 0.05f);
			return true;
		}

		public override void Clear()
		{
			_fogManager.Unregister(this);
		}

		public override void OnChangeParentCell(CellData newCell)
		{
			// The old cell's fog flag is recomputed rather than cleared. The flag is set on
			// newCell before _parentCell switches.
			_parentCell.RefreshHasFog();
			newCell.hasFog = true;
			_parentCell = newCell;
		}

		public CellData ParentCell => _parentCell;

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
			};
		}
	}
}
