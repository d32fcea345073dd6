/*
 * Runs the level screen: Awake subscribes to the back key, builds a LevelData, binds the FieldView
 * to its field, initialises the panels, starts the level and parks the field and panels
 * off-screen. ShowUI, HideUI and ClearViews slide those views in or out through one shared DOTween
 * sequence, and each of them kills the previous sequence before building its own. LoadViews fills
 * the panels from the level and defers layout and progress-panel loading to the end of the frame.
 * Boost clicks reach an instance callback and a static event, and this screen also handles that
 * event by toggling a background overlay and the buttons. At the end of a level, crystals fly from
 * the condition icons to the boost panel's bag and to the money box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuickPool;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelScreen : MonoBehaviour, ICanShowMoneyPanel
{
    /// <summary>
    /// Read by StartLevel to fetch the LevelLibItem and reset to 0 in OnDestroy.
    /// </summary>
    public static int levelId;
    /// <summary>
    /// Passed to _level.SetStartBoost on every StartLevel, replays included; nothing in this class
    /// clears it.
    /// </summary>
    public static List<BoostLibItem> startBoosts;
    protected LevelData _level;
    protected FieldView _fieldView;
    private FieldViewHitArea _fieldViewHitArea;
    private Action<BoostLibItem> _onBoostUsedCallback;
    private Action<BoostLibItem> _onBoostFromPetUsedCallback;
    private Tweener _menuButtonTweener;
    private string _lastHomeButtonPosition;
    /// <summary>
    /// LayoutPanels adds this to the boost panel's Y offset when the panel scale is below 0.95 and
    /// subtracts it otherwise.
    /// </summary>
    private static readonly int BOOST_PANEL_PADDING = 60;

    /// <summary>
    /// Filled by InitAnimation; the negative of its Y is the local Y the field slides to when
    /// shown.
    /// </summary>
    private Vector3 _fieldPosition;
    /// <summary>
    /// These three stay at Vector2.zero until LayoutPanels first captures them, and zero is taken
    /// to mean "not captured yet", so a panel whose real position is zero is captured again on
    /// every layout.
    /// </summary>
    private Vector2 _originalBoostsPosition;
    private Vector2 _originalConditionsPosition;
    private Vector2 _originalTurnsPosition;

    [SerializeField] protected TurnsPanel _turnsPanel;
    [SerializeField] protected ConditionPanel _conditionPanel;
    [SerializeField] protected BoostPanel _boostPanel;
    [SerializeField] protected ProgressPanel _progressPanel;
    [SerializeField] private SuperLevelTurnPanel _superLVLTurnPanel;
    [SerializeField] private MoneyBoxTurnsPanel _moneyBoxTurnPanel;

    [SerializeField] private Button _menuBtn;
    [SerializeField] private Button _hardBtn;

    /// <summary>
    /// Anchored X of the progress panel when shown (plus any right-side iPhone X offset) and when
    /// parked off-screen.
    /// </summary>
    private const float PROGRESS_PANEL_VISIBLE_X = -22f;
    private const float PROGRESS_PANEL_HIDDEN_X = 340f;

    private IphoneXResposition _iphoneXReposition;
    /// <summary>
    /// Set lazily by Instance. The static panel getters check this field directly, so they return
    /// null until Instance has been read once. After destruction Unity's overloaded equality treats
    /// it as null again.
    /// </summary>
    public static LevelScreen _instance;

    public bool IphoneXTest = true;
    public bool TestLandscapeRight = true;
    public bool testtest = true;

    public event Action OnLevelReplay;
    public event Action OnStartAnimDone;
    public event Action OnBoostsAnimDone;
    public bool IsStartAnimDone { get; private set; }
    public bool IsBoostsAnimDone { get; private set; }

    public static event Action<BoostLibItem> OnBoostReadyToUse;
    public static event Action<BoostLibItem> OnBoostFromPetReadyToUse;

    public static LevelScreen Instance
    {
        get
        {
            // Searches the scene on every get for as long as no instance is cached.
            if (_instance == null)
            {
                _instance = (LevelScreen) FindObjectOfType(typeof(LevelScreen));
            }
            return _instance;
        }
    }

    #region Unity methods

    protected virtual void Awake()
    {
        // Unsubscribed in OnDestroy.
        Main.OnDown_BackKey += OnDown_BackKey;
        _iphoneXReposition = new IphoneXResposition();
        Init();
    }

    private void OnDown_BackKey()
    {
        // The back key does nothing while WindowsManager reports an open window, so the exit flow
        // starts only from the bare level screen.
        if(WindowsManager.Instance.GetLasOpened() != null) return;
        LevelRoundFlow.Instance.TryExitLevel();
    }

    /// <summary>
    /// Only on iPhone X devices. It registers the turns panel, the condition panel and each boost
    /// item as left-side objects, and the progress, super-level and money-box panels as right-side
    /// objects. The list is cleared first so reloading never registers twice. It runs from
    /// ProgressPanelLoad after the end of the frame, once _boostPanel.Load has produced its items.
    /// </summary>
    private void AddIphoneXRepositionObjects()
    {
        if (!DevicesOffsetsUtil.IsIphoneX)
        {
            return;
        }
        _iphoneXReposition.ClearAllRepositionObjects();
        _iphoneXReposition.AddToLeftRepositionObjects(_turnsPanel.GetComponent<RectTransform>());
        _iphoneXReposition.AddToLeftRepositionObjects(_conditionPanel.GetComponent<RectTransform>());
        foreach (BoostPanelItem boostPanelItem in _boostPanel.GetBoosts())
        {
            _iphoneXReposition.AddToLeftRepositionObjects(boostPanelItem.GetComponent<RectTransform>());
        }
        _iphoneXReposition.AddToRightRepositionObjects(_progressPanel.GetComponent<RectTransform>());
        _iphoneXReposition.AddToRightRepositionObjects(_superLVLTurnPanel.GetComponent<RectTransform>());
        _iphoneXReposition.AddToRightRepositionObjects(_moneyBoxTurnPanel.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Called from the start-animation completion in ShowUI, so repositioning is enabled only after
    /// the panels have slid in.
    /// </summary>
    private void ActivateIphoneXReposition()
    {
        if (!DevicesOffsetsUtil.IsIphoneX)
        {
            return;
        }
        _iphoneXReposition.ReadyToUse = true;
    }

    public void OnDestroy()
    {
        Main.OnDown_BackKey -= OnDown_BackKey;
        levelId = 0;
        _level = null;
        _iphoneXReposition.Clear();
    }
        
    protected virtual void OnEnable ()
    {
        // Both subscriptions lead to ShowHiderOnBoostActivated, so a boost becoming ready and then
        // being applied toggles the overlay twice.
        LevelScreen.OnBoostReadyToUse += this.ShowHiderOnBoostActivated;
        BoostLogic.OnBoostApplied += this.OnBoostApplied;
    }

    protected virtual void OnDisable ()
    {
        LevelScreen.OnBoostReadyToUse -= this.ShowHiderOnBoostActivated;
        BoostLogic.OnBoostApplied -= this.OnBoostApplied;
    }

    #endregion

    #region Init

    /// <summary>
    /// LevelData must exist before FieldView.Init, which reads its field. Panels are initialised
    /// before StartLevel, and InitAnimation runs afterwards to park everything off-screen. The
    /// conditions-complete handler is attached last and detaches itself on its first call.
    /// </summary>
    public virtual void Init()
    {
        _level = new LevelData();
        _level.Init();

        _fieldView = FindObjectOfType<FieldView>();
        _fieldView.Init(_level.field);

        _fieldViewHitArea = FindObjectOfType<FieldViewHitArea>();

        InitPanels();

        _menuBtn.onClick.AddListener(
            ()=>
            {
                LevelRoundFlow.Instance.TryExitLevel();
            }
            );

        // The first start passes false, so ShowUI is not called here; only the replay branch shows
        // the UI itself.
        StartLevel(false);

        // Later code still checks IsAvailable, so deactivating the object is only visual.
        if(!_progressPanel.IsAvailable)
            _progressPanel.gameObject.SetActive(false);

        InitAnimation(); 

        _level.conditionManager.onMainConditionsComplete += OnMainConditionsComplete;
    }

    private void InitAnimation()
    {
        // Off-screen start positions that ShowUI animates away from.
        _menuBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(70, -75);
        _hardBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(-375,100);
        _turnsPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-250, -50);
        _conditionPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(-180, 40);

        Vector3 scale = _fieldView.transform.localScale;
        // Example: 9 columns at local scale 0.8 give X = 8 * 30 * 0.2 = 48; at scale 1 both X and
        // Y are 0.
        _fieldPosition = new Vector3((_level.field.cellCols.Length - 1) * 30f * (1f - scale.x),
            (_level.field.cellRows.Length - 1) * 30f * (1f - scale.y), 1);

        // ShowUI, ShowField and HideField move only local Y, so the X and Z set here persist.
        _fieldView.transform.localPosition = new Vector3(_fieldPosition.x, 800, 700);

        SetProgressPanelInitialPosition();
    }

    private void SetProgressPanelInitialPosition()
    {
        if (!_progressPanel.IsAvailable) 
            return;

        RectTransform progressRT = _progressPanel.GetComponent<RectTransform>();
        progressRT.anchoredPosition = new Vector2(PROGRESS_PANEL_HIDDEN_X, progressRT.anchoredPosition.y);
    }

    protected void InitPanels()
    {
        _turnsPanel.Init();
        _conditionPanel.Init();
        _boostPanel.Init();

        if (_progressPanel != null && _progressPanel.IsAvailable) 
            _progressPanel.Init();
    }

    #endregion

    /// <summary>
    /// Runs on first start and on replay, and spends a life each time unless the level type is
    /// "super".
    /// </summary>
    public virtual void StartLevel(bool replay)
    {
        _superLVLTurnPanel.UpdateCount();

        // In this class the lock is lifted only by the onDone step of ShowUI(true).
        InputUtility.LockInput(WindowsManager.Instance.GetCurrentCanvas());

        LevelLibItem libItem = LevelLibrary.Instance.GetItem(levelId);

        if (libItem.Type != "super")
        {
            UserData.Instance.lives.ChangeCount (-1);
        }

        UserData.Instance.levelProgress.UpdateFailStreak(false);

        IsStartAnimDone = false;
        IsBoostsAnimDone = false;

        // A loaded, non-usual active event logs an auto-event start with its 1-based order.
        // Otherwise levels of type "event" log an event start and all others log a plain level
        // start.
        if (ActiveEventData.Instance.IsLoaded && !ActiveEventData.Instance.CurrentEvent.IsUsual)
            LogManager.Instance.Table.AddAutoEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.start, ActiveEventData.Instance.CurrentEvent.CurrentEventSave.currentOrder + 1, 0);
        else
        {
            switch (libItem.Type)
            {
                case "event":
                    LogManager.Instance.Table.AddEventLevel(LogTable.ActionLogTable.ActionLogTableStatus.start, 0, 0);
                    break;
                default:
                    LogManager.Instance.Table.AddLevel(LogTable.ActionLogTable.ActionLogTableStatus.start, 0, 0);
                    break;
            }
        }

        // Start boosts are applied and pet boosts cleared on each start, so pet boosts never carry
        // over into a replay.
        _level.SetStartBoost(startBoosts);
        UserData.Instance.boostsFromPets.Clear();

        // The round flow is initialised before the chain flow starts playing from the library
        // item.
        LevelRoundFlow.Instance.Init();
        LevelChainFlow.Instance.PlayFrom(libItem);

        // Only a replay re-inits the progress panel, replays the entry animation and raises
        // OnLevelReplay.
        if (replay)
        {
            if (_progressPanel.IsAvailable)
                _progressPanel.Init();
            ShowUI(true);

            if (OnLevelReplay != null) OnLevelReplay();
        }
    }

    #region Show/Hide

    /// <summary>
    /// Kill(false) stops the old sequence without completing it, so its OnComplete never fires and
    /// a half-run start callback is dropped.
    /// </summary>
    public void ShowUI(bool isStartingLevel = false)
    {
        if (_uiSequence != null)
        {
            _uiSequence.Kill(false);
        }
        _uiSequence = DOTween.Sequence();
        // Target X shrinks with panel scale: at scale 1 it is 170 - 70 = 100, at 0.8 it is 114,
        // plus any left iPhone X offset.
        _uiSequence.Insert(0.5f,_turnsPanel.GetComponent<RectTransform>().DOAnchorPosX(170 - 70*_turnsPanel.GetComponent<RectTransform>().localScale.x + _iphoneXReposition.leftPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2f));
        _uiSequence.Insert(0.5f,_conditionPanel.GetComponent<RectTransform>().DOAnchorPosX(172 + _iphoneXReposition.leftPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2f));

        if (_progressPanel.IsAvailable)
        {
            _progressPanel.SetInteractable(true);
            _uiSequence.Insert(0.5f, _progressPanel.GetComponent<RectTransform>().DOAnchorPosX(PROGRESS_PANEL_VISIBLE_X + _iphoneXReposition.rightPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2f));
        }

        _uiSequence.Insert(0.5f, _menuBtn.GetComponent<RectTransform>().DOAnchorPosX(-74, 0.5f).SetEase(Ease.OutBack, 2f));
        // Starting at 0.1 s and lasting 1 s, the field move ends last in the sequence, and its
        // completion aligns the hit area with the field.
        _uiSequence.Insert(0.1f, _fieldView.transform.DOLocalMoveY(-_fieldPosition.y, 1f).SetEase(Ease.OutBack, 2f).OnComplete(UpdateHitArea));

        _uiSequence.Insert(0, HideHardMoneyPanel());

        // The start work runs only when isStartingLevel is true. "super" levels skip the condition
        // window and run onDone at once; other levels run it when that window finishes.
        _uiSequence.OnComplete(() =>
        {
            if (isStartingLevel)
            {
                Action onDone = () =>
                {
                    IsStartAnimDone = true;
                    ActivateIphoneXReposition();
                    if (OnStartAnimDone != null) OnStartAnimDone();
                    // The order matters: the flag, repositioning and event come first, then
                    // crystal collection, and input is unlocked last.
                    _level.TryToCollectCrystals();
                    InputUtility.UnlockInput(WindowsManager.Instance.GetCurrentCanvas());
                };
                if (_level.LibItem.Type != "super")
                    WindowsManager.Instance.ShowLevelConditionWindow(_level, onDone);
                else
                    onDone();
            }
        });

        // The boost panel keeps its own sequence, so IsBoostsAnimDone is set even when ShowUI is
        // called without isStartingLevel.
        Sequence boostSeq = _boostPanel.ShowUI();
        boostSeq.OnComplete(
            () =>
            {
                IsBoostsAnimDone = true;
                if (OnBoostsAnimDone != null) OnBoostsAnimDone();
            });
    }

    /// <summary>
    /// The super-level counter grows only when the comet arrives.
    /// </summary>
    public void PerformAddTurnsToSuperCounterAnim()
    {
        PerformCometAnimation(_turnsPanel.transform.position,
                                _superLVLTurnPanel.transform.position,
                                () =>{_superLVLTurnPanel.IncrementCountByOne();});
    }

    /// <summary>
    /// Y 100 is the hidden position InitAnimation gives the button; the tween is returned so ShowUI
    /// can insert it at time 0.
    /// </summary>
    public Tweener HideHardMoneyPanel()
    {
        return _hardBtn.GetComponent<RectTransform>().DOAnchorPosY(100, 0.3f).SetEase(Ease.OutBack, 2f);
    }

    public void ShowField()
    {
        _fieldView.transform.DOLocalMoveY(-_fieldPosition.y, 1f).SetEase(Ease.OutBack, 2f).OnComplete(UpdateHitArea);
    }

    /// <summary>
    /// onDone runs after the field reaches Y 800 and the hit area has followed it.
    /// </summary>
    public void HideField(Action onDone)
    {
        _fieldView.transform.DOLocalMoveY(800, 0.5f).OnComplete(
            () =>
            {
                UpdateHitArea();
                if (onDone != null) onDone();
            }
        );
    }

    /// <summary>
    /// exceptBoost is handed to the boost panel; the default -1 is passed through unchanged. The
    /// stored tweener is killed first so repeated calls do not fight over the menu button.
    /// </summary>
    public void ShowButtons(int exceptBoost = -1)
    {
        _boostPanel.ShowUI(exceptBoost);
        if (_menuButtonTweener != null)
            _menuButtonTweener.Kill();
        _menuButtonTweener = _menuBtn.GetComponent<RectTransform>().DOAnchorPosX(-74, 0.5f).SetEase(Ease.OutBack, 2f);
        _menuBtn.interactable = true;
    }

    public void HideButtons(int exceptBoost = -1 )
    {
        _boostPanel.HideUI(exceptBoost);
        if (_menuButtonTweener != null)
            _menuButtonTweener.Kill();
        _menuBtn.GetComponent<RectTransform>().DOAnchorPosX(70, 0.3f);
        _menuBtn.interactable = false;
    }

    private void OnMainConditionsComplete()
    {
        // Unity's overloaded equality makes a destroyed screen compare equal to null, and this
        // handler stays on the condition manager's event until its first call.
        if (this == null)
            return;

        if (_level == null)
            return;

        // Detaching here makes the handler run at most once per Init.
        _level.conditionManager.onMainConditionsComplete -= OnMainConditionsComplete;
        HideProgressPanel(null);
        TryShowSuperLevelTurnPanel();
        TryShowMoneyBoxTurnPanel();
    }

    /// <summary>
    /// Does nothing when the panel already shows the pet for this level. Otherwise the panel slides
    /// out, then re-inits and slides back in from the hide completion.
    /// </summary>
    public void ResetProgressPanel()
    {
        if (!_progressPanel.IsAvailable) 
            return;

        if (_progressPanel.CurrentPet == UserData.Instance.PetForLevel)
            return;

        Action onDone = () =>
        {
            _progressPanel.Init();
            ShowProgressPanel();
        };

        HideProgressPanel(onDone);
    }

    /// <summary>
    /// The panel's active state is set in LoadViews, so this only acts after views are loaded.
    /// </summary>
    private void TryShowSuperLevelTurnPanel()
    {
        if (!_superLVLTurnPanel.gameObject.activeSelf)
            return;

        // Runs as its own tween, independent of the sequence used by ShowUI, HideUI and ClearViews.
        _superLVLTurnPanel.GetComponent<RectTransform>().DOAnchorPosX(-171 + _iphoneXReposition.rightPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2f).SetDelay(0.5f);
    }

    private void TryShowMoneyBoxTurnPanel()
    {
        if (!MoneyBoxOfferActive)
            return;

        // The 2-second delay lets this slide in after the super-level panel, which waits 0.5 s.
        _moneyBoxTurnPanel.GetComponent<RectTransform>().DOAnchorPosX(-200 + _iphoneXReposition.rightPanelsOffsetForShowIphoneX, 0.7f).SetEase(Ease.OutBack, 2f).SetDelay(2);
    }

    /// <summary>
    /// Checks only for null; callers check IsAvailable first.
    /// </summary>
    private void ShowProgressPanel()
    {
        if (_progressPanel != null)
        {
            _progressPanel.GetComponent<RectTransform>().DOAnchorPosX(PROGRESS_PANEL_VISIBLE_X + _iphoneXReposition.rightPanelsOffsetForShowIphoneX, 0.5f).SetEase(Ease.OutBack, 2f);
            _progressPanel.SetInteractable(true);
        }
    }

    /// <summary>
    /// When the panel is missing or unavailable nothing animates and onDone is never invoked, so
    /// ResetProgressPanel relies on its own IsAvailable check.
    /// </summary>
    private void HideProgressPanel(Action onDone)
    {
        if (_progressPanel != null && _progressPanel.IsAvailable)
        {
            _progressPanel.SetInteractable(false);
            _progressPanel.GetComponent<RectTransform>().DOAnchorPosX(PROGRESS_PANEL_HIDDEN_X, 0.5f).OnComplete(() => { if (onDone != null) onDone(); });
        }
    }

    public void MoveFruitToProgressPanel(Vector3 worldPos, int typeOfColor)
    {
        if(_progressPanel != null)
            _progressPanel.CreateConditionFruit(worldPos, typeOfColor);
    }

    #endregion

    public void LoadViews(LevelData level)
    {
        _fieldView.Load(); 
        UpdateHitArea();

        // Read before _conditionPanel.Load so LayoutPanels can compare the height before and after
        // loading.
        float baseConditionBGHeight = _conditionPanel.BackgroundImageHeight;

        _turnsPanel.Load(_level);
        _conditionPanel.Load(_level);

        // The super-level panel is shown while that event is active and the level is not itself
        // "super".
        _superLVLTurnPanel.gameObject.SetActive(UserData.Instance.events.IsSuperLVLEventActive && _level.LibItem.Type != "super");

        // This decides MoneyBoxOfferActive, which reads the panel's activeInHierarchy.
        _moneyBoxTurnPanel.gameObject.SetActive(UserData.Instance.moneyBoxOffer.IsActive && !UserData.Instance.moneyBoxOffer.IsFull);

        StartCoroutine(LayoutPanels(baseConditionBGHeight));

        _boostPanel.Load(_level, _iphoneXReposition);

        StartCoroutine(ProgressPanelLoad());
    }

    /// <summary>
    /// Returns null until Instance has cached the screen.
    /// </summary>
    public static ConditionPanel conditionPanel
    {
        get
        {
            return _instance != null ? Instance._conditionPanel : null;
        }
    }

    public static TurnsPanel turnsPanel
    {
        get
        {
            return _instance != null ? Instance._turnsPanel : null;
        }
    }

    public static BoostPanel boostPanel
    {
        get
        {
            return _instance != null ? Instance._boostPanel : null;
        }
    }

    /// <summary>
    /// Waits for the end of the frame so freshly loaded panel content has its final size before the
    /// panels are measured and moved.
    /// </summary>
    private IEnumerator LayoutPanels(float baseConditionBGHeight)
    {
        yield return new WaitForEndOfFrame();

        RectTransform boostPanelRT = _boostPanel.RectTransform;
        RectTransform conditionPanelRT = _conditionPanel.RectTransform;
        RectTransform turnsPanelRT = _turnsPanel.RectTransform;

        if (_originalBoostsPosition.Equals(Vector2.zero))
        {
            _originalBoostsPosition = new Vector2(boostPanelRT.anchoredPosition.x, boostPanelRT.anchoredPosition.y);
        }
        if (_originalConditionsPosition.Equals(Vector2.zero))
        {
            _originalConditionsPosition = new Vector2(conditionPanelRT.anchoredPosition.x, conditionPanelRT.anchoredPosition.y);
        }
        if (_originalTurnsPosition.Equals(Vector2.zero))
        {
            _originalTurnsPosition = new Vector2(turnsPanelRT.anchoredPosition.x, turnsPanelRT.anchoredPosition.y);
        }

        float scale = 1f;
        if (isNeedDownScalePanels())
        {
            // Only wider-than-16:9 screens shrink the panels. At aspect 2.0 the scale is 1.59 -
            // 0.66 = 0.93, and the turns panel then rises by 75 - 69.75 = 5.25.
            scale = Camera.current.aspect > 1.7777778f ? 1.59f - 0.33f * Camera.current.aspect : 1f;
            Vector3 vectorScale = new Vector3(scale, scale, scale);
            boostPanelRT.localScale = vectorScale;
            conditionPanelRT.localScale = vectorScale;
            turnsPanelRT.localScale = vectorScale;
            turnsPanelRT.anchoredPosition = new Vector2(_originalTurnsPosition.x, _originalTurnsPosition.y + 75f - 75f * scale);
        }

        // Falls back to 121 when the measured base height is zero or negative.
        baseConditionBGHeight = (baseConditionBGHeight > 0f) ? baseConditionBGHeight : 121f;
        // Example: base 121, loaded height 181, scale 0.93 gives -60 * 0.93 + 60 = 4.2. At scale 1
        // the same heights give -60 - 60 = -120.
        float boostOffsetY = -(_conditionPanel.BackgroundImageHeight - baseConditionBGHeight) * scale + BOOST_PANEL_PADDING *  (scale < 0.95f ? 1 : -1);
        boostPanelRT.anchoredPosition = new Vector2(boostPanelRT.anchoredPosition.x, _originalBoostsPosition.y + boostOffsetY);
    }

    /// <summary>
    /// Panels are down-scaled only when some condition is of type GET_CASH.
    /// </summary>
    private bool isNeedDownScalePanels()
    {
        return _level.ConditionList.Exists(condition => condition.Type == (int) ConditionType.GET_CASH);
    }

    /// <summary>
    /// The iPhone X objects are registered after the progress panel loads, on the same end-of-frame
    /// delay.
    /// </summary>
    private IEnumerator ProgressPanelLoad()
    {
        yield return new WaitForEndOfFrame();

        if (_progressPanel != null && _progressPanel.IsAvailable)
            _progressPanel.Load(_level);

        AddIphoneXRepositionObjects();
    }

    /// <summary>
    /// Keeps the hit area on the field's scale and local position; called after each field move.
    /// </summary>
    private void UpdateHitArea()
    {
        if (_fieldViewHitArea != null)
        {
            _fieldViewHitArea.transform.localScale = _fieldView.transform.localScale;
            _fieldViewHitArea.transform.localPosition = _fieldView.transform.localPosition;
        }
    }

    /// <summary>
    /// The instance callback runs first, then the static event, which this screen also handles by
    /// toggling the overlay.
    /// </summary>
    public void ProcessBoostItemClick(BoostLibItem boost)
    {
        if (_onBoostUsedCallback != null)
            _onBoostUsedCallback(boost);

        if (OnBoostReadyToUse != null)
            OnBoostReadyToUse(boost);
    }

    public void ProcessBoostFromPetClick(BoostLibItem boost)
    {
        if (_onBoostFromPetUsedCallback != null)
            _onBoostFromPetUsedCallback(boost);

        if (OnBoostFromPetReadyToUse != null)
            OnBoostFromPetReadyToUse(boost);
    }

    /// <summary>
    /// Write-only; each set replaces the previous callback, and null disables it.
    /// </summary>
    public Action<BoostLibItem> OnBoostUsedCallback
    {
        set{ _onBoostUsedCallback = value; }
    }

    public Action<BoostLibItem> OnBoostFromPetUsedCallback
    {
        set{ _onBoostFromPetUsedCallback = value; }
    }

    public FieldViewHitArea GetFieldHitArea()
    {
        return _fieldViewHitArea;
    }

    public FieldView GetFieldView()
    {
        return _fieldView;
    }

    public LevelData Level
    {
        get { return _level; }
        set { _level = value; }
    }

    /// <summary>
    /// Shared by ShowUI, HideUI and ClearViews; each kills the previous sequence before building
    /// its own.
    /// </summary>
    private Sequence _uiSequence;


    /// <summary>
    /// Every tween starts at time 0. The progress panel moves even when unavailable, and the boost
    /// panel hides outside the sequence.
    /// </summary>
    public void HideUI()
    {
        if (_uiSequence != null)
        {
            _uiSequence.Kill(false);
        }
        _uiSequence = DOTween.Sequence();
        _uiSequence.Insert(0,_turnsPanel.GetComponent<RectTransform>().DOAnchorPosX(-250 + _iphoneXReposition.leftPanelsOffsetForShowIphoneX, 0.3f));
        _uiSequence.Insert(0,_conditionPanel.GetComponent<RectTransform>().DOAnchorPosX(-200, 0.3f));
        if (_superLVLTurnPanel.gameObject.activeSelf)
            _uiSequence.Insert(0, _superLVLTurnPanel.GetComponent<RectTransform>().DOAnchorPosX(123, 0.3f));

        if (MoneyBoxOfferActive)
            _uiSequence.Insert(0, _moneyBoxTurnPanel.GetComponent<RectTransform>().DOAnchorPosX(200, 0.3f));

        _uiSequence.Insert(0,_menuBtn.GetComponent<RectTransform>().DOAnchorPosX(70, 0.3f));
        _uiSequence.Insert(0,_progressPanel.GetComponent<RectTransform>().DOAnchorPosX(PROGRESS_PANEL_HIDDEN_X + _iphoneXReposition.rightPanelsOffsetForShowIphoneX, 0.3f));
        _uiSequence.Insert(0,_fieldView.transform.DOLocalMoveY(800, 0.5f));
        _boostPanel.HideUI();
    }

    /// <summary>
    /// An offset of 0 selects the default Y of -130. The button is moved to the last sibling so it
    /// draws over its siblings, and it slides after a 0.5 s delay.
    /// </summary>
    public bool ShowHardMoneyPanel(float offset = 0)
    {
        RectTransform panelRT = _hardBtn.GetComponent<RectTransform>();
        float y1 = offset != 0 ? offset : -130f;
        bool wasHidden = (panelRT.position.y != y1);
        _hardBtn.transform.SetAsLastSibling();
        panelRT.DOAnchorPosY(y1, 0.5f).SetEase(Ease.OutBack, 2f).SetDelay(0.5f);
        return wasHidden;
    }

    /// <summary>
    /// Each view is cleared in its own tween's completion, after it has slid away; the boost panel
    /// is cleared at once.
    /// </summary>
    public virtual void ClearViews()
    {
        if (_uiSequence != null)
        {
            _uiSequence.Kill(false);
        }
        _uiSequence = DOTween.Sequence();
        _uiSequence.Insert(0,_turnsPanel.GetComponent<RectTransform>().DOAnchorPosX(-250, 0.3f).OnComplete( () => {_turnsPanel.Clear();}));
        _uiSequence.Insert(0,_conditionPanel.GetComponent<RectTransform>().DOAnchorPosX(-200, 0.3f).OnComplete( () => {_conditionPanel.Clear();}));
        _uiSequence.Insert(0,_menuBtn.GetComponent<RectTransform>().DOAnchorPosX(70, 0.3f));
        _uiSequence.Insert(0,_fieldView.transform.DOLocalMoveY(800, 0.5f).OnComplete( () => {_fieldView.Clear();}));

        if (_progressPanel.IsAvailable) 
            _uiSequence.Insert(0, _progressPanel.GetComponent<RectTransform>().DOAnchorPosX(PROGRESS_PANEL_HIDDEN_X, 0.3f).OnComplete(() => {_progressPanel.Clear();}));

        _boostPanel.Clear();
    }

    /// <summary>
    /// Rebuilds the condition panel from the current level state.
    /// </summary>
    public void OnRewind()
    {
        _conditionPanel.Clear();
        _conditionPanel.Load(_level);
    }

    /// <summary>
    /// Activates the first child of LevelBgCanvas; ShowBackground deactivates it, and
    /// IsHiderVisible reports whether it is active. A missing canvas makes all three do nothing or
    /// return false.
    /// </summary>
    public void HideBackground()
    {
        GameObject bgCanvas = GameObject.Find("LevelBgCanvas");
        if (bgCanvas == null) return;
        Transform bg = bgCanvas.transform.GetChild(0);
        bg.gameObject.SetActive(true);
    }

    public void ShowBackground()
    {
        GameObject bgCanvas = GameObject.Find("LevelBgCanvas");
        if (bgCanvas == null) return;
        Transform bg = bgCanvas.transform.GetChild(0);
        bg.gameObject.SetActive(false);
    }

    public bool IsHiderVisible
    {
        get
        {
            GameObject bgCanvas = GameObject.Find("LevelBgCanvas");
            if (bgCanvas == null) return false;
            Transform bg = bgCanvas.transform.GetChild(0);
            return bg.gameObject.activeSelf;
        }
    }

    /// <summary>
    /// Does nothing while Hider is visible. If the overlay child is active, it is turned off and
    /// the buttons (except this boost) and the progress panel come back. Otherwise the overlay is
    /// turned on and they are hidden.
    /// </summary>
    private void ShowHiderOnBoostActivated(BoostLibItem boost)
    {
        if (Hider.Instance.IsVisible) return;
        if (IsHiderVisible) 
        {
            ShowBackground();
            ShowButtons(boost.id);
            if (_progressPanel.IsAvailable) ShowProgressPanel();
        }
        else 
        {
            HideBackground();
            HideButtons(boost.id);
            HideProgressPanel(null);
        }
    }

    private void OnBoostApplied(BoostLibItem b)
    {
        ShowHiderOnBoostActivated(b);
    }

    public SuperLevelTurnPanel SuperLVLTurnPanel
    {
        get { return _superLVLTurnPanel; }
    }

    public static MoneyBoxTurnsPanel MoneyBoxTurnPanel
    {
        get { return _instance != null ? Instance._moneyBoxTurnPanel : null; }
    }

    public bool MoneyBoxOfferActive
    {
        get { return _moneyBoxTurnPanel.gameObject.activeInHierarchy; }
    }

    #region CrystalForBag
    public void ShowStorageContainers(Action<bool> onFinishMoveCrystals)
    {
        // The bag is used only for levels not of type "event" or "super" while no active event is
        // loaded. With neither bag nor money box, the callback gets false at once.
        bool needShowBag = Level.LibItem.Type != "event" && Level.LibItem.Type != "super" && !ActiveEventData.Instance.IsLoaded;
        if (!needShowBag && !MoneyBoxOfferActive)
        {
            if (onFinishMoveCrystals != null) 
                onFinishMoveCrystals(false);
            return;
        }

        Action onHideReadyUse = () =>
        {
            StartCoroutine(BeginSpawnCrystalsForBag(needShowBag, onFinishMoveCrystals));
        };
        // With no boost panel, the crystal coroutine never starts and onFinishMoveCrystals is
        // never called.
        if (_boostPanel != null)
        {
            _boostPanel.HideUI(-1, needShowBag, onHideReadyUse);
        }
    }

    private IEnumerator BeginSpawnCrystalsForBag(bool needForBag, Action<bool> onCompleteAll)
    {
        // The crystals are split across the condition icons, and the last icon takes the
        // remainder. Example: 10 crystals over 3 icons gives 3, 3, 4 and maxRange = round(0.8) =
        // 1, while 4 crystals give maxRange 2.
        int col = (int)SettingsLibrary.Instance.client.levelDropCrystalCurrency;
        int colForEach = col / _conditionPanel.GetColItems();
        int colForLast = colForEach + (col % _conditionPanel.GetColItems());
        int colConditions = _conditionPanel.GetColItems();
        int maxRange = Mathf.RoundToInt(8f / col);
        if (maxRange < 1) maxRange = 1;
        maxRange = Mathf.RoundToInt(maxRange);

        // Indices arrive 1-based, so the check passes only for the last crystal of the last icon.
        // Only one creator receives this callback: the boost panel when the bag is used, otherwise
        // the money box.
        Action<int, int> onCompleteSingle = (iParam, jParam) =>
        {
            if (iParam >= colConditions && jParam >= colForLast)
            {
                if (onCompleteAll != null) 
                    onCompleteAll(true);
            }
        };

        for (int i = 0; i < colConditions; ++i)
        {
            Vector3 pos = _conditionPanel.GetPosOfItemIcon(i);
            for (int j = 0; j < ((i < colConditions - 1) ? colForEach : colForLast); ++j)
            {
                yield return new WaitForSeconds(0.1f);
                _conditionPanel.SpawnEffect(i);
                AudioManager.Instance.PlaySound("crystalCount");

                // Only the first 8 crystals are enabled. With colForEach 3, i = 2 and j = 1 gives
                // 8 (true), while j = 2 gives 9 (false).
                bool needEnableCrystal = (j + 1 + colForEach * i) <= 8;

                if(needForBag)
                    _boostPanel.CreateCrystalFromCondition(pos, maxRange, 0.5f, onCompleteSingle, i + 1, j + 1, needEnableCrystal);

                if (MoneyBoxOfferActive)
                {
                    if(needForBag)
                        _moneyBoxTurnPanel.CreateCrystalFromCondition(pos, 1, 0.8f, null, 0, 0);
                    else
                        _moneyBoxTurnPanel.CreateCrystalFromCondition(pos, 1, 0.8f, onCompleteSingle, i + 1, j + 1);
                }
            }
            // Adds a pause between icons on top of the per-crystal delay.
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void ShowCometFromFlask(CellData cell, Action OnCometEnd)
    {
       PerformCometAnimation(_turnsPanel.GetPosOfFlask(), _fieldView.GetCellView(cell).frontLayer.position, OnCometEnd);
    }

    /// <summary>
    /// A pooled trail fades in over 0.15 s, travels for 0.6 s and starts fading at 0.4 s.
    /// OnCometEnd fires on arrival.
    /// </summary>
    public void PerformCometAnimation(Vector3 from, Vector3 to, Action OnCometEnd = null)
    {
        GameObject comet = PFPoolManager.Instance.Spawn("Flask_trail", false);
        comet.transform.SetParent(WindowsManager.Instance.GetCurrentCanvas().transform);
        comet.transform.position = from;
        comet.transform.localScale = Vector3.one;
        comet.GetComponent<Image>().DOFade(1, 0.15f);
        comet.transform.DOMove(to, 0.6f).OnComplete(
            () =>
            {
                if (OnCometEnd != null) OnCometEnd();
            });
        comet.GetComponent<Image>().DOFade(0, 0.2f).SetDelay(0.4f);
        StartCoroutine(DespawnComet(comet));
    }

    /// <summary>
    /// Emission is turned off at 0.3 s so the trail stops emitting, then turned back on just before
    /// despawning at 0.9 s so the pooled object emits again on its next spawn.
    /// </summary>
    private IEnumerator DespawnComet(GameObject comet)
    {
        yield return new WaitForSeconds(0.3f);
        SetCometEmission(comet, false);
        yield return new WaitForSeconds(0.6f);
        SetCometEmission(comet, true);
        comet.Despawn();
    }

    private void SetCometEmission(GameObject comet, bool enabled)
    {
        for (int i = 0; i < comet.transform.childCount; ++i)
        {
            // Every child of the comet is expected to carry a ParticleSystem.
            ParticleSystem.EmissionModule em = comet.transform.GetChild(i).GetComponent<ParticleSystem>().emission;
            em.enabled = enabled;
        }
    }

    /// <summary>
    /// Uses the same bag rule as ShowStorageContainers, and each crystal waits a random 0.15 to 0.5
    /// s so a burst does not leave in lockstep.
    /// </summary>
    public void SpawnCrystalsAfterBlowGem(Vector2 pos)
    {
        bool needSpawnForBag = Level.LibItem.Type != "event" && Level.LibItem.Type != "super" && !ActiveEventData.Instance.IsLoaded;
        StartCoroutine(SpawnCrystalsAfterBlowGemDelay(needSpawnForBag, pos));
    }

    private IEnumerator SpawnCrystalsAfterBlowGemDelay(bool needSpawnForBag, Vector2 pos)
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.15f, 0.5f));
        if (needSpawnForBag)
            _boostPanel.CreateCrystalFromCondition(pos, 1, 0.8f, null, 0, 0, true);

        if (MoneyBoxOfferActive)
            _moneyBoxTurnPanel.CreateCrystalFromCondition(pos, 1, 0.8f, null, 0, 0);
    }

    #endregion

    public ProgressPanel GetProgressPanel()
    {
        return _progressPanel;
    }
}
