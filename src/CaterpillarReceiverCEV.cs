using QuickPool;
using UnityEngine;

/// <summary>
/// The hole at the end of a caterpillar road. Pooled like the road cells and moved to the shell
/// layer so the caterpillar can sink into it.
/// </summary>
public class CaterpillarReceiverCEV : BaseCellElementView
{
	public CaterpillarReceiverCEV()
	{
	}

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_baseAnim = PFPoolManager.Instance.Spawn("caterpillar_receiver", false);
		if (_baseAnim == null)
		{
			return;
		}

		_baseAnim.transform.SetParent(_view.backLayer, false);
		_view.fieldView.AddFromCellToShellLayer(_baseAnim);
	}

	public override void Clear()
	{
		if (_baseAnim != null)
		{
			_baseAnim.Despawn();
			_baseAnim = null;
		}

		base.Clear();
	}
}
