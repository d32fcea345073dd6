/*
 * Window shown for the first-win event. Load takes a close callback from options[0], wires the
 * close and play buttons, sets localized texts, and starts a timer on FirstWinEvent with Close as
 * its callback. Play starts a game through LocationUI and then closes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FirstWinWindow : WindowController
{
	[SerializeField]
	private TMP_Text _title;
	[SerializeField]
	private TMP_Text _description;
	[SerializeField]
	private Button _closeButton;
	[SerializeField]
	private Button _playButton;
	[SerializeField]
	private OfferTimer _timer;

	private Action _closeCallback;

	public override void Load(params object[] options)
	{
		base.Load(options);

		// options[0] must be an Action or null. Any other type throws on the cast.
		_closeCallback = (Action)options[0];
		_closeButton.onClick.AddListener(Close);
		_playButton.onClick.AddListener(OnPlayClick);

		SetLocales();
		SetTimer();
	}

	private void OnPlayClick()
	{
		LocationUI ui = FindObjectOfType<LocationUI>();
		ui.InvokePlayButtonClick();
		Close();
	}

	private void SetLocales()
	{
		_title.text = Localization.Instance.locale.windows.firstwin.firstwinwindow.title;
		_description.text = Localization.Instance.locale.windows.firstwin.firstwinwindow.description;
		_playButton.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.letsPlay.playBtn;
	}

	private void SetTimer()
	{
		_timer.Load(UserData.Instance.events.FirstWinEvent, Close);
		_timer.Show();
	}

	/// <summary>
	/// Every way of closing, whether the button, play or the timer's callback, runs the stored
	/// callback after base.Close.
	/// </summary>
	public override void Close()
	{
		base.Close();
		if (_closeCallback != null)
		{
			_closeCallback.Invoke();
		}
	}
}
