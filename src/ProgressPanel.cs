/*
 * Drives the in-level gift boost meter. Blown bricks whose color matches one of the current pet's
 * colors fill a bar, and the purchase price shrinks in proportion to the fill. When the bar is
 * full, or the player buys it, a boost is rolled on a spinner. That boost is then applied either
 * by turning a random brick into it or by handing it to the level screen for the player to place.
 * Init prepares the pet and colors that OnBrickBlow reads; Load subscribes to brick blows and
 * Clear unsubscribes.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZalmeNex;
using TMPro;

public class ProgressPanel : MonoBehaviour
{
    [Header("Progress Panel")]
    [SerializeField]
    private GameObject _progressPanel;
    [SerializeField]
    private Image _progressBar;
    [SerializeField]
    private Animator _arrow;
    [SerializeField]
    private Button _buyButton;
    [SerializeField]
    private CurrencyImage _currencyImage;
    [SerializeField]
    private TMP_Text _priceText;
    [SerializeField]
    private Transform _anchor;
    [SerializeField]
    private Transform _root;
    [SerializeField]
    private CanvasGroup _canvasGroup;
    [SerializeField]
    private Image _image;
    [Header("Panel controllers")]
    [SerializeField]
    private PetBoostPanelController _petPanelController;
    [SerializeField]
    private FreePanelController _freePanelController;
    [SerializeField]
    private ApplyPanelController _applyPanelController;
    [SerializeField]
    private CancelPanelController _cancelPanelController;

    private LevelData _levelData;
    /// <summary>
    /// Fill fraction from 0 to 1, computed as _count over the level's giftBoostScale.
    /// </summary>
    private float _percent;
    /// <summary>
    /// Matching bricks counted so far; set to giftBoostScale on purchase and back to 0 when the
    /// boost is applied.
    /// </summary>
    private int _count;
    /// <summary>
    /// Color ids of the current pet; a blown brick counts once for each entry equal to its color
    /// id.
    /// </summary>
    private int[] _petColors;
    private Price _price;
    /// <summary>
    /// Full price at zero fill, which Progress scales down.
    /// </summary>
    private Price _startPrice;
    private BoostData _boost;
    /// <summary>
    /// True from when a boost is rolled until OnBoostApplied runs; while it is set, brick blows add
    /// no progress.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Guards SetPersistentListeners so that repeated Load calls don't add the button and
    /// controller handlers twice.
    /// </summary>
    private bool _listenersAlreadySet;
    /// <summary>
    /// Flipped by each OnBoostReadyToUse event; while true, the panel blocks no raycasts.
    /// </summary>
    private bool _levelBoostClicked;
    /// <summary>
    /// Crystals paid for the current boost, reported in the spend log; 0 when the meter filled by
    /// play.
    /// </summary>
    private int _priceForLog;
    /// <summary>
    /// Boost id forced by the tutorial; any value other than BoostTypes.None makes SetRandomBoost
    /// pick that id.
    /// </summary>
    private int _boostForTutorial;
    /// <summary>
    /// Boost rolled at purchase time, so that the logged buy and the later spinner result name the
    /// same boost.
    /// </summary>
    private BoostData _predefinedBoost;

    /// <summary>
    /// Raised after the spinner stops and the apply panel is shown.
    /// </summary>
    public static Action OnBoostChosen;

    /// <summary>
    /// Raised when the meter reaches full; OnEnable wires it to activate the apply panel.
    /// </summary>
    public event Action OnProgressFilled;

    private void Start()
    {
        RectTransform rt = GetComponent<RectTransform>();
        float divider = CanChangePet ? -11f : 5.5f;

        // Without a second pet that can be chosen, the switch button is hidden and the image loses
        // 100 units of height.
        if (!CanChangePet)
        {
            _petPanelController.HideButton();
            _image.GetComponent<RectTransform>().sizeDelta = new Vector2(_image.GetComponent<RectTransform>().sizeDelta.x,
            _image.GetComponent<RectTransform>().sizeDelta.y - 100);
        }

        // Moves y by a fraction of itself: for y = -110 the result is -120 when the pet can be
        // changed (divider -11) and -90 otherwise (divider 5.5).
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y - rt.anchoredPosition.y / divider);
    }

    public int CurrentPet
    {
        get; private set;
    }

    public Button ApplyButton
    {
        get { return _applyPanelController.Button; }
    }

    public bool Interactable
    {
        get; private set;
    }

    public void Init()
    {
        _freePanelController.Hide();
        _applyPanelController.Hide();
        _progressPanel.SetActive(true);
        _percent = 0;
        _count = 0;
        _progressBar.fillAmount = 0;
        // 90 degrees is the empty end of the arrow sweep, which SetProgress maps from 90 down to
        // -90.
        _arrow.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
        SetupPet();
        _isBusy = false;
        _buyButton.interactable = true;
        _price = new Price(SettingsLibrary.Instance.client.levelProgressPrice);
        _priceText.text = _price.Count.ToString();
    }

    public void SetInteractable(bool val)
    {
        GetComponent<CanvasGroup>().interactable = val;
        Interactable = val;
    }

    /// <summary>
    /// Uses the stored level pet, falling back to the first enabled pet with an animation stage
    /// above 0 when the stored one is at stage 0, and saves that choice. _petColors keeps its
    /// previous value if the pet library has no entry.
    /// </summary>
    private void SetupPet()
    {
        CurrentPet = UserData.Instance.PetForLevel;

        if (UserData.Instance.GetLastEnabledAnim(CurrentPet) == 0)
        {
            foreach (var item in UserData.Instance.pets.GetAllEnabled())
            {
                if (UserData.Instance.GetLastEnabledAnim(item) > 0)
                {
                    CurrentPet = item;
                    UserData.Instance.PetForLevel = item;
                    break;
                }
            }
        }

        if (PetLibrary.Instance.GetItem(CurrentPet) != null)
            _petColors = PetLibrary.Instance.GetItem(CurrentPet).colors;

        _petPanelController.SetPetImage(CurrentPet);
        _petPanelController.SetFruitImage(CurrentPet);
        _petPanelController.ResetButton();
    }

    public void Load(LevelData levelData)
    {
        _levelData = levelData;

        // A level with a non-positive giftBoostScale gets no meter: the panel is hidden and
        // nothing is subscribed.
        if (_levelData.LibItem.giftBoostScale <= 0)
        {
            gameObject.SetActive(false);
            return;
        }

        _priceForLog = 0;

        _levelData.field.onBlowBrick += OnBrickBlow;
        // Two Price objects are kept: _startPrice stays at the full cost that Progress scales
        // from, while _price is what the player pays now.
        _startPrice = new Price(SettingsLibrary.Instance.client.levelProgressPrice);
        _price = new Price(SettingsLibrary.Instance.client.levelProgressPrice);
        _currencyImage.Load(_price);
        _priceText.text = _price.Count.ToString();
        SetPersistentListeners();

        SetGeneralScale();
    }

    private void SetPersistentListeners()
    {
        if (_listenersAlreadySet)
            return;

        _listenersAlreadySet = true;

        _buyButton.onClick.AddListener(OnBuyClick);
        _freePanelController.OnClick += OnFreeClick;
        _applyPanelController.OnClick += OnApplyClick;
        _cancelPanelController.OnClick += OnBoostCancel;
    }

    private void OnEnable()
    {
        LevelScreen.OnBoostReadyToUse += OnLevelBoostClick;
        BoostLogic.OnBoostApplied += OnLevelBoostRelease;

        EndTurnManager.OnTurnEnd += EnableInput;
        EndTurnManager.OnSwapMade += DisableAnyInput;
        OnProgressFilled += _applyPanelController.Activate;
    }

    public void SetRandomBoostForTutorial(int boostId)
    {
        _boostForTutorial = boostId;
    }

    public void ResetRandomBoostForTutorial()
    {
        _boostForTutorial = 0;
    }

    /// <summary>
    /// Builds the spinner list for the pet's current stage and picks the result. A tutorial id
    /// wins; otherwise the boost predefined at purchase is used; otherwise a weighted random draw
    /// is made. The winner is moved to the front of the shuffled list, and the spinner calls
    /// ActivateApplyPanel when it is done.
    /// </summary>
    private void SetRandomBoost()
    {
        int stage = UserData.Instance.GetLastEnabledAnim(CurrentPet);
        List<BoostData> boosts = AnimationLibrary.Instance.GetBoosts(CurrentPet, stage);
        boosts.Shuffle();

        _boost = _boostForTutorial == (int)VelnoRia.Unity.Framework.BoostTypes.None ?
                (_predefinedBoost != null? _predefinedBoost : boosts.GetRandomElementByWeight()) : boosts.Find(o => o.id == _boostForTutorial);
        // Consumed once, so the next fill draws a fresh boost.
        _predefinedBoost = null;

        // Find returns null when the tutorial id is not in this stage's list; the list is then
        // passed on unchanged.
        if (_boost != null)
        {
            boosts.Remove(_boost);
            boosts.Insert(0, _boost);
        }

        _petPanelController.ActivateSpinner(boosts, ActivateApplyPanel);
        _freePanelController.SpeedupRays();
    }

    public void Clear()
    {
        _levelData.field.onBlowBrick -= OnBrickBlow;
    }

    private void OnBuyClick()
    {
        // Buying does nothing when there is no cell that can be transformed.
        if (!FreeCellExists())
        {
            return;
        }

        if (UserData.Instance.money.TestCovers(_price))
        {
            Debug.Log("Buy free boost on level");
            _buyButton.interactable = false;
            UserData.Instance.money.SubtractMoney(_price);
            int crystalsSpent = _price.GetCrystals();
            FacebookEventManager.LogSoftMoneySpent(0, "freeBoost", crystalsSpent);
            AppsFlyerHelper.LogSoftMoneySpent(0, "freeBoost", crystalsSpent);

            // Setting _count to the full scale makes Progress reach 100% and take the free boost
            // path with force. That skips the zero-price log, because the buy has just been logged
            // with its price.
            _count = _levelData.LibItem.giftBoostScale;
            _priceForLog = _price.GetCrystals();
            int stage = UserData.Instance.GetLastEnabledAnim(CurrentPet);
            var boosts = AnimationLibrary.Instance.GetBoosts(CurrentPet, stage);
            boosts.Shuffle();
            _predefinedBoost = boosts.GetRandomElementByWeight();

            LogManager.Instance.Table.AddFreeBoostBuy(_predefinedBoost.id, 0, _priceForLog, _levelData.RealTurnsLeft, _levelData.conditionManager.GetIds(), _levelData.conditionManager.GetPercentages());
            Progress(true);
            _levelData.totalHardSpend += crystalsSpent;
            Garmerel.Server.RequestSync.Default();
        }
        else
        {
            // Not enough currency: the level UI is hidden and the bank window opened, and its
            // callback shows the UI again.
            LevelScreen.Instance.HideUI();
            WindowsManager.Instance.ShowBankWindow(() =>
            {
                LevelScreen.Instance.ShowUI(false);
            });
            LevelScreen.Instance.ShowHardMoneyPanel();
        }
    }

    private void OnFreeClick()
    {
        OnFreeClick(false);
    }

    /// <summary>
    /// Removing before adding keeps a single OnBoostApplied subscription even on repeated calls.
    /// force skips the zero-price buy log when the purchase path has already logged one.
    /// </summary>
    private void OnFreeClick(bool force = false)
    {
        _isBusy = true;
        BoostLogic.OnBoostFromPetApplied -= OnBoostApplied;
        BoostLogic.OnBoostFromPetApplied += OnBoostApplied;
        _petPanelController.Deactivate();
        SetRandomBoost();
        _freePanelController.Deactivate();
        if (!force)
        {
            LogManager.Instance.Table.AddFreeBoostBuy(_boost.id, 0, 0, _levelData.RealTurnsLeft, _levelData.conditionManager.GetIds(), _levelData.conditionManager.GetPercentages());
        }
    }

    /// <summary>
    /// Unsubscribes first, so it runs once per roll. this == null catches a destroyed Unity object,
    /// whose overloaded equality reports null. It then clears _isBusy, redraws the meter,
    /// re-enables buying and restores the level screen. It also warns when the rolled boost differs
    /// from the level's active boost, and writes the spend record with the purchase price.
    /// </summary>
    private void OnBoostApplied(BoostLibItem boost)
    {
        BoostLogic.OnBoostFromPetApplied -= OnBoostApplied;

        if (this == null)
            return;

        _isBusy = false;

        if (_petPanelController == null)
            return;

        if (_buyButton == null)
            return;

        _progressPanel.SetActive(true);
        // After OnApplyClick has reset _count to 0, this empties the bar and restores the full
        // price.
        Progress(true);
        _buyButton.interactable = true;
        _buyButton.interactable = true;
        CloseHider();
        _cancelPanelController.Hide();

        if (_levelData.ActiveBoost != null)
        {
            if (_boost != null && _boost.id != _levelData.ActiveBoost.id)
            {
                Debug.LogWarning("_boost.id != _levelData.ActiveBoost.id: " + _boost.id + " and " + _levelData.ActiveBoost.id);
            }

            if (boost != null && boost.id != _levelData.ActiveBoost.id)
            {
                Debug.LogWarning("boost.id != _levelData.ActiveBoost.id: " + boost.id + " and " + _levelData.ActiveBoost.id);
            }
        }

        if (_boost == null)
        {
            Debug.LogWarning("ProgressPanel: _boost null");
        }

        if (_levelData == null)
        {
            Debug.LogWarning("ProgressPanel: _levelData null");
        }
        else if (_levelData.conditionManager == null)
        {
            Debug.LogWarning("ProgressPanel: _levelData.conditionManager null");
        }
        else if (_levelData.conditionManager.GetIds() == null)
        {
            Debug.LogWarning("ProgressPanel: _levelData.conditionManager.GetIds() == null");
        }
        else if (_levelData.conditionManager.GetPercentages() == null)
        {
            Debug.LogWarning("ProgressPanel: _levelData.conditionManager.GetPercenteges() null");
        }

        LogManager.Instance.Table.AddFreeBoostSpend(_boost.id, 0, _priceForLog, _levelData.RealTurnsLeft, _levelData.conditionManager.GetIds(), _levelData.conditionManager.GetPercentages());
        _priceForLog = 0;
        _boost = null;
    }

    private void OnApplyClick()
    {
        _count = 0;
        UseBoost();
    }

    /// <summary>
    /// Returns from the placing state to the apply panel and passes the same boost item to the
    /// level screen again.
    /// </summary>
    private void OnBoostCancel()
    {
        _applyPanelController.Show();
        _applyPanelController.Activate();
        BoostLibItem item = BoostLibrary.Instance.GetItem(_boost.id);

        if (item == null)
            return;

        LevelScreen.Instance.ProcessBoostFromPetClick(item);
        CloseHider();
    }

    /// <summary>
    /// Thunder, Bomb and BlackBall are applied at once by turning a random brick into that boost,
    /// then finished through OnBoostApplied(null). Any other boost is added to the player's pet
    /// boost stock and handed to the level screen, with the screen buttons and background hidden
    /// and the cancel panel shown. Completion then waits for BoostLogic.OnBoostFromPetApplied.
    /// </summary>
    private void UseBoost()
    {
        if (_boost == null)
            return;

        _buyButton.interactable = false;
        _applyPanelController.Deactivate();
        BoostLibItem item = BoostLibrary.Instance.GetItem(_boost.id);

        if (item == null)
            return;

        switch (_boost.id)
        {
            case (int)VelnoRia.Unity.Framework.BoostTypes.Thunder:
            case (int)VelnoRia.Unity.Framework.BoostTypes.Bomb:
            case (int)VelnoRia.Unity.Framework.BoostTypes.BlackBall:
                _levelData.TransformRandomBrick(_boost.id);

                break;

            default:
                UserData.Instance.boostsFromPets.AddBoost(_boost.id, _boost.count);
                LevelScreen.Instance.ProcessBoostFromPetClick(item);
                ShowHider();
                _cancelPanelController.ShowAppearing(_boost.id);
                return;
        }

        OnBoostApplied(null);
    }

    /// <summary>
    /// Spinner callback: swaps the free panel for the apply panel showing the rolled boost.
    /// </summary>
    private void ActivateApplyPanel()
    {
        _freePanelController.Hide();
        _applyPanelController.ShowAppearing(_boost.id);

        if (OnBoostChosen != null)
            OnBoostChosen();
    }

    /// <summary>
    /// Counts one match per pet color entry equal to the brick's color id; for example, colors {2,
    /// 5, 2} and a brick of color 2 add 2. Bricks without a color add nothing.
    /// </summary>
    private void OnBrickBlow(BrickData brick)
    {
        if (_isBusy)
            return;

        int matches = 0;

        foreach (var item in _petColors)
        {
            if (brick.color != null && item == brick.color.id)
                matches++;
        }

        if (matches > 0)
        {
            _count += matches;
            Progress();
        }
    }

    /// <summary>
    /// Recomputes fill and price from _count, and does nothing while the free panel is showing.
    /// Each price component is scaled by 1 - percent and rounded: a start price of 40 crystals at
    /// 30% fill gives 28, and at full fill every component is 0.
    /// </summary>
    private void Progress(bool force = false)
    {
        if (_freePanelController.gameObject.activeSelf)
            return;

        _percent = Mathf.Clamp((float)_count / _levelData.LibItem.giftBoostScale, 0, 1);
        SetProgress();
        _arrow.Play("loading");
        _price = new Price(Mathf.RoundToInt(_startPrice.GetPaws() * (1f - _percent)), Mathf.RoundToInt(_startPrice.GetCrystals() * (1f - _percent)), Mathf.RoundToInt(_startPrice.GetKeys() * (1f - _percent)));
        _priceText.text = _price.Count.ToString();

        // Clamp caps the fill at 1, so this fires once _count reaches giftBoostScale. It hides the
        // bar, shows the free panel and rolls the boost straight away through OnFreeClick.
        if (Mathf.Abs(_percent - 1f) < Mathf.Epsilon)
        {
            _progressPanel.SetActive(false);
            _freePanelController.ShowAppearing();
            OnFreeClick(force);
            _petPanelController.ProgressComplete();
            AudioManager.Instance.PlaySound("Windows/boost_filling3", false, 0.05f);

            if (OnProgressFilled != null)
                OnProgressFilled();
        }
    }

    /// <summary>
    /// Tweens over one second: the fill goes to the current percent, and the arrow turns from 90
    /// degrees at 0% to -90 at 100%, for example 0 degrees at 50%.
    /// </summary>
    private void SetProgress()
    {
        _progressBar.DOFillAmount(_percent, 1);
        _arrow.transform.DORotate(new Vector3(0, 0, 90 - _percent * 180), 1, RotateMode.Fast);
    }

    /// <summary>
    /// True when at least one enabled pet has an animation stage above 0; false when no pets are
    /// enabled.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            List<int> pets = UserData.Instance.pets.GetAllEnabled();

            if (UserData.Instance.pets.GetAllEnabled().Count == 0)
            {
                return false;
            }

            bool isBlocked = false;

            foreach (var item in pets)
            {
                if (UserData.Instance.GetLastEnabledAnim(item) > 0)
                {
                    isBlocked = true;
                    break;
                }
            }
            return isBlocked;
        }
    }

    /// <summary>
    /// True only when two or more enabled pets have an animation stage above 0.
    /// </summary>
    private bool CanChangePet
    {
        get
        {
            List<int> pets = UserData.Instance.pets.GetAllEnabled();
            if (pets.Count >= 2)
            {
                List<int> availablePets = new List<int>();
                availablePets = pets.FindAll(o => UserData.Instance.GetLastEnabledAnim(o) > 0);
                return availablePets.Count >= 2;
            }

            return false;
        }
    }

    private void OnLevelBoostClick(BoostLibItem item)
    {
        // Each ready-to-use event flips the flag: the first stops the panel blocking raycasts and
        // the second restores it, while OnLevelBoostRelease always restores it.
        _levelBoostClicked = !_levelBoostClicked;
        if (_levelBoostClicked)
        {
            LockInput();
        }
        else
        {
            UnlockInput();
        }
    }

    private void OnLevelBoostRelease(BoostLibItem item)
    {
        _levelBoostClicked = false;
        UnlockInput();
    }

    private void LockInput()
    {
        _canvasGroup.blocksRaycasts = false;
    }

    private void UnlockInput()
    {
        _canvasGroup.blocksRaycasts = true;
    }

    /// <summary>
    /// Mirrors the subscriptions made in OnEnable, so a disabled panel receives none of these
    /// events.
    /// </summary>
    private void OnDisable()
    {
        LevelScreen.OnBoostReadyToUse -= OnLevelBoostClick;
        BoostLogic.OnBoostApplied -= OnLevelBoostRelease;

        EndTurnManager.OnTurnEnd -= EnableInput;
        EndTurnManager.OnSwapMade -= DisableAnyInput;
        OnProgressFilled -= _applyPanelController.Activate;
    }

    public void CreateConditionFruit(Vector3 worldPosition, int typeOfColor)
    {
        // Forwards only while the panel is active and SetInteractable was last called with true.
        if (isActiveAndEnabled && Interactable)
            _petPanelController.CreateConditionFruit(worldPosition, typeOfColor);
    }

    public bool FreeCellExists()
    {
        return _levelData.GetFreeCellToTransform() != null;
    }

    private void ShowHider()
    {
        LevelScreen.Instance.HideButtons();
        LevelScreen.Instance.HideBackground();
    }

    private void CloseHider()
    {
        LevelScreen.Instance.ShowButtons();
        LevelScreen.Instance.ShowBackground();
    }

    /// <summary>
    /// Scales _root so the panel fits beside the board. The scale is the screen width right of the
    /// last column's lower-right cell corner over the screen width right of _anchor, capped at 1.
    /// For example, a screen 1080 wide with the corner at 780 and the anchor at 680 gives 300 / 400
    /// = 0.75.
    /// </summary>
    private void SetGeneralScale()
    {
        LevelUtility utility = new LevelUtility();
        float minAnchorX = utility.CalculateCellLowerRightCornerScreenPosition(0, LevelScreen.Instance.Level.field.MaxCellCol).x;
        float anchorPosX = Screen.width - Camera.main.WorldToScreenPoint(_anchor.position).x;
        float boardSizeX = Screen.width - minAnchorX;
        float scale = boardSizeX / anchorPosX;
        if (scale > 1)
            scale = 1;
        _root.localScale = new Vector3(scale, scale, 1);
    }

    /// <summary>
    /// Runs on each swap; EnableInput undoes it at turn end.
    /// </summary>
    public void DisableAnyInput()
    {
        _canvasGroup.blocksRaycasts = false;
        _buyButton.interactable = false;
        _petPanelController.Deactivate();
        _freePanelController.Deactivate();
        _applyPanelController.Deactivate();
    }

    private void EnableInput()
    {
        _canvasGroup.blocksRaycasts = true;
        _buyButton.interactable = true;

        // The pet panel stays inactive while a rolled boost is still pending.
        if (_boost == null)
            _petPanelController.Activate();

        _freePanelController.Activate();
        _applyPanelController.Activate();
    }
}
