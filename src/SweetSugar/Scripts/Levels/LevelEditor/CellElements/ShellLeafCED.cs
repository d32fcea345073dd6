/*
 * A layered shell leaf that may hold a nut. Bomb hits are ignored and other hits remove a level.
 * The last hit feeds the nut to the belka manager, when there is one, before the leaf leaves its
 * cell.
 */
using System;
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class ShellLeafCED : BaseCellElementData
	{
		public int level;

		public bool hasNut;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			level = param.level;
			level = Math.Max(level, 1);
			// The nut comes either from the saved params or from a PregeneratedNutCED already on
			// the cell.
			hasNut = param.hasNut ? param.hasNut : parentCell.hasPregeneratedNut;
			if (hasNut)
			{
				AddNut();
			}
			_parentCell.hasShellLeaf = true;
		}

		public void AddNut()
		{
			hasNut = true;
			_parentCell.hasNut = true;
		}

		public override bool TakeHit(int hitType, ColorLibItem hitColor)
		{
			if (hitType == HitType.BOMB)
			{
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
				// The final hit leaves level at 0.
				level -= 1;
				if (listener != null)
				{
					listener.OnDestroyed();
				}
				if (hasNut && _field.belkaManager != null)
				{
					_field.belkaManager.Feed(_parentCell);
				}
				_field.level.ChangeScore(_libItem.points);
				_parentCell.RemoveElement(this);
			}

			return true;
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasShellLeaf = false;
			// Removing the leaf also clears the cell's nut flag.
			_parentCell.hasNut = false;
		}

		public override CEDParamStruct SaveToObject()
		{
			return new CEDParamStruct
			{
				id = _libItem.id,
				level = level,
				hasNut = hasNut,
			};
		}
	}
}
