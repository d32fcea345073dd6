/*
 * A layered shell that ignores bomb hits and loses a level on any other hit. On the last hit it
 * counts condition type 3, adds its points and leaves the cell.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class ShellCED : BaseCellElementData
	{
		public int level;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			level = param.level;
			// Levels below 1 are raised to 1.
			level = System.Math.Max(level, 1);
			_parentCell.hasShell = true;
		}

		public override bool TakeHit(int hitType, ColorLibItem hitColor)
		{
			if (hitType == HitType.BOMB)
			{
				// A bomb returns false, with no level change and no sound.
				return false;
			}
			if (level > 1)
			{
				level -= 1;
				if (listener != null)
				{
					listener.OnElementSpecificDataChanged();
				}
			}
			else
			{
				if (listener != null)
				{
					listener.OnDestroyed();
				}
				_field.level.ChangeScore(_libItem.points);
				_field.level.conditionManager.CountByType(3);
				_parentCell.RemoveElement(this);
			}
			AudioManager.Instance.PlaySound("glassBreak", false, 0.05f);
			return true;
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasShell = false;
		}

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
				level = level,
			};
		}
	}
}
