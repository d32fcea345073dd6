/*
 * Drives the settings popup. Load wires every button once and stores the close callback, and
 * Reload writes the localized texts, the language icon and the user id. Show calls Reload again,
 * resets the buttons to transparent and double size, and plays one DOTween sequence that fades and
 * bounces them in staggered groups. The sound and music toggles flip the stored setting in
 * SettingsManager, tell AudioManager, and then redraw the toggle from the stored value. Closing
 * runs the callback given in Load.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Garmerel.Native.Crossplatform;

public class GameroomSettingsWindow : WindowController
{
    [SerializeField] private TMPro.TMP_Text _title;
    [SerializeField] private Button _closeBtn;

    //Sound
    [SerializeField] private Button _soundBtn;
    /// <summary>
    /// Clicks on the toggle's own Button and on _soundBtn both go to SwitchSound, so either one
    /// flips the setting.
    /// </summary>
    [SerializeField] private ToggleButton _soundToggleBtn;

    //Music
    [SerializeField] private Button _musicBtn;
    [SerializeField] private ToggleButton _musicToggleBtn;


    //Version
    [SerializeField] private Text _version;
    [SerializeField] private Text _id;

    //Langauge
    [SerializeField] private Button _languageBtn;

    [SerializeField] private Button _fbBtn;
    [SerializeField] private Button _supportBtn;

    [SerializeField] private Button _rateBtn;

    /// <summary>
    /// Indexed by GetLanguageIcon as ru=0, en=1, de=2, fr=3, it=4, so the array needs at least five
    /// sprites.
    /// </summary>
    [SerializeField] private Sprite[] _languageIcons;

    [SerializeField] private Button _likeButton;

    /// <summary>
    /// Set from options[0] in Load and invoked after base.OnClose; it may be null.
    /// </summary>
    private Action _onCloseCallback;

    public override void Load(object[] options)
    {
        base.Load();


        // Texts are filled before the listeners are added; Show repeats this so they follow a
        // language change made since Load.
        Reload();

        // The cast requires options[0] to be an Action or null; any other type throws.
        _onCloseCallback = (Action)options[0];


        _title.text = Localization.Instance.locale.windows.settings.title;
        _closeBtn.onClick.AddListener(Close);
        _likeButton.onClick.AddListener(OnLikeBtnClick);
        _musicBtn.onClick.AddListener(SwitchMusic);
        // The toggle and its label button share one handler, so a click on either toggles music
        // exactly once.
        _musicToggleBtn.GetComponent<Button>().onClick.AddListener(SwitchMusic);
        _soundBtn.onClick.AddListener(SwitchSound);
        _soundToggleBtn.GetComponent<Button>().onClick.AddListener(SwitchSound);


        _languageBtn.onClick.AddListener(() => { WindowsManager.Instance.ShowLanguageWindow(); });
        _supportBtn.onClick.AddListener(TryOpenSupportWebWiew);
        _rateBtn.onClick.AddListener(OpenRateWindow);

        // Syncs both toggles with the stored settings so the first frame shows the real state.
        ValidateSoundButtonState();
        ValidateMusicButtonState();
    }

    private void ValidateSoundButtonState()
    {
        _soundToggleBtn.SetState(SettingsManager.IsSoundEnable());
    }

    private void ValidateMusicButtonState()
    {
        _musicToggleBtn.SetState(SettingsManager.IsMusicEnable());
    }

    /// <summary>
    /// Passes the support web view opener and a no-internet alert to DeviceInfo.CheckInternet,
    /// which decides which of the two runs.
    /// </summary>
    public void TryOpenSupportWebWiew()
    {
        Action action = null;
        action = () =>
        {
            WindowsManager.Instance.ShowAlertWindow(Localization.Instance.locale.alerts.noInternet.title,
                Localization.Instance.locale.alerts.noInternet.description, null);
        };
        DeviceInfo.CheckInternet(PFSupportHelper.OpenSupportWebView, action);
    }

    private void OpenRateWindow()
    {
        if (_rateBtn == null)
        {
            return;
        }

        // Passes null as the argument to RateManager.ShowRateWindow.
        RateManager.ShowRateWindow(null);
    }

    /// <summary>
    /// Pulls every label from the current locale, so calling it again after a language switch
    /// relabels the window in place.
    /// </summary>
    private void Reload()
    {
        _title.text = Localization.Instance.locale.windows.settings.title;
        _languageBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.settings.language;
        _supportBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.settings.support;
        _rateBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.settings.rateUs;
        _soundBtn.transform.GetComponentInChildren<Text>().text =
            Localization.Instance.locale.windows.settings.sound;
        _musicBtn.transform.GetComponentInChildren<Text>().text =
            Localization.Instance.locale.windows.settings.music;
        _likeButton.transform.GetComponentInChildren<Text>().text =
            Localization.Instance.locale.windows.settings.like;
        // Expects a child named "ico" with an Image under the language button; Find returns null
        // without it and the next call throws.
        _languageBtn.transform.Find("ico").GetComponent<Image>().sprite = GetLanguageIcon();
        // Shows the user id with an "id: " prefix.
        _id.text = "id: " + UserData.Instance.id;
    }

    private Sprite GetLanguageIcon()
    {
        // Lower-casing makes codes such as "EN" match the "en" case.
        switch (SettingsManager.GetLanguage().ToLower())
        {
            case "ru":
                return _languageIcons[0];
            case "en":
                return _languageIcons[1];
            case "de":
                return _languageIcons[2];
            case "fr":
                return _languageIcons[3];
            case "it":
                return _languageIcons[4];
        }

        // Any language not listed gets the same icon as "en".
        return _languageIcons[1];
    }

    /// <summary>
    /// Puts every animated element back to alpha 0 and scale 2. DOTween animates from the current
    /// values, so without this a second opening would start fully visible at scale 1 and show no
    /// fade-in.
    /// </summary>
    private void InitAnimation()
    {
        _soundBtn.transform.GetComponent<CanvasGroup>().alpha = 0;
        _musicBtn.transform.GetComponent<CanvasGroup>().alpha = 0;
        _supportBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _rateBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _languageBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _closeBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _likeButton.transform.parent.GetComponent<CanvasGroup>().alpha = 0;

        _soundBtn.transform.localScale = new Vector3(2f, 2f, 2f);
        _musicBtn.transform.localScale = new Vector3(2f, 2f, 2f);
        _supportBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _rateBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _languageBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _closeBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _likeButton.transform.parent.localScale = new Vector3(2f, 2f, 2f);
    }

    /// <summary>
    /// The order matters: Reload fills the content, InitAnimation sets the start pose, base.Show
    /// runs, and the sequence then animates from that pose.
    /// </summary>
    public override void Show()
    {
        Debug.Log("Settings window open");
        Reload();

        InitAnimation();

        base.Show();
        var seq = DOTween.Sequence();

        // This is the start time in seconds for the first group. It moves by +0.1, +0.1, then -0.1
        // to stagger the later groups.
        var elementsVisibilityDuration = 0.2f;
        // Each element fades in over 0.2 s while it shrinks from 2 to 0.9, grows to 1.05 at +0.2,
        // drops to 0.95 at +0.35, and settles at 1 at +0.5. It ends 0.6 s after its start.
        seq.Insert(elementsVisibilityDuration,
            _soundBtn.transform.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration, _soundBtn.transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
            .SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.2f, _soundBtn.transform
            .DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.35f, _soundBtn.transform
            .DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.5f, _soundBtn.transform.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutBack));


        // Music uses the same start time as sound (0.2 s), so the two animate together and finish
        // at 0.8 s.
        seq.Insert(elementsVisibilityDuration,
            _musicBtn.transform.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration, _musicBtn.transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f)
            .SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.2f, _musicBtn.transform
            .DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.35f, _musicBtn.transform
            .DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.5f, _musicBtn.transform.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutBack));

        // Support starts at 0.3 s and finishes at 0.9 s.
        elementsVisibilityDuration += 0.1f;
        seq.Insert(elementsVisibilityDuration, _supportBtn.transform.parent.GetComponent<CanvasGroup>()
            .DOFade(1, 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration, _supportBtn.transform.parent
            .DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.2f, _supportBtn.transform.parent
            .DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.35f, _supportBtn.transform.parent
            .DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.5f, _supportBtn.transform.parent.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutBack));

        // Language starts at 0.4 s, the latest group, and finishes at 1.0 s, which is when the
        // whole sequence ends.
        elementsVisibilityDuration += 0.1f;
        seq.Insert(elementsVisibilityDuration,
            _languageBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration, _languageBtn.transform.parent
            .DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.2f, _languageBtn.transform.parent
            .DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.35f, _languageBtn.transform.parent
            .DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.5f, _languageBtn.transform.parent.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutBack));

        // Stepping back 0.1 puts close, rate and like together at 0.3 s, alongside support.
        elementsVisibilityDuration += -0.1f;
        seq.Insert(elementsVisibilityDuration, _closeBtn.transform.parent.GetComponent<CanvasGroup>()
            .DOFade(1, 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration, _closeBtn.transform.parent
            .DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.2f, _closeBtn.transform.parent
            .DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.35f, _closeBtn.transform.parent
            .DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.5f, _closeBtn.transform.parent.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutBack));

        seq.Insert(elementsVisibilityDuration, _rateBtn.transform.parent.GetComponent<CanvasGroup>()
            .DOFade(1, 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration, _rateBtn.transform.parent
            .DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.2f, _rateBtn.transform.parent
            .DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.35f, _rateBtn.transform.parent
            .DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.5f, _rateBtn.transform.parent.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutBack));

        seq.Insert(elementsVisibilityDuration, _likeButton.transform.parent.GetComponent<CanvasGroup>()
            .DOFade(1, 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration, _likeButton.transform.parent
            .DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.2f, _likeButton.transform.parent
            .DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.35f, _likeButton.transform.parent
            .DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.OutBack));
        seq.Insert(elementsVisibilityDuration + 0.5f, _likeButton.transform.parent.DOScale(Vector3.one, 0.1f)
            .SetEase(Ease.OutBack));
    }

    /// <summary>
    /// Reads the stored music flag, writes its opposite, switches AudioManager to match, and then
    /// redraws the toggle from the stored value so the icon and the setting cannot drift apart.
    /// </summary>
    private void SwitchMusic()
    {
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

        ValidateMusicButtonState();
    }

    /// <summary>
    /// Works the same way as SwitchMusic, but for the sound effects flag and AudioManager's sound
    /// calls.
    /// </summary>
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

        ValidateSoundButtonState();
    }

    /// <summary>
    /// The base close logic runs first; the caller's callback comes afterwards.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();
        _onCloseCallback?.Invoke();
    }

    /// <summary>
    /// Opens the game's social page through Application.OpenURL.
    /// </summary>
    public void OnLikeBtnClick()
    {
        Application.OpenURL("https://www.facebook.com/gardenpetsgame");
    }
}
