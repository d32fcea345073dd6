/*
 * Offers a boost after a failed level. Load reads the level data and a callback, prices the fail
 * boost through the market item that drops it, and lists each level condition with its progress.
 * Buying it, or a successful free-boost request, sets _boostEffectCount from the boost's first
 * property and closes the window; a plain close zeroes the count. OnClose then calls the callback
 * with whether the count is positive and the count itself. Closing can take up to three presses: a
 * cat bubble during the first-win event, then a super-level panel, then the real close.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class MobileLocustFailWindow : WindowController
{
    [SerializeField] private Button _buyButton;
    [SerializeField] private Button _askButton;
    [SerializeField] private Text _askButtonText;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Transform _conditionsPlace;
    [SerializeField] private Image _conditionsBg;
    [SerializeField] private GameObject _cat;
    [SerializeField] private GameObject _grass;
    [SerializeField] private Text _price;
    [SerializeField] private CurrencyImage _curImage;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private TMP_Text _conditionsTitle;
    [SerializeField] private SuperLevelFailUnderlay _superLevelFail;
    [SerializeField] GameObject _catBubble;
    protected LevelData _levelData;
    protected Action<bool, int> _callback;
    protected int _boostEffectCount;
    protected BoostLibItem _boost;
    protected MarketLibItem _marketLib;
    readonly List<GameObject> _conditions = new List<GameObject>();

    /// <summary>
    /// Expects options as [LevelData, Action&lt;bool, int&gt;]. The ask button is optional and
    /// shown only when free boosts are available.
    /// </summary>
    public override void Load(object[] options)
    {
        base.Load(options);
        
        _levelData = (LevelData)options[0];
        _callback = (Action<bool, int>)options[1];

        _boost = BoostLibrary.Instance.GetItem((int) ConstPricesManager.BoostPrices.Fail); 
        
        if (_askButtonText != null && _askButton != null)
        {
            _askButtonText.text = Localization.Instance.locale.virality.invite.askButtonText;
            _askButton.onClick.AddListener(OnAskClick);
            _askButton.gameObject.SetActive(ViralityManager.Instance.HasFreeBoosts);
        }
        
        _buyButton.onClick.AddListener(OnBuyClick);
        _closeButton.onClick.AddListener( () => OnCloseClick());
        
        _grass.transform.parent.localPosition = new Vector3(_grass.transform.parent.localPosition.x, -200f, _grass.transform.parent.localPosition.z);
        
        _marketLib = MarketLibrary.Instance.FindItemWithDropBoost(_boost.id);
        _price.text = _marketLib.Price.Count.ToString();
        _curImage.Load(_marketLib.Price);
        
        _title.text = Localization.Instance.locale.windows.locustFail.title;
        
        // The super-level panel stays hidden until OnCloseClick reveals it.
        _superLevelFail.gameObject.SetActive(false);

        LoadConditions();
        _conditionsTitle.text = Localization.Instance.locale.windows.locustFail.conditions;

        if (UserData.Instance.events.FirstWinEvent.IsActive)
        {
            // With the first-win event active and any win streak, the first close press shows the
            // cat bubble instead of closing. The bubble stays at scale zero until then.
            if (UserData.Instance.levelProgress.WinStreak > 0 || UserData.Instance.levelProgress.TMPWinStreak > 0)
            {
                _closeButton.onClick.RemoveAllListeners();
                _closeButton.onClick.AddListener(LoadCatBubble);
                _catBubble.GetComponent<RectTransform>().localScale = Vector3.zero;
                _catBubble.GetComponentInChildren<TMP_Text>().text = Localization.Instance.locale.windows.firstwin.outturnswindow.bubble;
            }
        }
    }

    private void LoadCatBubble()
    {
        _catBubble.SetActive(true);
        // Grows the bubble to 0.0015 over 0.3s. The normal close handler is bound only when this
        // tween completes.
        _catBubble.GetComponent<RectTransform>().DOScale(0.0015f, 0.3f).SetEase(Ease.OutBack, 2)
            .OnComplete(delegate
            {
                _closeButton.onClick.RemoveAllListeners();
                _closeButton.onClick.AddListener(() => OnCloseClick());
            });
    }

    private bool _closeClickedOnce;
    void OnCloseClick()
    {
        // The first qualifying press swaps the condition rows and their title for the super-level
        // panel, loaded with the buffered turn count, and sets the flag so the next press closes.
        if (!_closeClickedOnce && UserData.Instance.events.SuperLevelEvent.IsActive && _levelData.BufferedSuperLVLTurnCount > 0)
        {
            foreach (GameObject g in _conditions)
            {
                g.SetActive(false);
            }
            _superLevelFail.Load(_levelData.BufferedSuperLVLTurnCount);
            _superLevelFail.gameObject.SetActive(true);
            _conditionsTitle.gameObject.SetActive(false);
            _closeClickedOnce = true;
        }
        else
        {
            // A plain close reports (false, 0) to the callback.
            _boostEffectCount = 0;
            Close();
        }
    }

    public override void Show()
    {
        base.Show();

        Sequence seq = DOTween.Sequence();
            seq.Insert(0.5f, _grass.transform.parent.DOLocalMoveY(0f, 0.5f));
    }

    private void LoadConditions()
    {
        var res = Resources.Load("UI/LevelFailCondition");
        GameObject lastItem = null;
        foreach (var c in _levelData.ConditionList)
        {
            GameObject go = (GameObject) UnityEngine.Object.Instantiate(res);
            go.transform.SetParent(_conditionsPlace);
            // The scale is reset after SetParent, which by default keeps world position and can
            // change local scale.
            go.transform.localScale = Vector3.one;

            // Shows progress as current/target, e.g. 3/5.
            go.GetComponentInChildren<Text>().text = c.currentCount + "/" + c.TargetCount;
            var targetName = "cond_" + c.Type.ToString();
            if (c.Type == (int) ConditionType.Color)
            {
                // Color conditions append the color id, so the sprite name is "cond_" + type + "_"
                // + id.
                targetName = targetName + "_" + c.Color.id;
            }
            go.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Pictures/Conditions/" + targetName);
            go.transform.Find("Fail").gameObject.SetActive(!c.IsDone);
            go.transform.Find("Complete").gameObject.SetActive(c.IsDone);

            _conditions.Add(go);
            
            lastItem = go;
        }
        
        // Hides the separator on the last row only. An empty condition list leaves no rows.
        if (lastItem != null) 
            lastItem.transform.Find("Line").gameObject.SetActive(false);
    }
    
    private void OnAskClick()
    {
        // The handler runs only when the request succeeds.
        ViralityManager.Instance.AskFreeBoost(OnFreeBoostSuccessAsked);
    }
    
    private void OnFreeBoostSuccessAsked()
    {
        // A missing boost gives a count of zero, which the callback reports as false.
        _boostEffectCount = _boost != null ? _boost.properties[0].value : 0; 
        Debug.Log("Take FB additional locust boost");
        Close();
    }

    protected virtual void OnBuyClick()
    {
        // On success the price is charged, the purchase is logged with the level, price, turns
        // left and condition progress, and the crystal part is added to the level's hard spend.
        // Without enough money the level UI is hidden and the bank opens; closing the bank
        // restores the UI, and this window stays open.
        if (UserData.Instance.money.TestCovers(_marketLib.Price))
        {
            _boostEffectCount = _boost != null ? _boost.properties[0].value : 0;
            
            UserData.Instance.money.SubtractMoney(_marketLib.Price);
            LogManager.Instance.Table.AddBoostBuy(_levelData.LibItem.id, _levelData.LibItem.order, _boost.id, _marketLib.Price.GetPaws(), _marketLib.Price.GetCrystals(), 
                                                  LogTable.ActionLogTable.BoostBuyPlace.in_level_boost_buy, _levelData.RealTurnsLeft, _levelData.conditionManager.GetIds(), _levelData.conditionManager.GetPercentages());

            int price = _marketLib.Price.GetCrystals();
            
            FacebookEventManager.LogSoftMoneySpent(_boost.id, "boost", price);
            AppsFlyerHelper.LogSoftMoneySpent(_boost.id, "boost", price);

            _levelData.totalHardSpend += _marketLib.Price.GetCrystals();
            Debug.Log("Buy locust boost");
            Close();
        }
        else
        {
            LevelScreen.Instance.HideUI();
            WindowsManager.Instance.ShowBankWindow(() => LevelScreen.Instance.ShowUI(), "lose");
            LevelScreen.Instance.ShowHardMoneyPanel();
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        
        if (_callback != null)
            _callback(_boostEffectCount > 0, _boostEffectCount);
    }
    
    protected override void CloseAnimation(Action onAnimateComplete)
    {
        _grass.transform.parent.DOLocalMoveY(-200f, 0.3f);
        // Completion runs at once without waiting for the 0.3s grass tween.
        onAnimateComplete();
    }
}
