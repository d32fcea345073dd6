/*
 * Offers extra turns when a level runs out of them, and reports the result to the caller through a
 * callback. Load takes a LevelData and an Action<bool, int> from its options. It looks up the
 * MAGIC_HAND boost and a matching market item, wires the buttons and fills the texts. It then
 * builds either the first-win "last chance" panel or the list of level conditions, plus icons for
 * any extra boosts the item drops. Buying, a successful free ask, or a final close sets
 * _boostEffectCount and closes the window, and OnClose passes that count on. A close press may
 * first be turned into an extra step: the super-level underlay, or the cat bubble on the first-win
 * path.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MobileOutTurnsWindow : WindowController
{
    #region Serialized
    [SerializeField] private Button _buyButton;
    [SerializeField] protected Button _askButton;
    [SerializeField] protected Text _askButtonText;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Transform _conditionsPlace;
    [SerializeField] private Transform _conditionsBody;
    [SerializeField] private Image _conditionsBg;
    [SerializeField] private TMP_Text _conditionsTitle;
    [SerializeField] private Transform _firstWinPlace;
    [SerializeField] private TMP_Text _firstWinTitle;
    [SerializeField] private TMP_Text _firstWinAbout;
    [SerializeField] private GameObject _cat;
    [SerializeField] private Text _price;
    [SerializeField] private CurrencyImage _curImage;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Text _turnsCount;

    [SerializeField] private Image _bg;
    [SerializeField] private Sprite _hardLevelBG;
    [SerializeField] private SuperLevelFailUnderlay _superLevelFailUnderlay;
    
    [SerializeField] private Transform _rewardsPlace;
    [SerializeField] private GameObject _plusGO;

    [SerializeField] private Text _continueText;
    [SerializeField] private GameObject _catBubble;
    #endregion
    
    #region Private
    /// <summary>
    /// The cat slides between these two local Y values. CAT_SHOW_Y has no initializer, so it keeps
    /// the float default of 0.
    /// </summary>
    private readonly float CAT_HIDE_Y = -350;
    private readonly float CAT_SHOW_Y;
    private LevelData _levelData;
    private Action<bool, int> _callback;
    /// <summary>
    /// Makes the super-level underlay step happen at most once per window, so the next close press
    /// really closes.
    /// </summary>
    private bool _closeClickedOnce;

    /// <summary>
    /// Condition rows built by LoadConditions, kept so OnCloseClick can hide them when the underlay
    /// is shown.
    /// </summary>
    private List<GameObject> _conditions = new List<GameObject>();
    #endregion
    
    #region Protected
    /// <summary>
    /// Turns granted by this window. Zero means nothing was bought or granted, and OnClose reports
    /// it that way.
    /// </summary>
    protected int _boostEffectCount;
    protected BoostLibItem _boost;
    #endregion
    
    #region PrivateData
    private bool _isLevelTimeRestriction;
    #endregion
    
    #region PublicData
    private MarketLibItem _marketLib;
    #endregion
    
    #region Override
    /// <summary>
    /// Options must arrive in this order: [0] the LevelData, [1] the result callback. The null
    /// checks below only log an error and the method carries on.
    /// </summary>
    public override void Load(params object[] options)
    {
        base.Load(options);
        _levelData = (LevelData) options[0];
        _callback = (Action<bool, int>) options[1];
        if (_levelData == null || _levelData.LibItem == null)
        {
            Debug.LogError("_levelData or _levelData.LibItem is null");
        }
        
        _boost = BoostLibrary.Instance.GetItem((int) eBoost.MAGIC_HAND);
        if (_boost == null)
        {
            Debug.LogError("Boost is null");
        }

        // The market item is matched on both boost id and count. For example, after one earlier
        // purchase TurnsBoughtInAddition is 1, so GetBoostCounter returns 2 and the item dropping
        // 2 of the boost is chosen.
        _marketLib = MarketLibrary.Instance.FindItemWithDropBoostAndCount(_boost.id, GetBoostCounter());
        if (_marketLib == null)
        {
            Debug.LogError("MarketLib is null");
        }

        AddListeners();
        ValidateActivity();
        SetTextFields();

        // The cat is parked at the hidden Y here so that Show can slide it up into view.
        _cat.transform.localPosition = new Vector3(_cat.transform.localPosition.x, CAT_HIDE_Y, _cat.transform.localPosition.z);
        _curImage.Load(_marketLib.Price);
        
        if (_levelData.LibItem.IsHardLevel)
        {
            _bg.sprite = _hardLevelBG;
        }

        // First-win path: while the event is active and either win streak is positive, the window
        // shows the last-chance panel instead of the conditions. The close button is rerouted to
        // LoadCatBubble, and the bubble starts at zero scale so it can grow in. The early return
        // skips LoadConditions, so _conditions stays empty and OnCloseClick has no rows to hide.
        if (UserData.Instance.events.FirstWinEvent.IsActive)
        {
            if (UserData.Instance.levelProgress.WinStreak > 0 || UserData.Instance.levelProgress.TMPWinStreak > 0)
            {
                LoadFirstWin();
                _closeButton.onClick.RemoveAllListeners();
                _closeButton.onClick.AddListener(LoadCatBubble);
                _catBubble.GetComponent<RectTransform>().localScale = Vector3.zero;
                LoadRewards();
                return;
            }
        }
        
        LoadConditions();
        LoadRewards();
    }
    
    private void AddListeners()
    {
        _buyButton.onClick.AddListener(OnBuyClick);
        _closeButton.onClick.AddListener(OnCloseClick);
    }
    
    private void ValidateActivity()
    {
        _superLevelFailUnderlay.gameObject.SetActive(false);
    }
    
    private void SetTextFields()
    {
        _price.text = _marketLib.Price.Count.ToString();
       
        _title.text = Localization.Instance.locale.windows.outTurns.title;
        _conditionsTitle.text = Localization.Instance.locale.windows.outTurns.conditions;
        _turnsCount.text = $"+{_boost.properties[0].value}";
        _continueText.text = Localization.Instance.locale.windows.outTurns.continuePlay;
    }
    
    /// <summary>
    /// On the first press, if the super-level event is active and buffered super-level turns
    /// remain, the conditions are hidden and the underlay shows that turn count. Any later press,
    /// or any press when those conditions fail, resets the count to 0 and closes, so the callback
    /// receives (false, 0).
    /// </summary>
    private void OnCloseClick()
    {
        if (_closeClickedOnce == false &&
            UserData.Instance.events.SuperLevelEvent.IsActive &&
            _levelData.BufferedSuperLVLTurnCount > 0)
        {
            foreach (GameObject cond in _conditions)
            {
                cond.SetActive(false);
            }

            _superLevelFailUnderlay.Load(_levelData.BufferedSuperLVLTurnCount);
            
            _superLevelFailUnderlay.gameObject.SetActive(true);
            _conditionsTitle.gameObject.SetActive(false);
            
            _closeClickedOnce = true;
        }
        else
        {
            _boostEffectCount = 0;
            Close();
        }
    }

    /// <summary>
    /// Grows the bubble to scale 0.0015 over 0.3 s with an OutBack overshoot of 2. OnCloseClick is
    /// restored as the close handler only when the tween completes. Until then, further presses
    /// call LoadCatBubble again.
    /// </summary>
    private void LoadCatBubble()
    {
        _catBubble.SetActive(true);
        _catBubble.GetComponent<RectTransform>().DOScale(0.0015f, 0.3f).SetEase(Ease.OutBack, 2f).OnComplete(() =>
        {
            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(OnCloseClick);
        });
    }

    /// <summary>
    /// The cat rises to CAT_SHOW_Y over 0.5 s, starting 0.4 s after the window is shown.
    /// </summary>
    public override void Show()
    {
        base.Show();

        Sequence seq = DOTween.Sequence();
  
        seq.Insert( 0.4f, _cat.transform.DOLocalMoveY(CAT_SHOW_Y, 0.5f, false));
    }
    
    private void LoadFirstWin()
    {
        _firstWinPlace.gameObject.SetActive(true);
        _conditionsPlace.gameObject.SetActive(false);

        _firstWinTitle.text = Localization.Instance.locale.alerts.noInternet.title;
        _firstWinAbout.text = Localization.Instance.locale.windows.firstwin.outturnswindow.lastChance;

        _catBubble.GetComponentInChildren<TMP_Text>().text = 
            Localization.Instance.locale.windows.firstwin.outturnswindow.bubble;
    }
    
    private void LoadConditions()
    {
        _firstWinPlace.gameObject.SetActive(false);
        _conditionsPlace.gameObject.SetActive(true);
        
        // Creates one prefab instance per level condition under _conditionsBody. The icon path is
        // "Pictures/Conditions/cond_" plus the condition type, and colour conditions add "_" plus
        // the colour id; a colour id of 2, for example, makes the path end in "_2".
        UnityEngine.Object conditionPrefab = Resources.Load("UI/LevelFailConditionOutTurns");
        string condPath = "Pictures/Conditions/";
        string tmpCondPath;

        foreach (BaseConditionData cond in _levelData.ConditionList)
        {
            GameObject condPlace = (GameObject) Instantiate(conditionPrefab);
            condPlace.transform.SetParent(_conditionsBody);
            condPlace.transform.localScale = Vector3.one;
            
            Text countText = condPlace.GetComponentInChildren<Text>();
            countText.text = cond.currentCount.ToString();
            
            tmpCondPath = "cond_" + cond.Type;

            if (cond.Type == (int) CondType.COLOR)
            {
                tmpCondPath = tmpCondPath + "_" + cond.Color.id;
            }
            condPlace.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>(condPath + tmpCondPath);
            
            // Exactly one of the Fail and Complete markers is shown. Finished conditions also get
            // a green count (0, 178, 0).
            condPlace.transform.Find("Fail").gameObject.SetActive(!cond.IsDone);
            condPlace.transform.Find("Complete").gameObject.SetActive(cond.IsDone);
            if (cond.IsDone)
            {
                countText.color = new Color32(0, 178, 0, 255);
            }
            
            _conditions.Add(condPlace);
        }
    }

    /// <summary>
    /// If the drop holds exactly one boost, no extra icons are added. Otherwise the plus sign is
    /// shown and every dropped boost except MAGIC_HAND gets a 1.5x icon under _rewardsPlace.
    /// </summary>
    private void LoadRewards()
    {
        if (_marketLib.Drop.boosts.Count == 1)
        {
            return;
        }

        GameObject boostPrefab = Resources.Load("UI/OutTurnsWindowBoost") as GameObject;

        _plusGO.SetActive(true);

        foreach (var bo in _marketLib.Drop.boosts)
        {
            if (bo.Key == (int) eBoost.MAGIC_HAND)
            {
                continue;
            }
            
            GameObject boostGO = GameObject.Instantiate<GameObject>(boostPrefab);
            boostGO.transform.SetParent(_rewardsPlace);
            boostGO.GetComponent<Image>().sprite = Resources.Load<Sprite>("Pictures/Boosts/boost_" + bo.Key);
            boostGO.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }
    }

    /// <summary>
    /// Maps earlier purchases to the boost count looked up in the market: 0 gives 1, 1 gives 2, and
    /// any other value gives 3.
    /// </summary>
    private int GetBoostCounter()
    {
        if (_levelData.TurnsBoughtInAddition == 0)
        {
            return 1;
        }
        if (_levelData.TurnsBoughtInAddition == 1)
        {
            return 2;
        }
        return 3;
    }

    /// <summary>
    /// Uses the same filter as LoadRewards. Each dropped boost other than MAGIC_HAND turns one
    /// random brick in the level into that boost.
    /// </summary>
    private void ApplyBoosts()
    {
        if (_marketLib.Drop.boosts.Count == 1)
        {
            return;
        }
        
        foreach (var bo in _marketLib.Drop.boosts)
        {
            if (bo.Key == (int) eBoost.MAGIC_HAND)
            {
                continue;
            }
            
            _levelData.TransformRandomBrick(bo.Key);
        }
    }
    
    /// <summary>
    /// Asks for a free boost. On success the player gets the same turn count as a purchase without
    /// paying.
    /// </summary>
    protected virtual void OnAskClick()
    {
        ViralityManager.Instance.AskFreeBoost(OnFreeBoostSuccessAsked);
    }

    private void OnFreeBoostSuccessAsked()
    {
        _boostEffectCount = _boost != null ? _boost.properties[0].value : 0;
        Debug.Log("Take FB additional turns");
        Close();
    }

    /// <summary>
    /// The turn count is set before paying so that Close, through OnClose, reports it. The crystal
    /// part of the price is logged to analytics and added to totalHardSpend. TurnsBoughtInAddition
    /// is incremented so the next Load looks up the item for a larger count.
    /// </summary>
    private void OnBuyClick()
    {
        if (UserData.Instance.money.TestCovers(_marketLib.Price))
        {
            _boostEffectCount = _boost != null ? _boost.properties[0].value : 0;
            UserData.Instance.money.SubtractMoney(_marketLib.Price);
            LogManager.Instance.Table.AddBoostBuy(
                _levelData.LibItem.id,
                _levelData.LibItem.order,
                _boost.id,
                _marketLib.Price.GetPaws(),
                _marketLib.Price.GetCrystals(),
                LogTable.ActionLogTable.BoostBuyPlace.in_level_boost_buy,
                _levelData.RealTurnsLeft,
                _levelData.conditionManager.GetIds(),
                _levelData.conditionManager.GetPercentages());

            int amount = _marketLib.Price.GetCrystals();


            FacebookEventManager.LogSoftMoneySpent(
                _boost.id,
                "boost", 
                amount);

            AppsFlyerHelper.LogSoftMoneySpent(
                _boost.id,
                "boost", 
                amount);

            _levelData.totalHardSpend += _marketLib.Price.GetCrystals();
            _levelData.TurnsBoughtInAddition++;

            ApplyBoosts();
            
            Debug.Log("Buy additional turns");
            Close();
        }
        else
        {
            // When funds are short the window stays open, the level UI is hidden and the bank
            // window opens with source "lose". The level UI comes back when the bank window's
            // callback runs.
            LevelScreen.Instance.HideUI();
            WindowsManager.Instance.ShowBankWindow(() => { LevelScreen.Instance.ShowUI(false); }, "lose", false);
            LevelScreen.Instance.ShowHardMoneyPanel(0f);
        }
    }
    
    protected override void OnClose()
    {
        base.OnClose();
        // The callback receives whether any turns were granted and how many: for example (true, n)
        // after a purchase, or (false, 0) after a plain close.
        _callback?.Invoke(_boostEffectCount > 0, _boostEffectCount);
    }
    
    /// <summary>
    /// Starts the 0.3 s cat-hide tween but calls onAnimateComplete at once, without waiting for the
    /// tween to end.
    /// </summary>
    protected override void CloseAnimation(Action onAnimateComplete)
    {
        _cat.transform.DOLocalMoveY(CAT_HIDE_Y, 0.3f);
        onAnimateComplete();
    }
    #endregion
}
