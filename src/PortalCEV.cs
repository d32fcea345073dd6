using UnityEngine;

/// <summary>
/// Portal view, drawn like the colour portals: the entrance below the cell, the exit above it. A
/// cell with neither role gets no visual.
/// </summary>
public class PortalCEV : BaseCellElementView
{
	private PortalCED _portalElement;

	public PortalCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_portalElement = element as PortalCED;
		if (!_portalElement.isPortalIn && !_portalElement.isPortalOut)
		{
			return;
		}

		GameObject prefab = Resources.Load<GameObject>(_portalElement.isPortalIn ? "PortalIn" : "PortalOut");
		_baseAnim = Instantiate(prefab);
		if (_baseAnim == null)
		{
			return;
		}

		_baseAnim.transform.SetParent(_view.backLayer, false);
		// The in-portal sits 30 units below the cell centre and the out-portal 30 units above.
		_baseAnim.transform.localPosition = new Vector3(0.0f, _portalElement.isPortalIn ? -30.0f : 30.0f, 0.0f);
	}

	public override void Clear()
	{
		Destroy(_baseAnim);
		_portalElement = null;
		base.Clear();
	}
}
