/*
 * Sets up and drives the mobile settings window. Load hooks up every button and picks the login or
 * logout button from the current Facebook state. Show refreshes the localized labels and plays
 * staggered entrance animations. The sound and music buttons flip the stored setting, apply it to
 * the audio, then redraw their toggle. Login and logout swap which social button is visible, and
 * closing runs the callback passed to Load.
 */
using System;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Settings window of the mobile build. Like GameroomSettingsWindow it switches sound and music and
/// opens the language, support and rate screens; instead of the like button it has the Facebook
/// login and logout buttons of MobileLevelMenuWindow. options[0] is the Action run once the window
/// has closed.
/// </summary>
public class MobileSettingsWindow : WindowController
{
    [SerializeField] private TMPro.TMP_Text _title;
    [SerializeField] private Button _closeBtn;

    [SerializeField] private Button _soundBtn;
    [SerializeField] private ToggleButton _soundToggleBtn;
    [SerializeField] private Button _musicBtn;
    [SerializeField] private ToggleButton _musicToggleBtn;

    [SerializeField] private Text _id;

    [SerializeField] private Button _languageBtn;
    [SerializeField] private Button _supportBtn;
    [SerializeField] private Button _rateBtn;

    [SerializeField] private Button _socialLoginBtn;
    [SerializeField] private Button _socialLogoutBtn;

    private Action _onCloseCallback;

    public override void Load(params object[] options)
    {
        base.Load(options);

        // The cast throws if options[0] is not an Action, and indexing throws if options is empty.
        // A null entry passes and is skipped in OnClose.
        _onCloseCallback = (Action)options[0];

        _closeBtn.onClick.AddListener(Close);
        _soundBtn.onClick.AddListener(SwitchSound);
        _musicBtn.onClick.AddListener(SwitchMusic);
        _languageBtn.onClick.AddListener(() => { WindowsManager.Instance.ShowLanguageWindow(); });
        _supportBtn.onClick.AddListener(TryOpenSupportWebView);
        _rateBtn.onClick.AddListener(() => { RateManager.ShowRateWindow(null); });

        // The login state is read only here; after that, the login and logout handlers keep the
        // visible button in step.
        if (FacebookManager.Instance.IsLoggedIn)
            ActivateSocialLogoutButton();
        else
            ActivateSocialLoginButton();

        // The toggles start from the stored settings, not from the audio's current state.
        _soundToggleBtn.SetState(SettingsManager.IsSoundEnable());
        _musicToggleBtn.SetState(SettingsManager.IsMusicEnable());
    }

    /// <summary>
    /// Texts are set on every Show, so a language picked in the language window shows when this
    /// window comes back.
    /// </summary>
    public override void Show()
    {
        SetTexts();
        base.Show();

        // The delays bring in sound and music first, then support, rate and close, and language
        // last.
        ShowAnimForElement(_soundBtn.gameObject, 0.2f);
        ShowAnimForElement(_musicBtn.gameObject, 0.2f);
        ShowAnimForElement(_supportBtn.gameObject, 0.3f);
        ShowAnimForElement(_rateBtn.gameObject, 0.3f);
        ShowAnimForElement(_languageBtn.gameObject, 0.4f);
        ShowAnimForElement(_closeBtn.gameObject, 0.3f);
    }

    private void SetTexts()
    {
        var locale = Localization.Instance.locale.windows.settings;
        _title.text = locale.title;
        _soundBtn.GetComponentInChildren<Text>().text = locale.sound;
        _musicBtn.GetComponentInChildren<Text>().text = locale.music;
        _languageBtn.GetComponentInChildren<Text>().text = locale.language;
        _supportBtn.GetComponentInChildren<Text>().text = locale.support;
        _rateBtn.GetComponentInChildren<Text>().text = locale.rateUs;
        // Load leaves only one of the two social buttons active; the other's label is set as well.
        _socialLoginBtn.GetComponentInChildren<Text>(true).text = locale.login;
        _socialLogoutBtn.GetComponentInChildren<Text>(true).text = locale.logout;
        // This is rebuilt on every Show along with the localized labels.
        _id.text = "id: " + UserData.Instance.id;
    }

    private void TryOpenSupportWebView()
    {
        // The support page opens only when the connectivity check succeeds; otherwise the
        // no-internet alert is shown.
        DeviceInfo.CheckInternet(PFSupportHelper.OpenSupportWebView, () =>
        {
            WindowsManager.Instance.ShowAlertNoInternetWindow();
        });
    }

    private void SwitchMusic()
    {
        // For example, with music on, this stores false and stops the music, and the toggle below
        // reads the setting back and shows off.
        if (SettingsManager.IsMusicEnable())
        {
            SettingsManager.SetMusic(false);
            AudioManager.Instance.TurnOffMusic();
        }
        else
        {
            SettingsManager.SetMusic(true);
            AudioManager.Instance.TurnOnMusic();
        }

        // The toggle redraws from the stored value after the change, so it always matches what
        // SettingsManager reports.
        _musicToggleBtn.SetState(SettingsManager.IsMusicEnable());
    }

    private void SwitchSound()
    {
        if (SettingsManager.IsSoundEnable())
        {
            SettingsManager.SetSound(false);
            AudioManager.Instance.TurnOffSounds();
        }
        else
        {
            SettingsManager.SetSound(true);
            AudioManager.Instance.TurnOnSounds();
        }

        // As with music, the toggle reflects the setting as re-read after the change.
        _soundToggleBtn.SetState(SettingsManager.IsSoundEnable());
    }

    private void ActivateSocialLoginButton()
    {
        _socialLogoutBtn.gameObject.SetActive(false);
        _socialLoginBtn.gameObject.SetActive(true);
        // Clearing first means repeated activations leave exactly one SocialLogin listener.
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
        // Cleared while the login runs, so repeated taps start no second login.
        _socialLoginBtn.onClick.RemoveAllListeners();
        FacebookManager.Instance.LogInWithReadPermissions(OnSocialLoginSuccess, OnSocialLoginFail);
    }

    private void OnSocialLoginSuccess()
    {
        // On success the logout button replaces the login button. The reward window opens only
        // when login rewards are pending, and the registration event is tagged with this window's
        // name.
        ActivateSocialLogoutButton();

        if (ViralityManager.Instance.HasLoginRewards)
            WindowsManager.Instance.ShowFacebookRewardWindow(null, true);

        FacebookEventManager.LogCompletedRegistrationEvent("MobileSettingsWindow");
    }

    private void OnSocialLoginFail()
    {
        // This restores the listener that SocialLogin removed, so the player can try again.
        _socialLoginBtn.onClick.AddListener(SocialLogin);
    }

    private void SocialLogout()
    {
        FacebookManager.Instance.Logout();
        // The login button comes back right after Logout is called, without waiting for any
        // result.
        ActivateSocialLoginButton();
    }

    protected override void OnClose()
    {
        base.OnClose();

        // A null callback from Load is allowed; closing then just runs the base close.
        if (_onCloseCallback != null)
            _onCloseCallback();
    }
}
