/*
 * A two-level sprawler. Reaching level 2 counts condition type 13 once, either in Init for a
 * non-pregenerated sprawler at max level or in LevelUp.
 */
using System;
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class SprawlerCED : BaseCellElementData
	{
		public const int MAX_LEVEL = 2;

		public int level;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_parentCell.hasSprawler = true;
			level = param.level;
			// A saved level of 0 starts at 2.
			level = level == 0 ? MAX_LEVEL : level;
			if (!param.isPregenerated && level == MAX_LEVEL)
			{
				_field.level.conditionManager.CountByType(13);
			}
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasSprawler = false;
		}

		public void LevelUp(int value)
		{
			if (level == MAX_LEVEL)
			{
				return;
			}

			// The level is clamped at 2: level 1 with value 3 becomes 2 and counts once, and the
			// early return above stops repeat counts.
			level = Math.Min(level + value, MAX_LEVEL);
			if (level == MAX_LEVEL)
			{
				_field.level.conditionManager.CountByType(13);
			}
			if (listener != null)
			{
				listener.OnElementSpecificDataChanged();
			}
		}
	}
}
