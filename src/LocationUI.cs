using System;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD of the garden and house ("LocationUI" scene). Its parts slide in and out with DOTween:
/// the money panels, lives and settings at the top, the play, quest and pets buttons at the bottom,
/// the daily bonus, news, achievements, events and ads buttons on the left and the offer buttons on the
/// right. Its buttons open the windows of the location. HideUI and ShowUI are idempotent, and every
/// call reports its end through OnHideAnimDone or OnShowAnimDone.
/// </summary>
public class LocationUI : MonoBehaviour, ICanShowMoneyPanel
{
    public enum LocationState
    {
        Normal,
        ChangeDecor
    }

    /// <summary>
    /// The paw a won level brought: it waits in the HUD until the quest hint takes it.
    /// </summary>
    public static GameObject bigPaw;

    /// <summary>
    /// True while a quest reward is handed out (between the quest window's drop and its close).
    /// </summary>
    public static bool questRewardsInProcess;

    private static int _lastPawCount = -1;

    private const float SHOW_TIME = 0.5f;
    private const float HIDE_TIME = 0.3f;
    private const float ANIM_DONE_TIME = 0.9f;

    private const float MONEY_SHOWN_Y = -73f;
    private const float MONEY_HIDDEN_Y = 120f;
    private const float TOP_LEFT_SHOWN_X = 105f;
    private const float TOP_LEFT_HIDDEN_X = -130f;
    private const float SETTINGS_SHOWN_X = -74f;
    private const float SETTINGS_HIDDEN_X = 100f;
    private const float BOTTOM_SHOWN_Y = 110f;
    private const float BOTTOM_HIDDEN_Y = -250f;
    private const float LEFT_SHOWN_X = 90f;
    private const float LEFT_HIDDEN_X = -150f;
    private const float RIGHT_SHOWN_X = -115f;
    private const float RIGHT_HIDDEN_X = 220f;

    #region Header objects

    [SerializeField] private Canvas _canvas;

    [Header("Top")]
    [SerializeField] private RectTransform _hardMoneyPanel;
    [SerializeField] private Button _addHardMoneyButton;
    [SerializeField] private RectTransform _softMoneyPanel;
    [SerializeField] private Button _addSoftMoneyButton;
    [SerializeField] private RectTransform _livesPanel;
    [SerializeField] private TMP_Text _livesCount;
    [SerializeField] private TMP_Text _livesTimer;
    [SerializeField] private Button _addLivesButton;
    [SerializeField] private Button _settingsButton;

    [Header("Bottom")]
    [SerializeField] private Button _playButton;
    [SerializeField] private Button _questButton;
    [SerializeField] private Button _petsButton;
    [SerializeField] private Button _changeLocationButton;
    [SerializeField] private TMP_Text _changeLocationText;

    [Header("Left")]
    [SerializeField] private Button _dailyBonusButton;
    [SerializeField] private TMP_Text _dailyBonusTimer;
    [SerializeField] private GameObject _dailyBonusReady;
    [SerializeField] private Button _newsButton;
    [SerializeField] private Button _achievementsButton;
    [SerializeField] private Button _adsButton;
    [SerializeField] private Button _renameButton;
    [SerializeField] private Button _eventButton;

    [Header("Offers")]
    [SerializeField] private Button _birdSpecialOfferButton;
    [SerializeField] private OfferTimer _birdSpecialOfferTimer;
    [SerializeField] private OfferTimer _specialOfferTimer;
    [SerializeField] private Button _halloweenButton;
    [SerializeField] private OfferTimer _halloweenTimer;
    [SerializeField] private Button _moneyBoxOfferButton;

    [Header("Windows")]
    [SerializeField] private Transform _dailyBonusWindow;
    [SerializeField] private Transform _newsWindow;
    [SerializeField] private Transform _renameWindow;
    [SerializeField] private GameObject _bigPawPrefab;
    [SerializeField] private QuestHint _questHint;

    #endregion

    public event Action OnShowAnimDone;
    public event Action OnHideAnimDone;
    public event Action OnGlobalQuestDone;
    public event Action<LocationState> OnLocationStateChanged;

    public bool IsUiVisible { get; private set; }

    private LocationState _currentLocationState = LocationState.Normal;
    public LocationState CurrentLocationState
    {
        get { return _currentLocationState; }
        set
        {
            if (_currentLocationState == value)
            {
                return;
            }
            _currentLocationState = value;
            if (OnLocationStateChanged != null)
            {
                OnLocationStateChanged(value);
            }
        }
    }

    private bool _hardMoneyVisible;
    private bool _softMoneyVisible;
    private bool _startAnimDone;
    private int _animId;

    private void Start()
    {
        AddListener(_settingsButton, OnSettingsClick);
        AddListener(_addLivesButton, OnAddLivesClick);
        AddListener(_addHardMoneyButton, OnAddMoneyClick);
        AddListener(_addSoftMoneyButton, OnAddSoftMoneyClick);
        AddListener(_playButton, OnPlayClick);
        AddListener(_questButton, OnQuestClick);
        AddListener(_petsButton, OnPetsClick);
        AddListener(_changeLocationButton, OnChangeLocationClick);
        AddListener(_dailyBonusButton, OnDailyBonusClick);
        AddListener(_newsButton, OnNewsClick);
        AddListener(_achievementsButton, OnAchievementsClick);
        AddListener(_adsButton, OnAdsClick);
        AddListener(_renameButton, OnRenameClick);
        AddListener(_eventButton, OnEventClick);
        AddListener(_birdSpecialOfferButton, OnBirdSpecialOfferClick);
        AddListener(_halloweenButton, OnHalloweenButtonClick);
        AddListener(_moneyBoxOfferButton, OnMoneyBoxOfferClick);
        DecorController.OnLongTapEvent += OnDecorLongTap;

        UserData.Instance.lives.onLivesChange += OnLivesChange;
        OnLivesChange();

        if (_specialOfferTimer != null)
        {
            _specialOfferTimer.Load(UserData.Instance.specialOffer, TryShowFirstPaySpecialOffer);
        }
        if (_birdSpecialOfferTimer != null)
        {
            _birdSpecialOfferTimer.Load(UserData.Instance.firstPaySpecialOffer, HideFirstPayOfferButton);
        }
        if (_halloweenTimer != null)
        {
            _halloweenTimer.Load(UserData.Instance.events.UsualEvent, HideHalloweenButton);
        }

        InitUIAnimation();
        HideChangeLocation();
        UpdateDailyBonusButton();
        ValidateShowAdsButtonActivity();
    }

    private void OnDestroy()
    {
        DecorController.OnLongTapEvent -= OnDecorLongTap;
        if (UserData.Instance != null)
        {
            UserData.Instance.lives.onLivesChange -= OnLivesChange;
        }
    }

    /// <summary>
    /// The loader has closed over the location: the HUD slides in, a paw won in the level waits
    /// for the quest hint, the reminders are brought up to date, and after a won level the quest
    /// hint shows the current quest (it opens the quest window to pay it when the paws cover it).
    /// </summary>
    public void OnLoaderClose()
    {
        CreateBigPaw();
        ShowUI();
        UpdateReminders();
        QuestLibItem quest = UserData.Instance.quest.GetCurrentQuest();
        if (UserData.Instance.needShowQuestComplete && quest != null && _questHint != null)
        {
            // Shown once per won level: a quest the paws do not cover yet no longer holds the decor.
            _questHint.SetCallback(next => UserData.Instance.NeedToShowQuest(false));
            _questHint.Open(quest, false);
        }
    }

    #region Show / Hide

    /// <summary>
    /// Everything slides in; the offer buttons only while their offers run. The first show also
    /// brings the offers.
    /// </summary>
    public void ShowUI()
    {
        if (_canvas != null)
        {
            _canvas.gameObject.SetActive(true);
        }

        Sequence sq = DOTween.Sequence();
        SlideY(sq, 0.15f, _hardMoneyPanel, MONEY_SHOWN_Y, SHOW_TIME, true);
        SlideY(sq, 0.15f, _softMoneyPanel, MONEY_SHOWN_Y, SHOW_TIME, true);
        _hardMoneyVisible = true;
        _softMoneyVisible = true;
        SlideX(sq, 0.4f, _livesPanel, TOP_LEFT_SHOWN_X, SHOW_TIME, true);
        SlideX(sq, 0.4f, Rect(_settingsButton), SETTINGS_SHOWN_X, SHOW_TIME, true);

        SetActive(_playButton, true);
        SlideY(sq, 0.3f, Rect(_playButton), BOTTOM_SHOWN_Y, SHOW_TIME, true);
        SlideY(sq, 0.3f, Rect(_questButton), BOTTOM_SHOWN_Y, SHOW_TIME, true);
        SlideY(sq, 0.3f, Rect(_petsButton), BOTTOM_SHOWN_Y, SHOW_TIME, true);
        // HideUI slides the change location suggestion out with the play button; it comes back while it stands.
        if (_changeLocationButton != null && _changeLocationButton.gameObject.activeSelf)
        {
            SlideY(sq, 0.3f, Rect(_changeLocationButton), BOTTOM_SHOWN_Y, SHOW_TIME, true);
        }

        SlideX(sq, 0.4f, Rect(_dailyBonusButton), LEFT_SHOWN_X, SHOW_TIME, true);
        SlideX(sq, 0.4f, Rect(_newsButton), LEFT_SHOWN_X, SHOW_TIME, true);
        SlideX(sq, 0.4f, Rect(_achievementsButton), LEFT_SHOWN_X, SHOW_TIME, true);
        SlideX(sq, 0.4f, Rect(_eventButton), LEFT_SHOWN_X, SHOW_TIME, true);
        if (_adsButton != null && _adsButton.gameObject.activeSelf)
        {
            SlideX(sq, 0.4f, Rect(_adsButton), LEFT_SHOWN_X, SHOW_TIME, true);
        }

        if (_startAnimDone)
        {
            ShowOfferButtons(sq);
        }

        StartAnim(true);
    }

    /// <summary>
    /// The play button and the quest panel always slide out; each flag sends one more group away:
    /// the money panels, the lives and settings, the left buttons (daily bonus, news, achievements,
    /// events, ads), the pets button, the offer buttons.
    /// </summary>
    public void HideUI(bool hideMoneyPanels = false, bool hideLivesAndSettings = false, bool hideLeftButtons = false, bool hidePetsButton = false, bool hideOfferButtons = false)
    {
        IsUiVisible = false;

        Sequence sq = DOTween.Sequence();
        SlideY(sq, 0f, Rect(_playButton), BOTTOM_HIDDEN_Y, HIDE_TIME, false);
        SlideY(sq, 0f, Rect(_questButton), BOTTOM_HIDDEN_Y, HIDE_TIME, false);
        SlideY(sq, 0f, Rect(_changeLocationButton), BOTTOM_HIDDEN_Y, HIDE_TIME, false);

        if (hideMoneyPanels)
        {
            HideHardMoneyPanel();
            HideSoftMoneyPanel();
        }
        if (hideLivesAndSettings)
        {
            SlideX(sq, 0.1f, _livesPanel, TOP_LEFT_HIDDEN_X, HIDE_TIME, false);
            SlideX(sq, 0.1f, Rect(_settingsButton), SETTINGS_HIDDEN_X, HIDE_TIME, false);
        }
        if (hideLeftButtons)
        {
            SlideX(sq, 0.1f, Rect(_dailyBonusButton), LEFT_HIDDEN_X, HIDE_TIME, false);
            SlideX(sq, 0.1f, Rect(_newsButton), LEFT_HIDDEN_X, HIDE_TIME, false);
            SlideX(sq, 0.1f, Rect(_achievementsButton), LEFT_HIDDEN_X, HIDE_TIME, false);
            SlideX(sq, 0.1f, Rect(_eventButton), LEFT_HIDDEN_X, HIDE_TIME, false);
            SlideX(sq, 0.1f, Rect(_adsButton), LEFT_HIDDEN_X, HIDE_TIME, false);
        }
        if (hidePetsButton)
        {
            SlideY(sq, 0f, Rect(_petsButton), BOTTOM_HIDDEN_Y, HIDE_TIME, false);
        }
        if (hideOfferButtons)
        {
            SlideX(sq, 0.2f, Rect(_birdSpecialOfferButton), RIGHT_HIDDEN_X, SHOW_TIME, false);
            SlideX(sq, 0.2f, Rect(_halloweenButton), RIGHT_HIDDEN_X, SHOW_TIME, false);
            SlideX(sq, 0.2f, Rect(_moneyBoxOfferButton), RIGHT_HIDDEN_X, SHOW_TIME, false);
            if (_specialOfferTimer != null)
            {
                _specialOfferTimer.Hide();
            }
        }

        StartAnim(false);
    }

    /// <summary>
    /// The show or hide ends after a fixed time (the longest tween with its delay); a later call
    /// takes over, so only its end is reported as the state.
    /// </summary>
    private void StartAnim(bool show)
    {
        int animId = ++_animId;
        StartCoroutine(AnimDoneEnumerator(animId, show));
    }

    private IEnumerator AnimDoneEnumerator(int animId, bool show)
    {
        yield return new WaitForSeconds(show ? ANIM_DONE_TIME : HIDE_TIME + 0.2f);

        if (show)
        {
            if (animId == _animId)
            {
                IsUiVisible = true;
            }
            if (OnShowAnimDone != null)
            {
                OnShowAnimDone();
            }
            if (!_startAnimDone)
            {
                _startAnimDone = true;
                TryShowOffers();
            }
        }
        else if (OnHideAnimDone != null)
        {
            OnHideAnimDone();
        }
    }

    private void InitUIAnimation()
    {
        SetAnchorY(_hardMoneyPanel, MONEY_HIDDEN_Y);
        SetAnchorY(_softMoneyPanel, MONEY_HIDDEN_Y);
        SetAnchorX(_livesPanel, TOP_LEFT_HIDDEN_X);
        SetAnchorX(Rect(_settingsButton), SETTINGS_HIDDEN_X);
        SetAnchorY(Rect(_playButton), BOTTOM_HIDDEN_Y);
        SetAnchorY(Rect(_questButton), BOTTOM_HIDDEN_Y);
        SetAnchorY(Rect(_petsButton), BOTTOM_HIDDEN_Y);
        SetAnchorX(Rect(_dailyBonusButton), LEFT_HIDDEN_X);
        SetAnchorX(Rect(_newsButton), LEFT_HIDDEN_X);
        SetAnchorX(Rect(_achievementsButton), LEFT_HIDDEN_X);
        SetAnchorX(Rect(_eventButton), LEFT_HIDDEN_X);
        SetAnchorX(Rect(_adsButton), LEFT_HIDDEN_X);
        SetAnchorX(Rect(_birdSpecialOfferButton), RIGHT_HIDDEN_X);
        SetAnchorX(Rect(_halloweenButton), RIGHT_HIDDEN_X);
        SetAnchorX(Rect(_moneyBoxOfferButton), RIGHT_HIDDEN_X);
        SetActive(_birdSpecialOfferButton, false);
        SetActive(_halloweenButton, false);
        SetActive(_moneyBoxOfferButton, false);
    }

    #endregion

    #region Money panels

    /// <summary>
    /// Returns whether the panel was hidden before, so the caller knows to hide it again.
    /// </summary>
    public bool ShowSoftMoneyPanel()
    {
        bool wasHidden = !_softMoneyVisible;
        _softMoneyVisible = true;
        if (_softMoneyPanel != null)
        {
            _softMoneyPanel.SetAsLastSibling();
            _softMoneyPanel.DOAnchorPosY(MONEY_SHOWN_Y, SHOW_TIME).SetEase(Ease.OutBack, 2f);
        }
        return wasHidden;
    }

    /// <summary>
    /// An offset of 0 selects the default place; another value is the panel's y.
    /// </summary>
    public bool ShowHardMoneyPanel(float offset = 0)
    {
        bool wasHidden = !_hardMoneyVisible;
        _hardMoneyVisible = true;
        if (_hardMoneyPanel != null)
        {
            float y = offset != 0 ? offset : MONEY_SHOWN_Y;
            _hardMoneyPanel.SetAsLastSibling();
            _hardMoneyPanel.DOAnchorPosY(y, SHOW_TIME).SetEase(Ease.OutBack, 2f);
        }
        return wasHidden;
    }

    public void HideSoftMoneyPanel()
    {
        _softMoneyVisible = false;
        if (_softMoneyPanel != null)
        {
            _softMoneyPanel.DOAnchorPosY(MONEY_HIDDEN_Y, HIDE_TIME);
        }
    }

    public void HideHardMoneyPanel()
    {
        _hardMoneyVisible = false;
        if (_hardMoneyPanel != null)
        {
            _hardMoneyPanel.DOAnchorPosY(MONEY_HIDDEN_Y, HIDE_TIME);
        }
    }

    #endregion

    #region Buttons and offers

    public void InvokePlayButtonClick()
    {
        if (_playButton != null)
        {
            _playButton.onClick.Invoke();
        }
        else
        {
            OnPlayClick();
        }
    }

    public void HidePlayButton()
    {
        RectTransform play = Rect(_playButton);
        if (play != null)
        {
            play.DOAnchorPosY(BOTTOM_HIDDEN_Y, HIDE_TIME);
        }
    }

    public void TryShowOffers()
    {
        TryShowFirstPaySpecialOffer();
        TryShowSimpleSpecialOffer();
        TryShowHalloweenButton();
        TryShowMoneyBoxOfferButton();
        ValidateShowAdsButtonActivity();
    }

    public void TryShowFirstPaySpecialOffer()
    {
        if (UserData.Instance.firstPaySpecialOffer.IsActive)
        {
            ShowButton(_birdSpecialOfferButton, 0f);
            if (_birdSpecialOfferTimer != null)
            {
                _birdSpecialOfferTimer.Show();
            }
        }
    }

    /// <summary>
    /// After the first pay offer's drop: showBird is true when the drop held no small pet, and then
    /// the bird with its present stays in the location.
    /// </summary>
    public void TryShowBird(bool showBird)
    {
        BirdOffer bird = FindObjectOfType<BirdOffer>();
        if (bird != null)
        {
            bird.SetVisible(showBird);
        }
    }

    private void TryShowSimpleSpecialOffer()
    {
        if (_specialOfferTimer != null && UserData.Instance.specialOffer.IsActive)
        {
            _specialOfferTimer.Show();
        }
    }

    private void TryShowHalloweenButton()
    {
        if (UserData.Instance.events.UsualEvent != null && UserData.Instance.events.UsualEvent.IsSkinEventOfferActive)
        {
            ShowButton(_halloweenButton, 0.5f);
            if (_halloweenTimer != null)
            {
                _halloweenTimer.Show();
            }
        }
    }

    private void TryShowMoneyBoxOfferButton()
    {
        if (UserData.Instance.moneyBoxOffer.IsActive)
        {
            ShowButton(_moneyBoxOfferButton, 1f);
        }
    }

    public void HideFirstPayOfferButton()
    {
        // The simple offer can take its place once the first pay offer is over.
        TryShowSimpleSpecialOffer();
        HideButton(_birdSpecialOfferButton);
    }

    public void HideHalloweenButton()
    {
        HideButton(_halloweenButton);
    }

    public void HideMoneyBoxOfferButton()
    {
        HideButton(_moneyBoxOfferButton);
    }

    /// <summary>
    /// The ads button is there while the player may still watch an ad today.
    /// </summary>
    public void ValidateShowAdsButtonActivity()
    {
        if (_adsButton == null)
        {
            return;
        }
        bool canShow = UserData.Instance.ads.CanShowAds;
        _adsButton.gameObject.SetActive(canShow);
        _adsButton.interactable = canShow;
    }

    /// <summary>
    /// The daily bonus button shows the ready mark, or the time to the next bonus.
    /// </summary>
    public void UpdateDailyBonusButton()
    {
        bool ready = DailyBonusManager.Instance.IsEnabled();
        if (_dailyBonusReady != null)
        {
            _dailyBonusReady.SetActive(ready);
        }
        if (_dailyBonusTimer != null)
        {
            _dailyBonusTimer.gameObject.SetActive(!ready);
            if (!ready)
            {
                _dailyBonusTimer.text = DailyBonusManager.Instance.GetTimeForNextDrop();
            }
        }
    }

    /// <summary>
    /// The last quest of a global quest is done: the door to the next location opens and the HUD
    /// suggests going there.
    /// </summary>
    public void ShowChangeLocationSuggestionText()
    {
        if (_changeLocationButton != null)
        {
            _changeLocationButton.gameObject.SetActive(true);
            RectTransform button = Rect(_changeLocationButton);
            if (button != null)
            {
                button.DOAnchorPosY(BOTTOM_SHOWN_Y, SHOW_TIME).SetEase(Ease.OutBack, 2f);
            }
        }
        if (_changeLocationText != null)
        {
            _changeLocationText.gameObject.SetActive(true);
        }

        if (OnGlobalQuestDone != null)
        {
            OnGlobalQuestDone();
        }
    }

    public void HideChangeLocation()
    {
        if (_changeLocationButton != null)
        {
            _changeLocationButton.gameObject.SetActive(false);
        }
        if (_changeLocationText != null)
        {
            _changeLocationText.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Clicks

    private void OnSettingsClick()
    {
        HideUI(true, true, true, true, true);
        WindowsManager.Instance.ShowSettingsWindow(ShowUIIfAlive);
    }

    private void OnAddLivesClick()
    {
        if (UserData.Instance.lives.IsFull())
        {
            return;
        }
        HideUI(true, true, true, true, true);
        WindowsManager.Instance.GetLivesWindow(ShowUIIfAlive);
    }

    private void OnAddMoneyClick()
    {
        // The money panels stay while the bank or the keys window is open.
        HideUI(false, true, true, true, true);
        WindowsManager.Instance.ShowBankWindow(ShowUIIfAlive, "map", true);
    }

    private void OnAddSoftMoneyClick()
    {
        HideUI(false, true, true, true, true);
        WindowsManager.Instance.ShowKeysWindow(ShowUIIfAlive);
    }

    private void OnPlayClick()
    {
        LevelLibItem level = UserData.Instance.levelProgress.GetCurrentLevel();
        if (level == null)
        {
            return;
        }
        HideUI(true, true, true, true, true);
        WindowsManager.Instance.ShowLevelStartWindow(level.id, ShowUIIfAlive);
    }

    private void OnQuestClick()
    {
        QuestLibItem quest = UserData.Instance.quest.GetCurrentQuest();
        if (quest == null)
        {
            return;
        }
        // With the paws for it, the quest is paid in the window (the reminder on this button says so).
        WindowsManager.Instance.ShowQuestsWindow(quest, UserData.Instance.money.TestCovers(quest.Price), ShowUIIfAlive);
    }

    /// <summary>
    /// A long press on a decor with styles opens its style window; in that mode it picks the decor.
    /// </summary>
    private void OnDecorLongTap(DecorLibItem decor, Transform decorTransform)
    {
        if (decor.decorSelect)
        {
            ChangeDecorModeController.Instance.OnInteract(this, decor.id, decorTransform);
        }
    }

    private void OnPetsClick()
    {
        HideUI(true, true, true, true, true);
        WindowsManager.Instance.ShowPetPanel(ShowUIIfAlive);
    }

    private void OnChangeLocationClick()
    {
        HideChangeLocation();
        HideUI(true, true, true, true, true);
        int locationId = LocationScene.Instance != null && LocationScene.Instance.LocationId == 2 ? 1 : 2;
        SceneLoader.LoadLocationByID(locationId);
    }

    /// <summary>
    /// The daily bonus calendar hides the HUD itself and shows it again on close.
    /// </summary>
    private void OnDailyBonusClick()
    {
        if (_dailyBonusWindow == null)
        {
            return;
        }
        WindowController window = WindowsManager.Instance.Show(_dailyBonusWindow);
        if (window != null)
        {
            window.Open((Action)UpdateDailyBonusButton);
        }
    }

    private void OnNewsClick()
    {
        OpenWindow(_newsWindow);
    }

    private void OnAchievementsClick()
    {
        HideUI(true, true, true, true, true);
        WindowsManager.Instance.ShowAchievementsWindow(ShowUIIfAlive);
    }

    private void OnAdsClick()
    {
        if (!UserData.Instance.ads.CanShowAds)
        {
            ValidateShowAdsButtonActivity();
            return;
        }
        WindowsManager.Instance.ShowAdsWindow();
    }

    private void OnRenameClick()
    {
        OpenWindow(_renameWindow);
    }

    /// <summary>
    /// The events window: the running event, or the time to the next generated one.
    /// </summary>
    private void OnEventClick()
    {
        WindowsManager.Instance.ShowAutoEventWindow();
    }

    private void OnBirdSpecialOfferClick()
    {
        _birdSpecialOfferButton.interactable = false;
        this.Invoke(0.5f, () =>
        {
            WindowsManager.Instance.ShowFirstPaySpecialOfferWindow(null, true, "firstpay");
            if (_birdSpecialOfferButton != null)
            {
                _birdSpecialOfferButton.interactable = true;
            }
        });
    }

    private void OnHalloweenButtonClick()
    {
        _halloweenButton.interactable = false;
        WindowsManager.Instance.ShowEventSkinOfferWindowByExtended(() =>
        {
            if (_halloweenButton != null)
            {
                _halloweenButton.interactable = true;
            }
        }, true, "eventSkin", true);
    }

    private void OnMoneyBoxOfferClick()
    {
        WindowsManager.Instance.ShowMoneyBoxOfferWindow(null, true, "moneybox");
    }

    /// <summary>
    /// Opens a window of this HUD; the HUD comes back when it closes.
    /// </summary>
    private void OpenWindow(Transform prefab)
    {
        if (prefab == null)
        {
            return;
        }
        HideUI(true, true, true, true, true);
        WindowController window = WindowsManager.Instance.Show(prefab);
        if (window == null)
        {
            ShowUI();
            return;
        }
        window.OnCloseDone += closed => ShowUIIfAlive();
        window.Open();
    }

    private void ShowUIIfAlive()
    {
        if (this != null)
        {
            ShowUI();
        }
    }

    #endregion

    #region Reminders and lives

    /// <summary>
    /// Brings every reminder mark of the location up to date.
    /// </summary>
    public static void UpdateReminders()
    {
        foreach (ReminderControllerBase reminder in FindObjectsOfType<ReminderControllerBase>())
        {
            reminder.UpdateReminder();
        }
    }

    /// <summary>
    /// A paw the player won since the last visit flies in through the quest hint.
    /// </summary>
    private void CreateBigPaw()
    {
        int paws = UserData.Instance.money.GetCount(1);
        bool wonPaw = _lastPawCount >= 0 && paws > _lastPawCount;
        _lastPawCount = paws;
        if (!wonPaw || bigPaw != null || _bigPawPrefab == null || _canvas == null)
        {
            return;
        }

        bigPaw = Instantiate(_bigPawPrefab, _canvas.transform);
        bigPaw.transform.localScale = Vector3.zero;
    }

    private void OnLivesChange()
    {
        if (_livesCount != null)
        {
            _livesCount.text = UserData.Instance.lives.GetCount().ToString();
        }
        bool full = UserData.Instance.lives.IsFull();
        SetActive(_addLivesButton, !full);
        if (_livesTimer != null)
        {
            _livesTimer.gameObject.SetActive(!full);
            TimeSpan time = TimeSpan.FromSeconds(UserData.Instance.lives.GetTimeToNextAutoIncrement());
            _livesTimer.text = string.Format("{0:D2}:{1:D2}", (int)time.TotalMinutes, time.Seconds);
        }
    }

    private void Update()
    {
        if (_livesTimer != null && _livesTimer.gameObject.activeSelf && Time.frameCount % 30 == 0)
        {
            OnLivesChange();
        }
    }

    #endregion

    #region Helpers

    private void ShowButton(Button button, float delay)
    {
        if (button == null)
        {
            return;
        }
        button.gameObject.SetActive(true);
        button.interactable = true;
        RectTransform rect = Rect(button);
        if (rect != null)
        {
            rect.DOAnchorPosX(RIGHT_SHOWN_X, SHOW_TIME).SetEase(Ease.OutBack, 2f).SetDelay(delay);
        }
    }

    private void HideButton(Button button)
    {
        if (button == null)
        {
            return;
        }
        button.interactable = false;
        RectTransform rect = Rect(button);
        if (rect == null)
        {
            button.gameObject.SetActive(false);
            return;
        }
        rect.DOKill();
        rect.DOAnchorPosX(RIGHT_HIDDEN_X, SHOW_TIME).OnComplete(() =>
        {
            if (button != null)
            {
                button.gameObject.SetActive(false);
            }
        });
    }

    private void ShowOfferButtons(Sequence sq)
    {
        if (UserData.Instance.firstPaySpecialOffer.IsActive)
        {
            SlideX(sq, 0.2f, Rect(_birdSpecialOfferButton), RIGHT_SHOWN_X, SHOW_TIME, true);
        }
        if (UserData.Instance.events.UsualEvent != null && UserData.Instance.events.UsualEvent.IsSkinEventOfferActive)
        {
            SlideX(sq, 0.2f, Rect(_halloweenButton), RIGHT_SHOWN_X, SHOW_TIME, true);
        }
        if (UserData.Instance.moneyBoxOffer.IsActive)
        {
            SlideX(sq, 0.2f, Rect(_moneyBoxOfferButton), RIGHT_SHOWN_X, SHOW_TIME, true);
        }
        TryShowSimpleSpecialOffer();
    }

    private static void AddListener(Button button, UnityEngine.Events.UnityAction action)
    {
        if (button != null)
        {
            button.onClick.AddListener(action);
        }
    }

    private static RectTransform Rect(Component component)
    {
        return component != null ? component.GetComponent<RectTransform>() : null;
    }

    private static void SetActive(Component component, bool state)
    {
        if (component != null)
        {
            component.gameObject.SetActive(state);
        }
    }

    private static void SlideX(Sequence sq, float at, RectTransform target, float x, float time, bool show)
    {
        if (target == null)
        {
            return;
        }
        target.DOKill();
        Tweener tween = target.DOAnchorPosX(x, time);
        if (show)
        {
            tween.SetEase(Ease.OutBack, 2f);
        }
        sq.Insert(at, tween);
    }

    private static void SlideY(Sequence sq, float at, RectTransform target, float y, float time, bool show)
    {
        if (target == null)
        {
            return;
        }
        target.DOKill();
        Tweener tween = target.DOAnchorPosY(y, time);
        if (show)
        {
            tween.SetEase(Ease.OutBack, 2f);
        }
        sq.Insert(at, tween);
    }

    private static void SetAnchorX(RectTransform target, float x)
    {
        if (target != null)
        {
            target.anchoredPosition = new Vector2(x, target.anchoredPosition.y);
        }
    }

    private static void SetAnchorY(RectTransform target, float y)
    {
        if (target != null)
        {
            target.anchoredPosition = new Vector2(target.anchoredPosition.x, y);
        }
    }

    #endregion
}
