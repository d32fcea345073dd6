using System.Collections;
using UnityEngine;

/// <summary>
/// Plain shell. One prefab per level ("Level/shell_l{n}"), rebuilt on every level change; the
/// destroying hit sends a goal bubble (condition type 3) and clears the view 1 s later.
/// </summary>
public sealed class ShellCEV : BaseCellElementView
{
	private ShellCED _shellElement;

	public override bool IsStatic
	{
		get { return true; }
	}

	public ShellCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_shellElement = element as ShellCED;

		AddIdleAnim();
	}

	private void AddIdleAnim()
	{
		GameObject prefab = Resources.Load<GameObject>("Level/shell_l" + _shellElement.level);
		_baseAnim = Instantiate(prefab, _view.backLayer);
		if (_baseAnim != null)
		{
			_baseAnim.transform.localPosition = Vector3.zero;
		}
	}

	public override void OnElementSpecificDataChanged()
	{
		Destroy(_baseAnim);
		AddIdleAnim();
	}

	/// <summary>
	/// Unlinked and hidden at once; Clear runs after the 1 s break effect.
	/// </summary>
	public override void OnDestroyed()
	{
		SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnBoom());
		_view.UnlinkCellElementView(this, _element);
		if (_baseAnim != null)
		{
			SpriteRenderer sprite = _baseAnim.GetComponent<SpriteRenderer>();
			if (sprite != null)
			{
				sprite.enabled = false;
			}
		}
	}

	private IEnumerator OnBoom()
	{
		ConditionBubble.Create(_view.frontLayer.position, 3, -1);

		yield return new WaitForSeconds(1.0f);
		Clear();
	}

	public override void Clear()
	{
		Destroy(_baseAnim);
		_shellElement = null;
		base.Clear();
	}
}
