/*
 * Runs the settings-and-pause window shown over a level. Load takes the result callback from
 * options[0], wires every button, and picks which social button to show from the current login
 * state. Show first resets each button group to a hidden, enlarged start state and then plays one
 * staggered DOTween sequence that brings them in. The resume and exit buttons only set _isExit
 * before closing, and OnClose passes that flag to the callback.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MobileLevelMenuWindow : WindowController
{
	[SerializeField]
	private TMP_Text _title;

	[SerializeField]
	private Button _resumeBtn;
	[SerializeField]
	private Button _exitBtn;

	[SerializeField]
	private Button _soundBtn;
	[SerializeField]
	private Button _soundBgBtn;
	[SerializeField]
	private Button _musicBtn;
	[SerializeField]
	private Button _musicBgBtn;

	[SerializeField]
	private Button _socialLoginBtn;
	[SerializeField]
	private Button _socialLogoutBtn;

	/// <summary>
	/// Cast from options[0] in Load and called in OnClose without a null check, so Load must
	/// receive a non-null Action&lt;bool&gt; first.
	/// </summary>
	private Action<bool> _callback;
	/// <summary>
	/// Starts as true, so if the window closes before either command button is pressed, the
	/// callback receives true.
	/// </summary>
	private bool _isExit = true;

	public override void Load(object[] options)
	{
		base.Load(options);
		// An empty options array or a value of another delegate type throws here, before any
		// button is wired.
		_callback = (Action<bool>)options[0];

		// Resume sets true and exit sets false before Close, so the flag is already set when
		// OnClose reads it.
		_resumeBtn.onClick.AddListener(() => { _isExit = true; Close(); });
		_exitBtn.onClick.AddListener(() => { _isExit = false; Close(); });

		SetSoundButtonState();
		_soundBtn.onClick.AddListener(() =>
		{
			// The click animation plays before the toggle, so it runs whether the new state is on
			// or off.
			_soundBtn.animator.Play("Click");
			SwitchSound();
		});
		_soundBtn.GetComponent<ToggleButton>().SetState(SettingsManager.IsSoundEnable());
		SetMusicButtonState();
		_musicBtn.onClick.AddListener(() =>
		{
			_musicBtn.animator.Play("Click");
			SwitchMusic();
		});
		_musicBtn.GetComponent<ToggleButton>().SetState(SettingsManager.IsMusicEnable());

		// Only one of the two social buttons is active at a time, and the active one is bound to
		// the matching action.
		if (FacebookManager.Instance.IsLoggedIn)
		{
			ActivateSocialLogoutButton();
		}
		else
		{
			ActivateSocialLoginButton();
		}

		_title.text = Localization.Instance.locale.windows.settings.title;
		_socialLoginBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.settings.login;
		_socialLogoutBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.settings.logout;
	}

	/// <summary>
	/// Every animated element is a button's parent group, set to alpha 0 and scale 2; these are the
	/// start values the Show sequence tweens from.
	/// </summary>
	private void InitAnimation()
	{
		_soundBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
		_musicBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;

		_resumeBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
		_exitBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;

		_socialLoginBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
		_socialLogoutBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;

		_soundBtn.transform.parent.localScale = new Vector3(2, 2, 2);
		_musicBtn.transform.parent.localScale = new Vector3(2, 2, 2);

		_resumeBtn.transform.parent.localScale = new Vector3(2, 2, 2);
		_exitBtn.transform.parent.localScale = new Vector3(2, 2, 2);

		_socialLoginBtn.transform.parent.localScale = new Vector3(2, 2, 2);
		_socialLogoutBtn.transform.parent.localScale = new Vector3(2, 2, 2);
	}

	public override void Show()
	{
		// Runs before base.Show so the groups already hold their hidden start state when the
		// window becomes visible.
		InitAnimation();
		base.Show();

		// Insert places each tween at an absolute time on the sequence. Every group fades in and
		// shrinks to 0.9 over 0.2s, then goes to 1.05 at +0.2, to 0.95 at +0.35 and settles at 1
		// at +0.5, finishing at +0.6.
		Sequence anim = DOTween.Sequence();

		float t = 0.2f;

		anim.Insert(t, _soundBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t, _soundBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.2f, _soundBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.35f, _soundBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.5f, _soundBtn.transform.parent.DOScale(Vector3.one, 0.1f)
														.SetEase(Ease.OutCubic));

		anim.Insert(t, _musicBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t, _musicBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.2f, _musicBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.35f, _musicBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.5f, _musicBtn.transform.parent.DOScale(Vector3.one, 0.1f)
														.SetEase(Ease.OutCubic));

		// Staggers the groups: sound and music start at 0.2s, both social buttons at 0.25s, and
		// resume at 0.3s.
		t += 0.05f;

		// SOCIAL
		anim.Insert(t, _socialLoginBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t, _socialLoginBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.2f, _socialLoginBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.35f, _socialLoginBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.5f, _socialLoginBtn.transform.parent.DOScale(Vector3.one, 0.1f)
														.SetEase(Ease.OutCubic));

		anim.Insert(t, _socialLogoutBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t, _socialLogoutBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.2f, _socialLogoutBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.35f, _socialLogoutBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.5f, _socialLogoutBtn.transform.parent.DOScale(Vector3.one, 0.1f)
														.SetEase(Ease.OutCubic));

		t += 0.05f;
		// COMMAND
		anim.Insert(t, _resumeBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t, _resumeBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.2f, _resumeBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.35f, _resumeBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.5f, _resumeBtn.transform.parent.DOScale(Vector3.one, 0.1f)
														.SetEase(Ease.OutCubic));

		// Exit gets a wider gap and starts at 0.4s, so the whole sequence ends at 1.0s.
		t += 0.1f;

		anim.Insert(t, _exitBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t, _exitBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.2f, _exitBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.35f, _exitBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f)
														.SetEase(Ease.OutCubic));
		anim.Insert(t + 0.5f, _exitBtn.transform.parent.DOScale(Vector3.one, 0.1f)
														.SetEase(Ease.OutCubic));
	}

	/// <summary>
	/// Reads the stored setting and inverts it, updating the stored value, the toggle visual and
	/// the audio playback together so all three stay in step.
	/// </summary>
	private void SwitchMusic()
	{
		if (SettingsManager.IsMusicEnable())
		{
			SettingsManager.SetMusic(false);
			_musicBtn.GetComponent<ToggleButton>().SetDisabled();
			AudioManager.Instance.TurnOffMusic();
		}
		else
		{
			SettingsManager.SetMusic(true);
			_musicBtn.GetComponent<ToggleButton>().SetEnabled();
			AudioManager.Instance.TurnOnMusic();
		}
	}

	private void SwitchSound()
	{
		if (SettingsManager.IsSoundEnable())
		{
			SettingsManager.SetSound(false);
			_soundBtn.GetComponent<ToggleButton>().SetDisabled();
			AudioManager.Instance.TurnOffSounds();
		}
		else
		{
			SettingsManager.SetSound(true);
			_soundBtn.GetComponent<ToggleButton>().SetEnabled();
			AudioManager.Instance.TurnOnSounds();
		}
	}

	/// <summary>
	/// Syncs only the toggle visual with the stored setting and leaves playback untouched.
	/// </summary>
	private void SetMusicButtonState()
	{
		if (SettingsManager.IsMusicEnable())
		{
			_musicBtn.GetComponent<ToggleButton>().SetEnabled();
		}
		else
		{
			_musicBtn.GetComponent<ToggleButton>().SetDisabled();
		}
	}

	private void SetSoundButtonState()
	{
		if (SettingsManager.IsSoundEnable())
		{
			_soundBtn.GetComponent<ToggleButton>().SetEnabled();
		}
		else
		{
			_soundBtn.GetComponent<ToggleButton>().SetDisabled();
		}
	}

	/// <summary>
	/// Clearing listeners before adding one keeps repeated swaps from stacking handlers, which
	/// would run the action several times per click.
	/// </summary>
	private void ActivateSocialLoginButton()
	{
		_socialLogoutBtn.gameObject.SetActive(false);
		_socialLoginBtn.gameObject.SetActive(true);
		_socialLoginBtn.onClick.RemoveAllListeners();
		_socialLoginBtn.onClick.AddListener(SocialLogin);
	}

	private void ActivateSocialLogoutButton()
	{
		_socialLoginBtn.gameObject.SetActive(false);
		_socialLogoutBtn.gameObject.SetActive(true);
		_socialLogoutBtn.onClick.RemoveAllListeners();
		_socialLogoutBtn.onClick.AddListener(SocialLogout);
	}

	private void SocialLogin()
	{
		// Unbinding while the request is pending makes further taps do nothing. On failure the
		// handler is re-added, and on success the button is hidden by the swap to logout.
		_socialLoginBtn.onClick.RemoveAllListeners();
		FacebookManager.Instance.LogInWithReadPermissions(OnSocialLoginSuccess, OnSocialLoginFail);
	}

	private void OnSocialLoginSuccess()
	{
		ActivateSocialLogoutButton();

		// The reward window opens only when login rewards are available; the swap above happens
		// either way.
		if (ViralityManager.Instance.HasLoginRewards)
		{
			WindowsManager.Instance.ShowFacebookRewardWindow(showRewardWindow: true);
		}

		FacebookEventManager.LogCompletedRegistrationEvent("MobileLevelMenuWindow");
	}

	private void OnSocialLoginFail()
	{
		_socialLoginBtn.onClick.AddListener(SocialLogin);
	}

	private void SocialLogout()
	{
		// Logs out first, then shows the login button rebound to SocialLogin.
		FacebookManager.Instance.Logout();
		ActivateSocialLoginButton();
	}

	protected override void OnClose()
	{
		base.OnClose();

		// Runs after base.OnClose, passing true after resume or by default and false after exit.
		_callback(_isExit);
		Debug.LogFormat("Exit flag value {0}", _isExit);
	}
}
