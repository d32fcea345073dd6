/*
 * Lets the player pick one of six interface languages. Load binds each button to ChangeLanguage
 * with its Localization.Languages name and fills labels from the current locale; Show resets each
 * button's parent to invisible and double size, then pops them in one after another. Choosing a
 * language hides the window, applies the setting behind a loader, reloads the library, then closes
 * all windows and re-shows the location and event UI.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class LanguageWindow : WindowController {
    [SerializeField]
    private TMPro.TMP_Text _title;

    [SerializeField]
    private Button _closeBtn;

    [Header("Languages")]
    [SerializeField]
    private Button _russian;

    [SerializeField]
    private Button _english;

    [SerializeField]
    private Button _german;

    [SerializeField]
    private Button _french;

    [SerializeField]
    private Button _italian;

    [SerializeField]
    private Button _spanish;

    public override void Load(object[] options) {
        base.Load();

        // The language is passed as the enum's name, so Languages.En becomes "En", which is what
        // SettingsManager.SetLanguage receives.
        _russian.onClick.AddListener(() => ChangeLanguage(Localization.Languages.Ru.ToString()));
        _english.onClick.AddListener(() => ChangeLanguage(Localization.Languages.En.ToString()));
        _german.onClick.AddListener(() => ChangeLanguage(Localization.Languages.De.ToString()));
        _french.onClick.AddListener(() => ChangeLanguage(Localization.Languages.Fr.ToString()));
        _italian.onClick.AddListener(() => ChangeLanguage(Localization.Languages.It.ToString()));
        _spanish.onClick.AddListener(() => ChangeLanguage(Localization.Languages.Es.ToString()));

        _closeBtn.onClick.AddListener(Close);

        _title.text = Localization.Instance.locale.windows.language.title;
        _russian.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.language.ru;
        _english.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.language.en;
        _german.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.language.de;
        _french.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.language.fr;
        _italian.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.language.it;
        _spanish.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.language.es;
    }

    /// <summary>
    /// The tweens act on each button's parent, which must carry a CanvasGroup; without one
    /// GetComponent returns null and the alpha assignment throws.
    /// </summary>
    private void InitAnimation() {
        _russian.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _english.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _german.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _french.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _italian.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _spanish.transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        _closeBtn.transform.parent.GetComponent<CanvasGroup>().alpha = 0;

        _russian.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _english.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _german.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _french.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _italian.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _spanish.transform.parent.localScale = new Vector3(2f, 2f, 2f);
        _closeBtn.transform.parent.localScale = new Vector3(2f, 2f, 2f);
    }

    public override void Show() {
        // InitAnimation runs before base.Show so the buttons are already hidden and enlarged when
        // the window appears.
        InitAnimation();
        base.Show();

        var seq = DOTween.Sequence();
        // Start times step by 0.1s: Russian at 0.2s, English at 0.3s, through the close button at
        // 0.8s.
        var dt = 0.2f;

        ShowAnimBtn(seq, dt, _russian);
        dt += 0.1f;
        ShowAnimBtn(seq, dt, _english);
        dt += 0.1f;
        ShowAnimBtn(seq, dt, _german);
        dt += 0.1f;
        ShowAnimBtn(seq, dt, _french);
        dt += 0.1f;
        ShowAnimBtn(seq, dt, _italian);
        dt += 0.1f;
        ShowAnimBtn(seq, dt, _spanish);
        dt += 0.1f;
        ShowAnimBtn(seq, dt, _closeBtn);
    }

    /// <summary>
    /// Fades in over 0.2s while shrinking from 2 to 0.9, then bounces to 1.05 and 0.95 and settles
    /// at 1; steps start at dt, dt+0.2, dt+0.35 and dt+0.5, so each button takes 0.6s.
    /// </summary>
    private void ShowAnimBtn(Sequence seq, float dt, Button btn) {
        seq.Insert(dt, btn.transform.parent.GetComponent<CanvasGroup>().DOFade(1, 0.2f).SetEase(Ease.Linear));
        seq.Insert(dt, btn.transform.parent.DOScale(new Vector3(0.9f, 0.9f, 0.9f), 0.2f).SetEase(Ease.Linear));

        seq.Insert(dt + 0.2f, btn.transform.parent.DOScale(new Vector3(1.05f, 1.05f, 1.05f), 0.15f).SetEase(Ease.Linear));
        seq.Insert(dt + 0.35f, btn.transform.parent.DOScale(new Vector3(0.95f, 0.95f, 0.95f), 0.15f).SetEase(Ease.Linear));
        seq.Insert(dt + 0.5f, btn.transform.parent.DOScale(Vector3.one, 0.1f).SetEase(Ease.Linear));
    }

    private void ChangeLanguage(string lang) {
        // The window is hidden, not closed, while the loader runs; the loader's callback applies
        // the setting and then reloads the library.
        Hide();

        SceneLoader.ShowLoader(() => {
            SettingsManager.SetLanguage(lang);
            UpdateLibrary();
        }, false);
    }

    /// <summary>
    /// Only after LoadLanguage reports completion is the loader hidden, and only in HideLoader's
    /// callback are all windows closed and any LocationUI or EventUI present shown again.
    /// </summary>
    private void UpdateLibrary() {
        SingletonBehavior<LibraryManager>.Instance.LoadLanguage(
            () => {
                SceneLoader.HideLoader(() => {
                    WindowsManager.Instance.CloseAll(true);

                    var locationUi = FindObjectOfType<LocationUI>();
                    if (locationUi != null) {
                        locationUi.ShowUI();
                    }

                    var eventUi = FindObjectOfType<EventUI>();
                    if (eventUi != null) {
                        eventUi.ShowUI();
                    }
                });
            });
        
    }

    private void ShowNoInternetAlert() {
        WindowsManager.Instance.ShowAlertNoInternetWindow(null);
    }
}
