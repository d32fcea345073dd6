/*
 * Shows a fly in the cell's front layer. When the data reports OnFly, the view takes itself out of
 * this cell view, puts itself into the target cell's view, and reparents its animation there.
 * OnChangeParentCell, which TransferCellElementIn calls, is what updates _view to the new cell.
 */
using UnityEngine;

public class FlyCEV : BaseCellElementView, IFlyListener
{
	private GameObject _anim;

	public FlyCEV()
	{}

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);
		
		FlyCED flyElement = (FlyCED) element;
		flyElement.flyListener = this;

		GameObject prefab = Resources.Load<GameObject>("Fly");
		_anim = UnityEngine.Object.Instantiate(prefab);
		_anim.transform.SetParent(_view.frontLayer, false);     
		_anim.transform.localPosition = Vector3.zero;
	}

	public override void Clear()
	{
		((FlyCED)_element).flyListener = null;
		((FlyCED)_element).feedbackListener = null;
		UnityEngine.Object.Destroy(_anim);
		base.Clear();
	}

	public void OnReadyToFly(CellData targetCell, int duration)
	{
	}

	public void OnFly(CellData targetCell, int duration)
	{
		_view.TransferCellElementOut(_element);
		// Order matters: TransferCellElementIn calls OnChangeParentCell, so on the next line _view
		// is already the target cell and the sprite moves there.
		_view.fieldView.GetCellView(targetCell).TransferCellElementIn(_element, this);

		_anim.transform.SetParent(_view.frontLayer, false);     
		_anim.transform.localPosition = Vector3.zero;
	}

	public override void OnChangeParentCell(CellView newCell)
	{
		_view = newCell;
	}

	public override void OnDestroyed()
	{
		// The cell stops tracking the fly and its animation is removed at once.
		_view.TransferCellElementOut(_element);
		UnityEngine.Object.Destroy(_anim);
	}

	public void OnLand()
	{
	}
}
