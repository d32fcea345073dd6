/*
 * Blocking window that stays up until a connectivity check succeeds. Load moves it to local z
 * -2500, stores an Action from options[0], runs a first check at once and locks special input.
 * Success unlocks input and closes, and OnClose then invokes the callback. Failure pulses the
 * bubble and re-enables OK so the player can retry.
 */
using DG.Tweening;
using Garmerel.Native.Crossplatform;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ForceNoInternetWindow : WindowController
{
	[SerializeField]
	private TMP_Text _title;
	[SerializeField]
	private Text _description;
	[SerializeField]
	private GameObject _bubble;
	[SerializeField]
	private Button _okBtn;
    [SerializeField]
    private Text _okBtnText;

	private Action _callback;

    public override void Load(params object[] options)
    {
		base.Load();
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -2500);
		_callback = (Action)options[0];

        _title.text = Localization.Instance.locale.windows.checkInternetSimple.title;
        _description.text = Localization.Instance.locale.windows.checkInternetSimple.description;
        _okBtnText.text = Localization.Instance.locale.windows.checkInternetSimple.btn;

        _okBtn.onClick.AddListener(OnOkClick);

		OnOkClick();

		InputUtility.LockSpecialInput();
    }

	private void OnOkClick()
	{
		// OK stays disabled while a check is pending, so only one check runs at a time.
		_okBtn.interactable = false;
		DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFailed);
	}

	private void OnInternetSuccess()
	{
		InputUtility.UnlockSpecialInput();
		Close();
	}

	private void OnInternetFailed()
	{
		Sequence sq = DOTween.Sequence();
		// The bubble shrinks to zero over 0.3 s, then grows back over the next 0.3 s.
		sq.Insert(0, _bubble.transform.DOScale(Vector3.zero, 0.3f));
		sq.Insert(0.3f, _bubble.transform.DOScale(Vector3.one, 0.3f));
		_okBtn.interactable = true;
	}

	protected override void OnClose()
	{
		base.OnClose();
		if (_callback != null)
		{
			_callback.Invoke();
		}
	}
}
