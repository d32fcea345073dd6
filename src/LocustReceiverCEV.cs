using UnityEngine;

/// <summary>
/// Locust receiver. The receiver starts hidden and the logic shows or hides it (Show/Hide on the
/// data); the prefab is kept and only switched on and off.
/// </summary>
public class LocustReceiverCEV : BaseCellElementView
{
	private LocustReceiverCED _receiverElement;

	public LocustReceiverCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_receiverElement = (LocustReceiverCED)element;

		GameObject prefab = Resources.Load<GameObject>("Level/locust_receiver");
		_baseAnim = Instantiate(prefab);
		if (_baseAnim == null)
		{
			return;
		}

		_baseAnim.transform.SetParent(_view.backLayer, false);
		_baseAnim.transform.localPosition = Vector3.zero;
		_baseAnim.SetActive(_receiverElement.IsVisible);
	}

	public override void OnElementSpecificDataChanged()
	{
		if (_baseAnim == null || _receiverElement == null)
		{
			return;
		}

		_baseAnim.SetActive(_receiverElement.IsVisible);
	}

	public override void Clear()
	{
		Destroy(_baseAnim);
		_receiverElement = null;
		base.Clear();
	}
}
