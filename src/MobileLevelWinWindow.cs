/*
 * Runs the level-win reward window. Load reads the level result, a callback and the crystal count
 * from options. It then hides and offsets every animated element, builds the drop list and starts
 * the drop visualization. Show tweens the pieces into place. The ok button first finishes the drop
 * and rebinds itself to ForceExit, so a second press closes at once; otherwise the drop's end
 * callback closes the window after a one-second delay. Sharing detaches both button handlers until
 * the feed attempt resolves, and OnClose passes _playNext to the caller's callback.
 */
using System;
using Garmerel.Native.Crossplatform;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MobileLevelWinWindow : WindowController
{
    [SerializeField] private GameObject _corgi;
    [SerializeField] private GameObject _grass;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private GameObject _softCurrency;
    [SerializeField] private GameObject _hardCurrency;
    [SerializeField] protected Button _okBtn;
    [SerializeField] private MoneyPanel _softCurrencyPanel;
    [SerializeField] private MoneyPanel _hardCurrencyPanel;
    [SerializeField] private CountUpdater _softUpdater;
    [SerializeField] protected Button _shareButton;
    [SerializeField] private Text _shareLabel;
    [SerializeField] private GameObject _hardLevel;
    [SerializeField] private HorizontalLayoutGroup _dropLayoutGrid;
    [SerializeField] private GameObject _keysTarget;
    [SerializeField] private GameObject _diamondsTarget;
    private LevelResultStruct _levelResult;
    private Action<bool> _callback;
    private bool _playNext;
    private int _crystalCount;
    private int _keysCount;
    private Coroutine _crystalFlyingCoroutine;
    private bool _canShowLoginRewards;
    private VisualizeDrop _vDrop;
    private List<DropData> _drop;

    /// <summary>
    /// Expects options as [LevelResultStruct, Action&lt;bool&gt;, int]; a wrong type throws on the
    /// cast. FillDrop must run before GiveDrop, because GiveDrop hands _drop to the visualizer.
    /// </summary>
    public override void Load(object[] options)
    {
        base.Load(options);

        _levelResult = (LevelResultStruct)options[0];
        _callback = (Action<bool>)options[1];
        _crystalCount = (int)options[2];
        _vDrop = new VisualizeDrop();
        
        _drop = new List<DropData>();

        _okBtn.onClick.AddListener(OnCompleteDrop);
        _shareButton.onClick.AddListener(OnShareBtnClick);

        UserData.Instance.NeedToShowQuest(true, true);
        
        SetLocales();
        InitPositionsAndScales();
        
        ValidateHardLevel();
        FillDrop();
        
        GiveDrop();
    }

    /// <summary>
    /// Sets the start state that Show and CloseAnimation tween between: panels at Y 75 against
    /// Show's -66, the title at scale 5 shrinking to 1, the other elements at scale zero and alpha
    /// zero, and the grass parent at Y -200 rising to 0. Only Y is tweened later, so each panel
    /// keeps the X set here.
    /// </summary>
    private void InitPositionsAndScales()
    {
        _softCurrencyPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2000, 75f);
        _hardCurrencyPanel.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-343, 75);
        
        //title
        _title.transform.localScale = new Vector3(5, 5, 5);
        _title.GetComponent<CanvasGroup>().alpha = 0;
        
        //soft currency
        _softCurrency.transform.localScale = Vector3.zero;
        _softCurrency.GetComponent<CanvasGroup>().alpha = 0;
        
        //hard currency
        _hardCurrency.transform.localScale = Vector3.zero;
        _hardCurrency.GetComponent<CanvasGroup>().alpha = 0;
        
        //ok btn
        _okBtn.transform.localScale = Vector3.zero;
        _okBtn.GetComponent<CanvasGroup>().alpha = 0;
        
        //share btn
        _shareButton.transform.localScale = Vector3.zero;
        _shareButton.GetComponent<CanvasGroup>().alpha = 0;
        _shareButton.gameObject.SetActive(ViralityManager.Instance.IsViralityEnabled);
        
        // With sharing disabled the share button is hidden, and the ok button moves 212 units left
        // to take its place.
        if (!ViralityManager.Instance.IsViralityEnabled)
            _okBtn.transform.localPosition += new Vector3(-212, 0);
        
        _grass.transform.parent.localPosition = new Vector3(_grass.transform.parent.localPosition.x, -200f, _grass.transform.parent.localPosition.z);
    }

    private void SetLocales()
    {
        // The crystal count goes into the first Text found under the hard currency element.
        _hardCurrency.GetComponent<CanvasGroup>().GetComponentInChildren<Text>().text = _crystalCount.ToString();
        
        _title.text = Localization.Instance.locale.windows.levelWin.title;
        _shareLabel.text = Localization.Instance.locale.windows.levelWin.shareBtnLabel;
    }

    private void ValidateHardLevel()
    {
        LevelLibItem currentLevel = LevelLibrary.Instance.GetItemByOrder(_levelResult.levelOrder);
        // A level missing from the library hides the hard-level marker.
        _hardLevel.SetActive(currentLevel != null && currentLevel.IsHardLevel);
    }

    private void FillDrop()
    {
        DropData drop = new DropData
        {
            data = new DropData.Data
            {
                currency = new DropData.Data.DropDataCurrency[1]
            }
        };
        
        // The first drop entry is always currency 2 with the won crystal count, even when that
        // count is zero.
        drop.data.currency[0] = new DropData.Data.DropDataCurrency{currency = 2, count = _crystalCount};
        _drop.Add(drop);
        
        // Adds the first-win event drop on a first win, or while the event is active on level
        // order 1 with no fail streak. GiveDrop repeats this exact condition to set the keys
        // panel.
        if (_levelResult.isFirstWin || (_levelResult.isEventActive && _levelResult.levelOrder == 1 && UserData.Instance.levelProgress.FailStreak == 0))
        {
            _drop.Add(UserData.Instance.events.FirstWinEvent.GetDrop());
        }
    }

    public override void Show()
    {
        base.Show();
        
        // Timeline: the title runs 0.1–1.1s, soft currency 0.4–1.1s, panels and grass 0.5–1.0s,
        // hard currency 0.7–1.4s, and both buttons 1.0–1.7s.
        Sequence seq = DOTween.Sequence();
            seq.Insert(0.1f, _title.GetComponent<CanvasGroup>().DOFade(1, 1f));
            seq.Insert(0.1f, _title.transform.DOScale(Vector3.one, 1).SetEase(Ease.OutBack));
            
            seq.Insert(0.7f, _hardCurrency.transform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack));
            
            seq.Insert(0.1f, _title.transform.DOScale(Vector3.one, 1).SetEase(Ease.OutBack));
                
            seq.Insert(0.4f, _softCurrency.GetComponent<CanvasGroup>().DOFade(1, 0.7f));
            seq.Insert(0.4f, _softCurrency.transform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack));
            
            seq.Insert(0.7f, _hardCurrency.GetComponent<CanvasGroup>().DOFade(1, 0.7f));
            
            seq.Insert(1f, _okBtn.GetComponent<CanvasGroup>().DOFade(1, 0.7f));
            seq.Insert(1f, _okBtn.transform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack));
            
            seq.Insert(1f, _shareButton.GetComponent<CanvasGroup>().DOFade(1, 0.7f));
            seq.Insert(1f, _shareButton.transform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutBack));
            
            seq.Insert(0.5f, _softCurrencyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(-66, 0.5f).SetEase(Ease.OutBack, 2f));
            seq.Insert(0.5f, _hardCurrencyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(-66, 0.5f).SetEase(Ease.OutBack, 2f));
            
            seq.Insert(0.5f, _grass.transform.parent.DOLocalMoveY(0f, 0.5f));
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        Sequence seq = DOTween.Sequence();
            seq.Insert(0.1f, _title.GetComponent<CanvasGroup>().DOFade(0, 0.3f));
            seq.Insert(0.1f, _title.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutBack));
            
            seq.Insert(0.3f, _hardCurrency.GetComponent<CanvasGroup>().DOFade(0, 0.3f));
            seq.Insert(0.3f, _hardCurrency.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutBack));
            
            seq.Insert(0.4f, _okBtn.GetComponent<CanvasGroup>().DOFade(0, 0.3f));
            seq.Insert(0.4f, _okBtn.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutBack));
            
            seq.Insert(0.4f, _shareButton.GetComponent<CanvasGroup>().DOFade(0, 0.3f));
            seq.Insert(0.4f, _shareButton.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutBack));
            
            seq.Insert(0.1f, _softCurrencyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(75, 0.5f).SetEase(Ease.OutBack, 2f));
            seq.Insert(0.1f, _hardCurrencyPanel.transform.GetComponent<RectTransform>().DOAnchorPosY(75, 0.5f).SetEase(Ease.OutBack, 2f));
            
            // The caller's completion runs only when this last tween ends, at 0.7s. The panels
            // have already finished at 0.6s.
            seq.Insert(0.4f, _grass.transform.parent.DOLocalMoveY(-200f, 0.3f).OnComplete(() =>
            {
                onAnimateComplete();
            }));
    }

    /// <summary>
    /// Listeners are cleared first so a repeated press cannot re-enter. Stopping the delayed exit
    /// coroutine keeps it from calling Close a second time.
    /// </summary>
    private void ForceExit()
    {
        _okBtn.onClick.RemoveAllListeners();
        
        if (_crystalFlyingCoroutine != null)
            StopCoroutine(_crystalFlyingCoroutine);
            
        Close();
    }

    protected override void OnClose()
    {
        InputUtility.LockSpecialUi();
        base.OnClose();

        if (_callback != null)
            _callback(_playNext);
    }
    
    /// <summary>
    /// Both handlers are removed while the connectivity check and the feed run, so neither a second
    /// share nor the drop completion can start. OnShareFail restores them.
    /// </summary>
    private void OnShareBtnClick()
    {
        _okBtn.onClick.RemoveAllListeners();
        _shareButton.onClick.RemoveAllListeners();

        DeviceInfo.CheckInternet(ProcessFeed, FeedNoInternet);
    }

    private void ProcessFeed()
    {
        // The caption comes from the locale and the image path is Main.staticUrl plus the
        // configured share image. OnLoginSuccess only sets a flag, which decides later whether the
        // login reward window may appear.
        FacebookManager.Instance.Feed(Localization.Instance.locale.windows.levelWin.shareMessage, "https://apps.facebook.com/<FACEBOOK_APP_ID>", Main.staticUrl + SettingsLibrary.Instance.client.fbShareImage, 
                                      OnShareSuccess, OnShareFail, OnLoginSuccess);
    }

    private void OnLoginSuccess()
    {
        _canShowLoginRewards = true;
    }
    
    private void FeedNoInternet()
    {
        WindowsManager.Instance.ShowAlertNoInternetWindow();
        // Goes through the failure path so both button handlers are rebound.
        OnShareFail();
    }

    private void OnShareFail()
    {
        TryToShowLoginRewards();
        
        _shareButton.onClick.AddListener(OnShareBtnClick);
        _okBtn.onClick.AddListener(OnCompleteDrop);
    }
    
    private void OnShareSuccess()
    {
        // Completes the drop either after the reward window closes or at once when no reward
        // window is shown. The logged level order is the current order minus one; for example 12
        // gives 11.
        TryToShowLoginRewards(OnCompleteDrop);
        
        int levelOrder = UserData.Instance.levelProgress.GetCurrentLevelOrder() - 1;
        FacebookEventManager.LogLevelCompletePublish(levelOrder);
        AppsFlyerHelper.LogLevelCompletePublish(levelOrder);
    }
    
    private void TryToShowLoginRewards(Action OnGetRewardsComplete = null)
    {
        // Both a login reward offer and a login during this share are required. Otherwise the
        // continuation, if any, runs directly.
        if (ViralityManager.Instance.HasLoginRewards && _canShowLoginRewards)
        {
            WindowsManager.Instance.ShowFacebookRewardWindow(OnGetRewardsComplete);
        }
        else
        {
            if (OnGetRewardsComplete != null)
                OnGetRewardsComplete();  
        }
    }
    
    private void GiveDrop()
    {
        // Targets are assigned before Load. StartDrop begins after a 0.3s delay.
        _vDrop.CrystalsTarget = _diamondsTarget;
        _vDrop.KeysTarget = _keysTarget;
        _vDrop.Load(_dropLayoutGrid, _drop, OnDropEnd);
        _vDrop.SaveDrop();
        _vDrop.StartDrop(0.3f);
        
        // The panel starts at the balance minus this win's crystals. For example, 150 crystals
        // with 20 won shows 130.
        _hardCurrencyPanel.SetManually(UserData.Instance.money.GetCount((int)ConstPricesManager.DropCurrencyType.Crystals) - _crystalCount);
        
        if (_levelResult.isFirstWin || (_levelResult.isEventActive && _levelResult.levelOrder == 1 && UserData.Instance.levelProgress.FailStreak == 0))
        {
            _keysCount = UserData.Instance.events.FirstWinEvent.GetCurrencyDrop();
            // The soft panel shows keys minus the event's key drop. It is set only under the
            // first-win condition.
            _softCurrencyPanel.SetManually(UserData.Instance.money.GetCount((int)ConstPricesManager.DropCurrencyType.Keys) - _keysCount);
        }
        
        // Enables back-key closing. The exit paths call this again without an argument.
        Main.SetCloseOnBackKeyState(true);
    }

    protected void OnCompleteDrop()
    {
        // While the window is active, ok is rebound to ForceExit and sharing is disabled; the drop
        // is ended and the paw icon flies off. An inactive window closes directly, using the same
        // steps as ExitCoroutine.
        if (gameObject.activeSelf)
        {
            _okBtn.onClick.RemoveAllListeners();
            _okBtn.onClick.AddListener(ForceExit);
            
            _shareButton.onClick.RemoveAllListeners();
            _shareButton.interactable = false;

            if (_vDrop != null)
            {
                _vDrop.DropEnd();
                SendPawInFlight();
            }
        }
        else
        {
            Main.SetCloseOnBackKeyState();
            Close();
            
            AudioManager.Instance.FadeSound();
        }
    }
    
    private void OnDropEnd()
    {
        // The coroutine is stored so ForceExit can stop it.
        _crystalFlyingCoroutine = StartCoroutine(ExitCoroutine());
    }

    IEnumerator ExitCoroutine()
    {
        yield return new WaitForSeconds(1f);

        Main.SetCloseOnBackKeyState();
        Close();
            
        AudioManager.Instance.FadeSound();
    }
    
    private const float SCALE = 1.33f;
    private void SendPawInFlight()
    {
        // Moves the soft currency's parent under the current canvas root, outside this window's
        // hierarchy, before the flight.
        _softCurrency.transform.parent.SetParent(WindowsManager.Instance.GetCurrentCanvas().transform);
        // Stops the Animation component so its playback does not override the tweened transform.
        _softCurrency.GetComponent<Animation>().Stop();

        _softCurrency.GetComponent<CanvasGroup>().DOFade(0, 0.8f);
        _softCurrency.transform.DOScale(0.4f, 1.5f).SetEase(Ease.OutBack, 0.8f);
        // One arc of height 250 to anchored position (1250, -900) over 1.25s. At the end it raises
        // the money change notification and hides the icon.
        _softCurrency.GetComponent<RectTransform>().DOJumpAnchorPos(new Vector2(1250,-900), 250, 1, 1.25f).OnComplete(delegate { UserData.Instance.money.onMoneyChange(1, 0.01f); _softCurrency.gameObject.SetActive(false); });
    }
}
