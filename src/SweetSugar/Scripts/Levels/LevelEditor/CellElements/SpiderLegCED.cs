/*
 * A spider leg covering a neighboring cell of its SpiderCED. Bricks may fall in but not out, and
 * swaps are refused. Any non-bomb hit destroys it and reports to the spider. Feedback calls are
 * forwarded to feedbackListener.
 */
namespace SweetSugar.Scripts.Levels.LevelEditor.CellElements
{
	public class SpiderLegCED : BaseCellElementData, ICellFallModifier, IFeedbacker
	{
		private SpiderCED _spider;	
		private int _index;
		public IFeedbacker feedbackListener;
		public bool destroyed;

		public override void Init(CellData parentCell, FieldData field, CEDParamStruct param)
		{
			base.Init(parentCell, field, param);
			// param.parent and param.index come from SpiderCED, where index is the leg's slot from
			// 0 to 7.
			_spider = param.parent;
			_index = param.index;
			isFront = true;
			parentCell.hasSpiderLeg = true;
            _parentCell.HasFeedback = true;
            _parentCell.AddBrickCover(1);
			blocksCrystal = true;
		}

		public override void OnRemovedFromCell()
		{
			_parentCell.HasFeedback = false;
			_parentCell.hasSpiderLeg = false;
			_parentCell.RemoveBrickCover();
		}

		public bool TestIsAllowsBrickFallOut(bool diagonalMode)
		{
			return false;
		}

		public bool TestIsAllowsBrickFallIn(bool diagonalMode)
		{
			return true;
		}

		public override bool IsAllowSwap => false;

		public int Index => _index;

		public override bool TakeHit(int hitType, ColorLibItem hitColor)
		{
			if (hitType == HitType.BOMB)
			{
				// Bomb hits return false and leave the leg in place.
				return false;
			}
			if (listener != null)
			{
				listener.OnDestroyed();
			}
			// The spider is told before removal. destroyed is what SpiderCED.SaveToObject reads to
			// save the leg as dead.
			_spider.OnLegDestroyed(this);
			_parentCell.RemoveElement(this);
			destroyed = true;
			AudioManager.Instance.PlaySound("ivyBreak", false, 0.05f);
			return true;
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
	}
}
