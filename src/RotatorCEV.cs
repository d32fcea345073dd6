using UnityEngine;

/// <summary>
/// Rotator view. The "delay" child is shown while the rotator waits out its initial delay, and the
/// "rotate" clip plays on the turn the rotator turns its neighbours (the countdown has restarted
/// from the period).
/// </summary>
public class RotatorCEV : BaseCellElementView
{
	private RotatorCED _rotatorElement;

	public RotatorCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_rotatorElement = (RotatorCED)element;

		GameObject prefab = Resources.Load<GameObject>("Level/rotator");
		_baseAnim = Instantiate(prefab);
		if (_baseAnim == null)
		{
			return;
		}

		_baseAnim.transform.SetParent(_view.frontLayer, false);
		_baseAnim.transform.localPosition = Vector3.zero;
		ShowDelay();
	}

	private void ShowDelay()
	{
		Transform delay = _baseAnim.transform.Find("delay");
		if (delay != null)
		{
			delay.gameObject.SetActive(_rotatorElement.IsInInitialDelay);
		}
	}

	public override void OnElementSpecificDataChanged()
	{
		if (_baseAnim == null || _rotatorElement == null)
		{
			return;
		}

		ShowDelay();

		if (_rotatorElement.TurnLeft == _rotatorElement.Period)
		{
			Animator animator = _baseAnim.GetComponent<Animator>();
			if (animator != null)
			{
				animator.Play("rotate");
			}
		}
	}

	public override void Clear()
	{
		Destroy(_baseAnim);
		_rotatorElement = null;
		base.Clear();
	}
}
