using System.Collections;
using UnityEngine;

/// <summary>
/// Leaf shell. One prefab per level ("Level/shell_leaf_l{n}"); its "nut" child is shown while the
/// leaf holds a nut for the squirrel.
/// </summary>
public sealed class ShellLeafCEV : BaseCellElementView
{
	private ShellLeafCED _leafElement;

	public override bool IsStatic
	{
		get { return true; }
	}

	public ShellLeafCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_leafElement = element as ShellLeafCED;

		AddIdleAnim();
	}

	private void AddIdleAnim()
	{
		GameObject prefab = Resources.Load<GameObject>("Level/shell_leaf_l" + _leafElement.level);
		_baseAnim = Instantiate(prefab, _view.backLayer);
		if (_baseAnim == null)
		{
			return;
		}

		_baseAnim.transform.localPosition = Vector3.zero;
		ShowNut(_leafElement.hasNut);
	}

	private void ShowNut(bool show)
	{
		Transform nut = _baseAnim != null ? _baseAnim.transform.Find("nut") : null;
		if (nut != null)
		{
			nut.gameObject.SetActive(show);
		}
	}

	public override void OnElementSpecificDataChanged()
	{
		Destroy(_baseAnim);
		AddIdleAnim();
	}

	/// <summary>
	/// The leaf sprite goes at once. The nut flies on through BaseFieldView.OnFeedBelka, so it is
	/// hidden here too; Clear runs after the 1 s break effect.
	/// </summary>
	public override void OnDestroyed()
	{
		_view.UnlinkCellElementView(this, _element);
		if (_baseAnim != null)
		{
			SpriteRenderer sprite = _baseAnim.GetComponent<SpriteRenderer>();
			if (sprite != null)
			{
				sprite.enabled = false;
			}
		}

		ShowNut(false);
		SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnBoom());
	}

	private IEnumerator OnBoom()
	{
		yield return new WaitForSeconds(1.0f);
		Clear();
	}

	public override void Clear()
	{
		Destroy(_baseAnim);
		_leafElement = null;
		base.Clear();
	}
}
