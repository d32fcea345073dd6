using UnityEngine;

/// <summary>
/// Static sprite under the cell that marks where runes are collected.
/// </summary>
public class RuneReceiverCEV : BaseCellElementView
{
	public RuneReceiverCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		GameObject prefab = Resources.Load<GameObject>("Level/rune_receiver");
		_baseAnim = Instantiate(prefab, _view.backLayer);
		if (_baseAnim != null)
		{
			_baseAnim.transform.localPosition = Vector3.zero;
		}
	}

	public override void Clear()
	{
		Destroy(_baseAnim);
		base.Clear();
	}
}
