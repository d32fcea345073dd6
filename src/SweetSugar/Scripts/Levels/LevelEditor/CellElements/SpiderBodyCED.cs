/*
 * One of the two body cells of a spider. It covers its cell, blocks bricks, swaps and falls, makes
 * the cell fall-through, and ignores hits. SpiderCED removes it through Die once all legs are
 * gone.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class SpiderBodyCED : BaseCellElementData, ICellFallModifier
	{
		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			isFront = true;
			parentCell.hasSpiderBody = true;
			parentCell.isFallThrough = true;
			blocksBricks = true;
			_parentCell.AddBrickCover(0);
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.hasSpiderBody = false;
			_parentCell.isFallThrough = false;
			_parentCell.RemoveBrickCover();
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

		public void Die()
		{
			_parentCell.RemoveElement(this);
			AudioManager.Instance.PlaySound("ivyBreak", false, 0.05f);
		}

		/// <summary>
		/// Returns true for every hit without any change.
		/// </summary>
		public override bool TakeHit(int hitType, ColorLibItem hitColor)
		{
			// The body cannot be destroyed until all legs are destroyed.
			return true;
		}
	}
}
