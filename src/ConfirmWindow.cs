/*
 * Yes/no dialog: options supply the title, the description and an Action<bool> callback. Each
 * button first closes the window, then reports true for OK or false for Cancel; the call is
 * skipped when the callback is null. Show resets the title and both button groups to transparent
 * at double size. It then animates them in with a fade and a scale sequence that squashes,
 * overshoots and settles.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ConfirmWindow : WindowController
{
	[SerializeField]
	private TMP_Text _title;

	[SerializeField]
	private Text _description;

	[SerializeField]
	private Button _okBtn;

	[SerializeField]
	private Button _cancelBtn;

	public override void Load(object[] options)
	{
		base.Load();

		_title.text = (string)options[0];
		_description.text = (string)options[1];
		Action<bool> callback = (Action<bool>)options[2];

		_okBtn.onClick.AddListener(() =>
		{
			Close();
			if (callback != null)
			{
				callback(true);
			}
		});
		
		_cancelBtn.onClick.AddListener(() =>
		{
			Close();
			if (callback != null)
			{
				callback(false);
			}	
		});
	}

	private void InitAnimation()
	{
		_title.alpha = 0f;
		_title.transform.localScale = new Vector3(2f, 2f, 2f);

		// Each button's parent must carry a CanvasGroup. The fade and scale act on the parent, so
		// the button and its siblings appear together.
		_okBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
		_okBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);

		_cancelBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
		_cancelBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
	}

	public override void Show()
	{
		// InitAnimation runs before base.Show, so the elements are already hidden when the window
		// becomes visible.
		InitAnimation();
		base.Show();

		Sequence s = DOTween.Sequence();

		// Timeline for the title and OK button: fade in while shrinking from 2 to 0.9 between 0.2
		// and 0.4 s, grow to 1.05 by 0.55 s, drop to 0.95 by 0.7 s, and settle at 1 by 0.8 s.
		float startTime = 0.2f;

		s.Insert(startTime, _title.DOFade(1f, 0.2f).SetEase(Ease.Linear));
		s.Insert(startTime, _title.transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.2f, _title.transform.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.35f, _title.transform.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.5f, _title.transform.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear));
		
		s.Insert(startTime, _okBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f).SetEase(Ease.Linear));
		s.Insert(startTime, _okBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.2f, _okBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.35f, _okBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.5f, _okBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear));

		// The Cancel button runs the same steps 0.1 s later and finishes at 0.9 s.
		startTime += 0.1f;

		s.Insert(startTime, _cancelBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f).SetEase(Ease.Linear));
		s.Insert(startTime, _cancelBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.2f, _cancelBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.35f, _cancelBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear));
		s.Insert(startTime + 0.5f, _cancelBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear));
	}
}
