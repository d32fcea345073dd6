/*
 * Fades a localized tap prompt in after it appears, then fades it out and destroys its GameObject
 * when Close is called.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTapController : MonoBehaviour
{
	public TutorialTapController()
	{
	}

	private void Awake()
	{
		this._group.alpha = 0f;
	}

	private void Start()
	{
		this._text.text = Localization.Instance.locale.tutorial.tapMessage;
		this._group.DOFade(1f, 1f);
	}

	public void Close()
	{
		// The object is destroyed only once the half-second fade-out finishes.
		this._group.DOFade(0f, 0.5f).OnComplete(delegate()
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
	}

	[SerializeField]
	private Text _text;

	[SerializeField]
	private CanvasGroup _group;
}
