using System.Collections;
using UnityEngine;

/// <summary>
/// Spider body. It spans its own cell and the one below, so it sits 30 units below the cell
/// centre; the legs have their own views (SpiderLegCEV). A newly spawned spider plays "show", one
/// loaded from a save appears at once.
/// </summary>
public class SpiderCEV : BaseCellElementView, ISpiderListener
{
	private SpiderCED _spiderElement;

	public SpiderCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_spiderElement = (SpiderCED)element;
		_spiderElement.spiderListener = this;

		GameObject prefab = Resources.Load<GameObject>("Level/ivy_body");
		_baseAnim = Instantiate(prefab, _view.frontLayer);
		if (_baseAnim == null)
		{
			return;
		}

		_baseAnim.transform.localPosition = new Vector3(0f, -30f, 0f);

		if (!_spiderElement.isOld)
		{
			PlayAnim("show");
		}
	}

	private void PlayAnim(string clip)
	{
		if (_baseAnim == null)
		{
			return;
		}

		Animator animator = _baseAnim.GetComponentInChildren<Animator>();
		if (animator != null)
		{
			animator.Play(clip);
		}
	}

	public void OnLegDestroyed(int index)
	{
		PlayAnim("hit");
	}

	/// <summary>
	/// The last leg is gone: the spider leaves the cell, sends its goal bubble (condition type 9)
	/// and is removed after the 1 s "hide" clip.
	/// </summary>
	public override void OnDestroyed()
	{
		_spiderElement.spiderListener = null;
		_view.UnlinkCellElementView(this, _element);
		PlayAnim("hide");
		ConditionBubble.Create(_view.frontLayer.position, 9);
		SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnHide());
	}

	private IEnumerator OnHide()
	{
		yield return new WaitForSeconds(1f);
		Clear();
	}

	public override void Clear()
	{
		if (_spiderElement != null && _spiderElement.spiderListener == this)
		{
			_spiderElement.spiderListener = null;
		}

		_spiderElement = null;
		Destroy(_baseAnim);
		base.Clear();
	}
}
