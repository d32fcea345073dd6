/*
 * Modal window shown when data is missing, asking the player to connect. options[0] must be an
 * Action, which runs after the window closes. Pressing OK disables the button and starts a device
 * connectivity check. Success closes the window; failure re-enables the button and swaps in error
 * text behind a bubble animation. Every text is Russian when the system language is Russian and
 * English otherwise.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using Garmerel.Native;
using Garmerel.Native.Crossplatform;

public class CheckInternetWindow : WindowController
{
	[SerializeField]
	private TMPro.TMP_Text _title;

	[SerializeField]
	private Text _description;

	[SerializeField]
	private GameObject _bubble;

	[SerializeField]
	private Button _okBtn;

	[SerializeField]
	private Text _okBtnText;

	private Action _callback;

	public override void Load(object[] options)
	{
		base.Load();
		_callback = (Action)options[0];

		_title.text = TitleText;
		_description.text = DescriptionText;
		_okBtnText.text = BtnText;

		_okBtn.onClick.AddListener(OnOkClick);
		_okBtn.interactable = true;
	}

	private void OnOkClick()
	{
		// A non-interactable button ignores taps, so a second check cannot start while one is
		// pending.
		_okBtn.interactable = false;
		CheckInternet();
	}

	private void CheckInternet()
	{
		// Success is routed to Close, so the stored callback runs only once a connection has been
		// confirmed.
		DeviceInfo.CheckInternet(new Action(Close), new Action(OnInternetFail));
	}

	private void OnInternetFail()
	{
		_okBtn.interactable = true;
		ShowNoInternetText();
	}

	private void ShowNoInternetText()
	{
		// The bubble shrinks to zero over 0.3 s, and the texts switch while it is invisible. It
		// then grows back between 0.3 and 0.6 s.
		Sequence s = DOTween.Sequence();
		s.Insert(0, _bubble.transform.DOScale(Vector3.zero, 0.3f).OnComplete(delegate ()
		{
			_title.text = TitleErrorText;
			_description.text = DescriptionErrorText;
		}));
		s.Insert(0.3f, _bubble.transform.DOScale(Vector3.one, 0.3f));
	}

	public override void Close()
	{
		base.Close();
		if (_callback != null)
		{
			_callback();
		}
	}

	private string DescriptionText
	{
		get
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian:
					return "Подключитесь к интернету, чтобы загрузить недостающие данные!";
			}
			return $"Connect to the internet to download the missing data!";
		}
	}

	private string TitleText
	{
		get
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian:
					return "Нет данных";
			}
			return $"No data";
		}
	}

	private string DescriptionErrorText
	{
		get
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian:
					return "Интернет подключение отсутствует";
			}
			return $"No internet connection";
		}
	}

	private string TitleErrorText
	{
		get
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian:
					return "Неудача";
			}
			return $"Failure";
		}
	}

	private string BtnText
	{
		get
		{
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Russian:
					return "Проверить";
			}
			return $"Verify";
		}
	}
}
