using UnityEngine;

/// <summary>
/// Locust generator. Its "balloon" child shows, tinted with the reserved colour, on the turn
/// before a locust comes out, and hides once the locust has been spawned.
/// </summary>
public class LocustGeneratorCEV : BaseCellElementView
{
	private LocustGeneratorCED _generatorElement;

	public LocustGeneratorCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_generatorElement = (LocustGeneratorCED)element;

		GameObject prefab = Resources.Load<GameObject>("Level/locust_generator");
		_baseAnim = Instantiate(prefab);
		if (_baseAnim == null)
		{
			return;
		}

		_baseAnim.transform.SetParent(_view.frontLayer, false);
		_baseAnim.transform.localPosition = Vector3.zero;
		SyncColor();
	}

	private void SyncColor()
	{
		Transform balloon = _baseAnim.transform.Find("balloon");
		if (balloon == null)
		{
			return;
		}

		bool show = _generatorElement.WillGenerateNextTurn && _generatorElement.CurrentColor != null;
		balloon.gameObject.SetActive(show);
		if (!show)
		{
			return;
		}

		SpriteRenderer sprite = balloon.GetComponent<SpriteRenderer>();
		if (sprite != null)
		{
			sprite.color = _generatorElement.CurrentColor.GetColor();
		}
	}

	public override void OnElementSpecificDataChanged()
	{
		if (_baseAnim == null || _generatorElement == null)
		{
			return;
		}

		SyncColor();
	}

	public override void Clear()
	{
		Destroy(_baseAnim);
		_generatorElement = null;
		base.Clear();
	}
}
