/*
 * Shows a colour shell with a prefab chosen by colour id and level, and plays its shine animation
 * at random intervals. On destruction it hides the sprite, creates a bubble, and clears itself one
 * second later.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public sealed class ColorShellCEV : BaseCellElementView
{
	private ColorShellCED _shellElement;
	private GameObject _anim;

	public override bool IsStatic
	{
		get { return true; }
	}

	public ColorShellCEV()
	{ }

	public override void Load(CellView cellView, BaseCellElementData element)
	{
		base.Load(cellView, element);

		_shellElement = element as ColorShellCED;
		_shellElement.listener = this;

		AddIdleAnim();
	}

	private void AddIdleAnim()
	{
		// The path combines colour id and level; for example, id 2 at level 1 loads
		// "Level/color_shell_c2_l1".
		GameObject prefab = Resources.Load<GameObject>("Level/color_shell_c" + _shellElement.color.id + "_l" + _shellElement.level);
		_anim = Object.Instantiate(prefab, _view.backLayer);
		_anim.transform.localPosition = Vector3.zero;

		SingletonBehavior<MainBehavior>.Instance.StartCoroutine(ShowBlick());
	}

	private IEnumerator ShowBlick()
	{
		// Each run waits 5 to 10 s, shines once and starts the next run; the chain stops once
		// _anim is null.
		yield return new WaitForSeconds(Random.Range(5f, 10f));

		if (_anim == null)
		{
			yield break;
		}

		_anim.transform.Find("shine").GetComponent<Animator>().Play("shine");
		SingletonBehavior<MainBehavior>.Instance.StartCoroutine(ShowBlick());
	}

	public override void Clear()
	{
		_view = null;
		_shellElement = null;
		Object.Destroy(_anim);
		base.Clear();
	}

	public override void OnElementSpecificDataChanged()
	{
		Object.Destroy(_anim);
		// The element's data changed, so the prefab is destroyed and reloaded to match the new
		// colour or level.
		AddIdleAnim();
	}

	public override void OnDestroyed()
	{
		SingletonBehavior<MainBehavior>.Instance.StartCoroutine(OnBoom());
		// Leaves the cell's tracking at once, without Clear, while OnBoom keeps the object for one
		// more second.
		_view.UnlinkCellElementView(this, _element);
		_anim.GetComponent<SpriteRenderer>().enabled = false;
	}

	private IEnumerator OnBoom()
	{
		ConditionBubble.Create(_view.frontLayer.position, 3, -1);
		
		yield return new WaitForSeconds(1.0f);
		Clear();
	}
}
