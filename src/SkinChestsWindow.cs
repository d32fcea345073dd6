/*
 * Runs the skin chest shop window: it slides the chests and cat in, takes a purchase paid in
 * in-game money or through IAP, plays the item drop from the opened chest, and then puts the chest
 * view back. OnBuy picks the payment path. In-game money goes straight to StartDrop. A real-money
 * purchase goes through an internet check, IAPManager.Buy and PurchaseFinished. StartDrop fills
 * _vDrop and calls ShowCompleteDrop. The drop ends through OnStartDropEnd, then the complete
 * button (OnCompleteDrop), then OnDropEnd. The cat, the canvas groups and _dropSequence are shared
 * by these transitions, and every transition kills the previous sequence before it builds its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkinChestsWindow : WindowController
{
    /// <summary>
    /// Raised at the end of OnDropEnd, after the chests are reloaded and the fade back has started.
    /// </summary>
    public event Action OnEndDropAction;
    
    /// <summary>
    /// Raised once the drop animation reports that its start phase is done and the complete button
    /// has its listener.
    /// </summary>
    public event Action OnStartDropEndAction;
    
    public Button CompleteButton => _completeButton;
    
    public LocationUI LocationUI { get; private set; }

    public bool IsTutorialDrop { get; set; } = false;
    
    [SerializeField] private CanvasGroup _bodyCanvasGroup;
    [SerializeField] private HorizontalLayoutGroup _dropLayoutGroup;
    [SerializeField] private Button _completeButton;
    [SerializeField] private CanvasGroup _completeCanvasGroup;
    [SerializeField] private CanvasGroup _completeButtonCanvasGroup;
    [SerializeField] private CanvasGroup _backButtonCanvasGroup;
    [SerializeField] private CanvasGroup _bubbleCanvasGroup;
    [SerializeField] private Text _bubbleText;
    [SerializeField] private TMP_Text _title;
    
    [SerializeField] private Button _closeBtn;

    [SerializeField] private List<SkinChestController> _skinChests;
    
    [SerializeField] private RectTransform _cat;
    
    private VisualizeDrop _vDrop;
    
    private SkinChestController _currentChestInBuyProcess;
    
    private Sequence _dropSequence;
    
    private Action _closeCallback;

    /// <summary>
    /// Resting local Y of each chest, filled in Load in _skinChests order. Show reads it by the
    /// same index i, so the two lists must stay in step.
    /// </summary>
    private readonly List<float> _chestPlaceY = new List<float>();

    /// <summary>
    /// Results of the money panel calls in Start. OnClose hides a panel only when its flag is true.
    /// </summary>
    private bool wasShowedSoft;
    private bool wasShowedHard;

    private void Start()
    {
        LocationUI = FindObjectOfType<LocationUI>();
        wasShowedSoft = LocationUI.ShowSoftMoneyPanel();
        wasShowedHard = LocationUI.ShowHardMoneyPanel(0);
    }
    
    /// <summary>
    /// options[0] must be an Action, and it runs after the close animation finishes. A different
    /// type throws InvalidCastException, and an empty options array throws
    /// IndexOutOfRangeException.
    /// </summary>
    public override void Load(params object[] options)
    {
        SetText();
        _closeCallback = (Action)options[0];

        _closeBtn.onClick.AddListener(Close);

        foreach (var skinChest in _skinChests)
        {
            var skinChestTransform = skinChest.transform;
            _chestPlaceY.Add(skinChestTransform.localPosition.y);
            // Lifts each chest 1000 units above its stored Y so Show can drop it back. For
            // example, a resting y of 120 is stored and the chest is placed at 1120.
            skinChestTransform.localPosition = new Vector3(skinChestTransform.localPosition.x, skinChestTransform.localPosition.y + 1000, skinChestTransform.localPosition.z);
            skinChest.Load(this);
        }
        
        _bubbleText.text = Localization.Instance.locale.windows.skinChests.bubble;
        _bubbleCanvasGroup.alpha = 0.0f;

        // -1250 is the cat's hidden X. CloseAnimation, ShowCompleteDrop and OnAboutOpen move it
        // back there, and Show and OnDropEnd slide it to -450.
        _cat.anchoredPosition = new Vector2(-1250, 20f);
        
        _vDrop = new VisualizeDrop();
        
        base.Load();
    }

    /// <summary>
    /// Replaces the base show animation. It squashes and springs the body, notifies WindowsManager
    /// itself, and then drops the chests in.
    /// </summary>
    public override void Show()
    {
        gameObject.SetActive(true);
        if(_body != null)
        {
            // The body squashes to 1.07 x 0.9 over 0.12 s after a 0.12 s delay. It then springs
            // back to scale 1 with an OutBack overshoot of 3.5 while sliding to Y 0.
            _body.GetComponent<RectTransform>()
                .DOScale(new Vector3(1.07f, 0.9f, 1f), 0.12f).SetDelay(0.12f).OnComplete(() =>
                {
                    _body.GetComponent<RectTransform>().DOScale(1f, 0.3f).SetEase(Ease.OutBack, 3.5f);
                });
            _body.GetComponent<RectTransform>().DOAnchorPosY(0f, 0.3f).SetEase(Ease.OutBack);
        }

        if (WindowsManager.Instance.OnWindowBeginShow != null)
        {
            WindowsManager.Instance.OnWindowBeginShow(this);
        }
        
        var sequence = DOTween.Sequence();

        for (var i = 0; i < _skinChests.Count; i++)
        {
            // The chest is captured in a local for each iteration so that each OnComplete closure
            // shows its own chest.
            var skinChest = _skinChests[i];
            // Each chest returns to its stored Y with a delay of i * 0.15 + 0.1: the first at 0.1
            // s, the second at 0.25 s, the third at 0.4 s. skinChest.Show runs when that chest
            // lands.
            sequence
                .Insert(0, skinChest.transform.DOLocalMoveY(_chestPlaceY[i], 0.3f).SetDelay(i * 0.15f + 0.1f)
                    .SetEase(Ease.OutBack).OnComplete(() =>
                    {
                        skinChest.Show();
                    }));
        }

        sequence.Insert(0, _cat.DOAnchorPosX(-450.0f, 0.5f)
            .SetEase(Ease.OutBack, 1));

        // The bubble fades in and ShowAnimDone is reported only after the whole sequence
        // completes.
        sequence.OnComplete(() =>
        {
            _bubbleCanvasGroup.DOFade(1, 0.5f);
            ShowAnimDone();
        });
    }

    /// <summary>
    /// The cat and bubble leave at time 0 and the close button slides to X -150 at 0.1 s. The
    /// chests then fly up 1100 units from wherever they are, one every 0.1 s (first at 0.1 s,
    /// second at 0.2 s). onAnimateComplete runs before the callback stored in Load.
    /// </summary>
    protected override void CloseAnimation(Action onAnimateComplete)
    {
        var sequence = DOTween.Sequence();

        var timer = 0.0f;
        
        sequence.Insert(timer,_cat.DOAnchorPosX(-1250.0f, 0.3f));
        sequence.Insert(timer,_bubbleCanvasGroup.DOFade(0, 0.5f));

        timer += 0.1f;
        
        sequence.Insert(timer, _closeBtn.GetComponent<RectTransform>()
            .DOAnchorPosX(-150.0f, 0.3f));
        
        for (var i = 0; i < _skinChests.Count; i++)
        {
            var skinChest = _skinChests[i];
            sequence.Insert(timer, skinChest.transform.DOLocalMoveY(skinChest.transform.localPosition.y + 1100.0f, 0.3f)
                .SetEase(Ease.InOutBack));
            timer += 0.1f;
        }

        sequence.OnComplete(() =>
        {
            onAnimateComplete();
            _closeCallback?.Invoke();
        });
    }
    
    private void SetText()
    {

    }

    /// <summary>
    /// Reached from StartDrop after payment succeeds. Close is detached so the window cannot close
    /// during the drop, and OnCompleteDrop attaches it again. The chosen chest opens and every
    /// other chest hides.
    /// </summary>
    public void ShowCompleteDrop(SkinChestController chest)
    {
        _closeBtn.onClick.RemoveListener(Close);
        foreach (var skinChestController in _skinChests)
        {
            if (skinChestController == chest)
            {
                chest.Open(() =>
                {
                    // Once the chest is open, the layout group jumps to the chest's world Y and
                    // eases back to its original Y over 0.75 s after 0.35 s. The drop therefore
                    // rises out of the chest while _vDrop starts with OnStartDropEnd as its
                    // callback.
                    var prevY = _dropLayoutGroup.transform.position.y;
                    _dropLayoutGroup.transform.position = new Vector3(_dropLayoutGroup.transform.position.x, 
                        chest.Chest.position.y, 
                        _dropLayoutGroup.transform.position.z);
                    _dropLayoutGroup.transform.DOMoveY(prevY, 0.75f).SetDelay(0.35f).SetEase(Ease.InOutBack, 3);
                    _vDrop.StartDrop(0.5f, true, false, OnStartDropEnd);
                });
            }
            else
            {
                skinChestController.Hide();
            }
        }

        // Killing the previous sequence stops fades from an earlier transition from fighting these
        // ones.
        if (_dropSequence != null)
        {
            _dropSequence.Kill();
        }
            
        _dropSequence = DOTween.Sequence();
            
        _dropSequence.Insert(0, _backButtonCanvasGroup.DOFade(0f, 1f));
        _dropSequence.Insert(0, _bodyCanvasGroup.DOFade(0f, 1f));
        // The complete group is activated before its fade-in. OnDropEnd deactivates it only when
        // its fade-out completes.
        _completeCanvasGroup.gameObject.SetActive(true);
        _dropSequence.Insert(0, _completeCanvasGroup.DOFade(1f, 1.5f));
        _dropSequence.Insert(0, _cat.DOAnchorPosX(-1250.0f, 0.3f));
        _dropSequence.Insert(0, _bubbleCanvasGroup.DOFade(0, 0.5f));
        
    }

    private void OnStartDropEnd()
    {
        _completeButtonCanvasGroup.DOFade(1f, 0.5f);
        // Removing the listener before adding it keeps exactly one OnCompleteDrop listener, even
        // if this runs more than once.
        RemoveCompleteButtonListener();
        AddCompleteButtonListener();
        if(OnStartDropEndAction != null)
        {
            OnStartDropEndAction();
        }
    }
    
    private void AddCompleteButtonListener()
    {
        _completeButton.onClick.AddListener(OnCompleteDrop);
    }
    
    private void RemoveCompleteButtonListener()
    {
        _completeButton.onClick.RemoveListener(OnCompleteDrop);
    }

    private void OnCompleteDrop()
    {
        // Detached first so a second click cannot end the drop twice.
        RemoveCompleteButtonListener();

        _vDrop?.DropEnd();

        // Remove-then-add leaves exactly one Close listener on the button.
        _closeBtn.onClick.RemoveListener(Close);
        _closeBtn.onClick.AddListener(Close);
        
        // Logs the finished drop together with the chest id and type of the current purchase.
        LogManager.Instance.Table.AddSkinChest(_vDrop,
            _currentChestInBuyProcess.ChestId, _currentChestInBuyProcess.GetChestType());

    }

    /// <summary>
    /// Returns the window to the chest view. Its callers are the callback given to
    /// VisualizeDrop.Load, PurchaseFinished on failure or cancel, and OnAboutClose.
    /// </summary>
    public void OnDropEnd()
    {
        if (_dropSequence != null)
        {
            _dropSequence.Kill();
        }
            
        _dropSequence = DOTween.Sequence();
                
        _dropSequence.Insert(0, _backButtonCanvasGroup.DOFade(1f, 1f));
        _dropSequence.Insert(0, _bodyCanvasGroup.DOFade(1f, 1f));
        _dropSequence.Insert(0, _completeCanvasGroup.DOFade(0f, 1f));
        _dropSequence.Insert(0, _completeButtonCanvasGroup.DOFade(0f, 1f));
        _dropSequence.Insert(0, _cat.DOAnchorPosX(-450.0f, 0.5f)
            .SetEase(Ease.OutBack, 1));
        // Starts at 0.5 s, when the cat's 0.5 s slide-in has finished.
        _dropSequence.Insert(0.5f, _bubbleCanvasGroup.DOFade(1, 0.5f));

        _dropSequence.OnComplete(() =>
        {
            _completeCanvasGroup.gameObject.SetActive(false);
        });
        
        // A fresh VisualizeDrop, so the next purchase does not reuse the finished drop's state.
        _vDrop = new VisualizeDrop();
        _dropLayoutGroup.enabled = true;
        
        foreach (var skinChest in _skinChests)
        {
            skinChest.Reload();
        }
        
        Main.SetCloseOnBackKeyState(false);
        
        if(OnEndDropAction != null)
        {
            OnEndDropAction();
        }
    }

    /// <summary>
    /// Subscribed in OnInternetSuccess. It unsubscribes at once so each attempt is handled a single
    /// time. On failure or cancel it restores the chest listeners and runs OnDropEnd to reset the
    /// UI and the back-key state.
    /// </summary>
    private void PurchaseFinished(int bankId, string storeSpecificId, PurchaseResult result)
    {
        BankLibItem offerItem = _currentChestInBuyProcess.BankLibItem;
        
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;

        switch (result)
        {
            case PurchaseResult.success:
            {
                Debug.Log("BirdSpecialOffer window buy success");

                if (offerItem != null)
                {
                    StartDrop();
                    _currentChestInBuyProcess.AfterBuy();
                    
                    LogManager.Instance.Table.AddPayment(offerItem.id, offerItem.amount, LogManager.Instance.Table.GetPlace());
                    LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.SkinChest, offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.buy);
                    
                    UserData.Instance.SetNonSyncBilling(offerItem);
                    AudioManager.Instance.PlaySound("buy", false, 0.05f);
                }

                break;
            }
            case PurchaseResult.failure:
                Debug.Log("PurchaseResult.failure");
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.SkinChest, offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.fail);
                OnDropEnd();
                break;
            case PurchaseResult.cancel:
                Debug.Log("PurchaseResult.cancel");
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.SkinChest, offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.close);
                OnDropEnd();
                break;
        }
    }

    /// <summary>
    /// Chooses the drop list. The default comes from CalculateDropDataForItem. The tutorial flag
    /// overrides it with tutorDrop. Otherwise, on the first open of this chest id, Rare and Great
    /// chests use their configured lists and other types keep the calculated one.
    /// </summary>
    private void StartDrop()
    {
        var dropData = _currentChestInBuyProcess.CalculateDropDataForItem();
        if (IsTutorialDrop) //  Для обучавшихся выдаем сэп скины
        {
            dropData = SettingsLibrary.Instance.client.skins.tutorDrop.ToList();
        }
        else if(UserData.Instance.chestSkin.IsFirstOpen(_currentChestInBuyProcess.ChestId)) //  Для не обучавшихся в первом открытии выдаем списки
        {
            switch(_currentChestInBuyProcess.Type)
            {
                case SkinChestLibrary.ChestType.Rare:
                    dropData = SettingsLibrary.Instance.client.skins.rareChestDrop.ToList();
                    break;
                case SkinChestLibrary.ChestType.Great:
                    dropData = SettingsLibrary.Instance.client.skins.greatChestDrop.ToList();
                    break;
            }
        }
        
        // OnDropEnd is handed to the drop as its finish callback, and the drop is saved before the
        // opening animation starts.
        _vDrop.Load(_dropLayoutGroup, dropData,
            OnDropEnd);
        
        _vDrop.SaveDrop(true);
        ShowCompleteDrop(_currentChestInBuyProcess);
    }

    /// <summary>
    /// Starts a purchase for the chest that was tapped. All chest listeners are removed so another
    /// chest cannot start a purchase meanwhile; the failure paths bring them back through
    /// ReturnButtonListeners.
    /// </summary>
    public void OnBuy(SkinChestController chest)
    {
        Main.SetCloseOnBackKeyState(true);
        _currentChestInBuyProcess = chest;
        RemoveButtonListeners();
        // A chest with a MarketLibItem is paid in in-game money. Any other chest goes to a
        // real-money purchase after an internet check.
        if (_currentChestInBuyProcess.MarketLibItem != null)
        {
            // IsFree lets the drop start even when the balance does not cover the price.
            if (UserData.Instance.money.TestCovers(_currentChestInBuyProcess.MarketLibItem.Price) || _currentChestInBuyProcess.IsFree)
            {
                UserData.Instance.money.SubtractMoney(_currentChestInBuyProcess.MarketLibItem.Price);
                _currentChestInBuyProcess.AfterBuy();
                StartDrop();
            }
            else
            {
                Main.SetCloseOnBackKeyState(false);
                // The back-key state is reset before the keys window opens. On close,
                // OnNoCurrencyWindowClose refreshes the hard money panel and restores the chest
                // listeners.
                WindowsManager.Instance.ShowKeysWindow(OnNoCurrencyWindowClose);
            }    
        }
        else
        {
            Garmerel.Native.Crossplatform.DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
        }
    }

    private void OnInternetSuccess()
    {
        var offerItem = _currentChestInBuyProcess.BankLibItem;
        // With no bank item there is nothing to buy, so the listeners come back and the purchase
        // stops.
        if (offerItem == null)
        {
            Debug.Log("### Buy skinChestController _bankLibItem NULL");
            ReturnButtonListeners();
            return;
        }
        
        if (IAPManager.Instance.IsInitialized())
        {
            // Unsubscribing before subscribing keeps one PurchaseFinished handler across repeated
            // attempts.
            IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
            IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;

            IAPManager.Instance.Buy(offerItem.StoreIdentifier, offerItem.id);
        }
        else
        {
            // An IAP manager that is not initialized is treated like a failed internet check.
            OnInternetFail();
        }
    }
    
    private void OnInternetFail()
    {
        ReturnButtonListeners();
        WindowsManager.Instance.ShowAlertNoInternetWindow();
    }
        
    private void OnNoCurrencyWindowClose()
    {
        LocationUI.ShowHardMoneyPanel(0);
        ReturnButtonListeners();
    }
        
    private void ReturnButtonListeners()
    {
        foreach (var skinChest in _skinChests)
        {
            skinChest.AddListeners();
        }
    }
    
    private void RemoveButtonListeners()
    {
        foreach (var skinChest in _skinChests)
        {
            skinChest.RemoveListeners();
        }
    }

    /// <summary>
    /// Hides only the panels that Start reported as shown.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();
        if (wasShowedSoft)
        {
            LocationUI.HideSoftMoneyPanel();
        }
        
        if(wasShowedHard)
        {
            LocationUI.HideHardMoneyPanel();
        }
    }

    /// <summary>
    /// Hides every chest at once with Hide(0), fades out the body, back button, cat and bubble, and
    /// clears all close-button listeners. OnAboutClose adds Close back and calls OnDropEnd to
    /// restore the view.
    /// </summary>
    public void OnAboutOpen()
    {
        Main.SetCloseOnBackKeyState(true);
        _closeBtn.onClick.RemoveAllListeners();

        foreach (var skinChest in _skinChests)
        {
            skinChest.RemoveListeners();
            skinChest.Hide(0);
        }
        
        if (_dropSequence != null)
        {
            _dropSequence.Kill();
        }
            
        _dropSequence = DOTween.Sequence();

        _dropSequence.Insert(0, _backButtonCanvasGroup.DOFade(0f, 0.5f));
        _dropSequence.Insert(0, _bodyCanvasGroup.DOFade(0f, 0.5f));
        _dropSequence.Insert(0, _cat.DOAnchorPosX(-1250.0f, 0.3f));
        _dropSequence.Insert(0, _bubbleCanvasGroup.DOFade(0, 0.5f));
    }

    public void OnAboutClose()
    {
        Main.SetCloseOnBackKeyState(false);
        _closeBtn.onClick.RemoveAllListeners();
        _closeBtn.onClick.AddListener(Close);
        OnDropEnd();
    }
}
