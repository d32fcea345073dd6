/*
 * A layered honey cover that makes its cell unmatchable, blocks bricks and crystals, and stops
 * swaps and falls. Each hit removes one level. The last hit clears the cell flags, refreshes
 * neighboring honey views, locks the cell against falling for 400 and removes the element.
 */
using System;
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class HoneyCED : BaseCellElementData, ICellFallModifier
	{
		private const int DEATH_LOCK_DURATION = 400;

		public int level;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			_parentCell.hasHoney = true;
			_parentCell.isUnmatchable = true;
			level = param.level;
			// A level of 0 or below is raised to 1, and the brick cover is given that level.
			level = Math.Max(1, level);
			_parentCell.AddBrickCover(level);
			blocksBricks = true;
			blocksCrystal = true;
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasHoney = false;
			_parentCell.isUnmatchable = false;
		}

		public override bool IsAllowSwap => false;

		public bool TestIsAllowsBrickFallOut(bool diagonalMode)
		{
			return false;
		}

		public bool TestIsAllowsBrickFallIn(bool diagonalMode)
		{
			return false;
		}

		public override bool TakeHit(int hitType, ColorLibItem hitColor)
		{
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
				_parentCell.hasHoney = false;
				_parentCell.isUnmatchable = false;
				if (listener != null)
				{
					listener.OnDestroyed();
				}

				// Each neighboring honey element gets OnUpdate after this cell's honey flags are
				// cleared.
				foreach (var neighborCell in _parentCell.GetNeighbor())
				{
					if (neighborCell != null && neighborCell.hasHoney)
					{
						var honey = neighborCell.GetElementData(typeof (HoneyCED));
						if (honey.listener != null)
						{
							honey.listener.OnUpdate();
						}
					}
				}

				_parentCell.field.fallManager.SetCellLockTimeout(_parentCell, DEATH_LOCK_DURATION, "trash after blow lock");

				_field.level.ChangeScore(_libItem.points);
				_parentCell.RemoveElement(this);
			}
			// The sound plays on every hit, whether or not the honey is destroyed. Every hit type
			// is accepted.
			AudioManager.Instance.PlaySound("earthBreak", false, 0.05f);
			return true;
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
