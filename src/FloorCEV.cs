/*
 * Shows a floor element by instantiating the "Level/floor" prefab in the cell's back layer, 30
 * units below its origin, and destroys the instance on Clear.
 */
using System;
using UnityEngine;

public class FloorCEV : BaseCellElementView
{
	private GameObject _anim;

	public FloorCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		GameObject prefab = Resources.Load<GameObject>("Level/floor");
		_anim = UnityEngine.Object.Instantiate(prefab, _view.backLayer);
		_anim.transform.localPosition = new Vector3(0, -30);
	}

	public override void Clear()
	{
		UnityEngine.Object.Destroy(_anim);
		base.Clear();
	}
}
