using DG.Tweening;
using Garmerel.Server;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static LogTable.ActionLogTable;

public class MobileBombExplosionWindow : WindowController
{
    [SerializeField]
    private Button _buyButton;
    [SerializeField]
    private Button _askButton;
    [SerializeField]
    private Text _askButtonText;
    [SerializeField]
    private Button _closeButton;
    [SerializeField]
    private Transform _conditionsPlace;
    [SerializeField]
    private Image _conditionsBg;
    [SerializeField]
    private GameObject _grass;
    [SerializeField]
    private Text _price;
    [SerializeField]
    private CurrencyImage _curImage;
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private TMP_Text _conditionsTitle;
    [SerializeField]
    private Text _turnsCount;
    [SerializeField]
    private SuperLevelFailUnderlay _superLevelFail;
    [SerializeField]
    private GameObject _catBubble;
    
    private LevelData _levelData;
    private Action<bool, int> _callback;
    private BoostLibItem _boost;
    private bool _useBoost;
    private List<GameObject> _conditions = new List<GameObject>();
    private MarketLibItem _marketLib;
    private int winStreakBuffer;
    private int failStreakBuffer;
    private bool _closeClickedOnce;

    public override void Load(params object[] options)
    {
        base.Load(options);
        winStreakBuffer = UserData.Instance.levelProgress.GetWinStreak();
        failStreakBuffer = UserData.Instance.levelProgress.GetFailStreak();
        UserData.Instance.levelProgress.LevelFail();
        _levelData = (LevelData)options[0];
        _callback = (Action<bool, int>)options[1];
        _boost = BoostLibrary.Instance.GetItem((int)BoostType.RedBomb);

        if (_askButtonText != null && _askButton != null)
        {
            _askButtonText.text = Localization.Instance.locale.virality.invite.askButtonText;
            _askButton.onClick.AddListener(OnAskClick);
            _askButton.gameObject.SetActive(ViralityManager.Instance.HasFreeBoosts);
        }

        _buyButton.onClick.AddListener(OnBuyClick);
        _closeButton.onClick.AddListener(() => OnCloseClick());
        _grass.transform.parent.localPosition = new Vector3(
            _grass.transform.parent.localPosition.x,
            -200,
            _grass.transform.parent.localPosition.z);

        _marketLib = MarketLibrary.Instance.FindItemWithDropBoost(_boost.id);
        _price.text = _marketLib.Price.Count.ToString();
        _curImage.Load(_marketLib.Price);

        _title.text = Localization.Instance.locale.windows.bombExplosion.title;

        _superLevelFail.gameObject.SetActive(false);

        LoadConditions();
        _conditionsTitle.text = Localization.Instance.locale.windows.bombExplosion.conditions;

        _turnsCount.text = $"+{_boost.properties[0].value}";

        if (UserData.Instance.events.FirstWinEvent.IsActive)
        {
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
        _catBubble.GetComponent<RectTransform>().DOScale(0.0015f, 0.3f).SetEase(Ease.OutBack, 2).OnComplete(() =>
        {
            _closeButton.onClick.RemoveAllListeners();
            _closeButton.onClick.AddListener(OnCloseClick);
        });
    }

    private void OnCloseClick()
    {
        if (!_closeClickedOnce && UserData.Instance.events.SuperLevelEvent.IsActive && _levelData.BufferedSuperLVLTurnCount > 0)
        {
            // Show underlay
            foreach (var obj in _conditions)
                obj.SetActive(false);
            _superLevelFail.Load(_levelData.BufferedSuperLVLTurnCount);
            _superLevelFail.gameObject.SetActive(true);
            _conditionsTitle.gameObject.SetActive(false);
            _closeClickedOnce = true;
        }
        else
        {
            _useBoost = false;
            Close();
        }
    }

    public override void Show()
    {
        base.Show();
        Sequence sequence = DOTween.Sequence();
        sequence.Insert(0.5f, _grass.transform.parent.DOLocalMoveY(0, 0.5f));
    }

    private void LoadConditions()
    {
        UnityEngine.Object conditionPrefab = Resources.Load("UI/LevelFailCondition");
        GameObject lastItem = null;
        foreach (var condition in _levelData.ConditionList)
        {
            var item = (GameObject)Instantiate(conditionPrefab);
            item.transform.SetParent(_conditionsPlace);
            item.transform.localScale = Vector3.one;
            item.GetComponentInChildren<Text>().text = condition.currentCount + "/" + condition.TargetCount;
            string spriteName = "cond_" + condition.Type;
            if (condition.Type == (int)ActionType.ClearColor)
            {
                spriteName += "_" + condition.Color.id;
            }
            item.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Pictures/Conditions/" + spriteName);            
            item.transform.Find("Fail").gameObject.SetActive(!condition.IsDone);
            item.transform.Find("Complete").gameObject.SetActive(condition.IsDone);
            _conditions.Add(item);
            lastItem = item;
        }
        if (lastItem != null)
            lastItem.transform.Find("Line").gameObject.SetActive(false);
    }

    private void OnAskClick()
    {
        ViralityManager.Instance.AskFreeBoost(OnFreeBoostSuccessAsked);
    }

    private void OnFreeBoostSuccessAsked()
    {
        _useBoost = true;
        UserData.Instance.levelProgress.ReturnLevelFail(winStreakBuffer, failStreakBuffer);
        Debug.Log("Take FB additional turns");
        Close();
    }

    private void OnBuyClick()
    {
        if (UserData.Instance.money.TestCovers(_marketLib.Price))
        {
            _useBoost = true;
            UserData.Instance.money.SubtractMoney(_marketLib.Price);
            LogManager.Instance.Table.AddBoostBuy(
                _levelData.LibItem.id,
                _levelData.LibItem.order,
                _boost.id,
                _marketLib.Price.GetPaws(),
                _marketLib.Price.GetCrystals(),
                BoostBuyPlace.in_level_boost_buy,
                _levelData.RealTurnsLeft,
                LevelScreen.Instance.Level.conditionManager.GetIds(),
                LevelScreen.Instance.Level.conditionManager.GetPercentages());

            int hardcost = _marketLib.Price.GetCrystals();
            FacebookEventManager.LogSoftMoneySpent(_boost.id, "boost", hardcost);
            AppsFlyerHelper.LogSoftMoneySpent(_boost.id, "boost", hardcost);

            UserData.Instance.levelProgress.ReturnLevelFail(winStreakBuffer, failStreakBuffer);
            _levelData.totalHardSpend += _marketLib.Price.GetCrystals();
            Debug.Log("Bomb timer buy");
            Close();
        }
        else
        {
            LevelScreen.Instance.HideUI();
            WindowsManager.Instance.ShowBankWindow(() =>
            {
                LevelScreen.Instance.ShowUI();
            }, "bombLose");
            LevelScreen.Instance.ShowHardMoneyPanel();
        }
    }

    protected override void OnClose()
    {
        base.OnClose();
        if (_callback != null)
            _callback(_useBoost, 0);
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        _grass.transform.parent.DOLocalMoveY(-200, 0.3f);
        onAnimateComplete();
    }
}
