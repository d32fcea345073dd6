/*
 * Pause menu for a level, with resume, exit, sound and music controls. Load takes an Action<bool>
 * callback, wires the buttons, and sets the toggle visuals from SettingsManager. Show resets the
 * four button groups to transparent and double scale, then plays a staggered pop-in. OnClose
 * passes the callback the flag that the last pressed button set.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameroomLevelMenuWindow : WindowController
{
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Button _resumeBtn;
    [SerializeField] private Button _exitBtn;
    [SerializeField] private Button _soundBtn;
    [SerializeField] private Button _soundBgBtn;
    [SerializeField] private Button _musicBtn;
    [SerializeField] private Button _musicBgBtn;
    
    
    /// <summary>
    /// Called once from OnClose with _isExit.
    /// </summary>
    private Action<bool>    _callback;
    /// <summary>
    /// The resume button sets this to true and the exit button sets it to false; it stays at its
    /// default false if the window closes another way.
    /// </summary>
    private bool            _isExit;

    public override void Load(object[] options)
    {
        base.Load(options);
        // options[0] must be an Action<bool>, and OnClose calls it without a null check.
        _callback = (Action<bool>) options[0];
        _resumeBtn.onClick.AddListener(()=>{_isExit = true;Close();});
        _exitBtn.onClick.AddListener(()=>{_isExit = false; Close();});

        SetSoundButtonState();
        _soundBtn.onClick.AddListener(SwitchSound);
        // The background area plays the click animation and invokes the real button's onClick, so
        // SwitchSound runs from one place.
        _soundBgBtn.onClick.AddListener(()=> { _soundBtn.animator.Play("Click"); _soundBtn.onClick.Invoke();});
        _soundBtn.GetComponent<ToggleButton>().SetState(SettingsManager.IsSoundEnable());
        SetMusicButtonState();
        _musicBtn.onClick.AddListener(SwitchMusic);
        // Same forwarding for music, so SwitchMusic runs once per tap on either area.
        _musicBgBtn.onClick.AddListener(()=> { _musicBtn.animator.Play("Click"); _musicBtn.onClick.Invoke();});
        _musicBtn.GetComponent<ToggleButton>().SetState(SettingsManager.IsMusicEnable());

        _title.text = Localization.Instance.locale.windows.settings.title;
        // The label is the first Text found under the button's parent.
        _soundBtn.transform.parent.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.settings.sound;
        _musicBtn.transform.parent.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.settings.music;
        
    }

    /// <summary>
    /// Sets the starting state for Show's tween; Show calls it before base.Show so the groups do
    /// not appear at full size first.
    /// </summary>
    private void InitAnimation()
    {
        _soundBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
        _musicBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
        _resumeBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;
        _exitBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0f;

        _soundBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _musicBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _resumeBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _exitBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
    }
    
    public override void Show()
    {
        InitAnimation();
        base.Show();

        // Each group fades in over 0.2 s while shrinking from 2 to 0.9. It then reaches 1.05 at
        // +0.2 s, 0.95 at +0.35 s, and settles at 1 at +0.5 s, ending 0.6 s after its start.
        var seq = DOTween.Sequence();

        // Sound and music start at 0.2 s, resume at 0.25 s, and exit at 0.35 s.
        var delay = 0.2f;
        seq.Insert(delay, (_soundBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)).SetEase(Ease.Linear));
        seq.Insert(delay, (_soundBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.2f, (_soundBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.35f, (_soundBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.5f, (_soundBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear)));
        
        seq.Insert(delay, (_musicBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)).SetEase(Ease.Linear));
        seq.Insert(delay, (_musicBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.2f, (_musicBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.35f, (_musicBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.5f, (_musicBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear)));

        delay+=0.05f;
        seq.Insert(delay, (_resumeBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)).SetEase(Ease.Linear));
        seq.Insert(delay, (_resumeBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.2f, (_resumeBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.35f, (_resumeBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.5f, (_resumeBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear)));
        
        delay+=0.1f;
        seq.Insert(delay, (_exitBtn.transform.parent.GetComponent<CanvasGroup>().DOFade(1f, 0.2f)).SetEase(Ease.Linear));
        seq.Insert(delay, (_exitBtn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.2f, (_exitBtn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.35f, (_exitBtn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear)));
        seq.Insert(delay + 0.5f, (_exitBtn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear)));
    }
    
    /// <summary>
    /// Flips the saved setting, the toggle visual and the audio in the same order for both
    /// directions.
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
    /// Syncs the music toggle visual with the saved setting when the window loads.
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
    
    
    
    /// <summary>
    /// Same sync for the sound toggle.
    /// </summary>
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

    protected override void OnClose()
    {
        base.OnClose();
        // Reports which button closed the menu: true after resume, false after exit.
        _callback(_isExit);
    }
}
