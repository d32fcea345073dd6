/*
 * Shows the money box offer and sells it through in-app purchase. Load reads UserData's
 * moneyBoxOffer and clones the bank item from options[0]. It replaces that item's crystal currency
 * with the crystals collected, picks a stage from 0 to 3 by how full the box is, and shows that
 * stage's objects and texts. ChangeShowingData sets the price, preferring the store's localized
 * price. If the product or price is missing, it sets _offerItem to null, and Show then closes the
 * window. A purchase runs through OnBuy, an internet check, IAPManager.Buy and PurchaseFinished,
 * and Close also runs the optional callback from options[1].
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using ZalmeNex;
using Garmerel;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class MoneyBoxOfferWindow : WindowController
{
    [Header("Levels")]
    [SerializeField] private List<GameObject> _level0Objects;
    [SerializeField] private List<GameObject> _level1Objects;
    [SerializeField] private List<GameObject> _level2Objects;
    [SerializeField] private List<GameObject> _level3Objects;
    [Header("TextState")]
    [SerializeField] private Text _firstText;
    [SerializeField] private Text _secondText;
    [Header("Hint")]
    [SerializeField] private GameObject _hintObject;
    [SerializeField] private GameObject _crystalHintObject;
    [SerializeField] private Image _hintHider;
    [SerializeField] private RectTransform _hintBody;
    [SerializeField] private CanvasGroup _hintBodyCanvasGroup;
    [SerializeField] private Button _hintOpenBtn;
    [SerializeField] private Button _hintCloseBtn;
    [SerializeField] private TMPro.TMP_Text _hintTitle;
    [SerializeField] private Text _hintAbout;
    [Header("Other")]
    [SerializeField] private Animator _anim;
    [SerializeField] private TMPro.TMP_Text _title;
    [SerializeField] private Button _closeBtn;
    [SerializeField] private Button _buyBtn;
    [SerializeField] private TMPro.TMP_Text _crystalCount;
    [SerializeField] private Text _newPrice;
    [SerializeField] private CanvasGroup _bodyCanvasGroup;
    [SerializeField] private TMPro.TMP_Text _completeTitle;
    [SerializeField] private HorizontalLayoutGroup _dropLayoutGroup;
    [SerializeField] private Button _completeButton;
    [SerializeField] private CanvasGroup _completeCanvasGroup;
    [SerializeField] private GameObject _socialImage;
    [SerializeField] private Sprite _okImage;
    [SerializeField] private Sprite _vkImage;

    private VisualizeDrop _vDrop;
    /// <summary>
    /// Bank item built by DeepClone in Load. Set to null when no usable price is found, which Show
    /// and OnInternetSuccess check.
    /// </summary>
    private BankLibItem _offerItem;
    private decimal _price;
    /// <summary>
    /// Stage 0 to 3, set by SetStage and read by LoadObjectsByStage, SetText and the buy button
    /// setup.
    /// </summary>
    private int _stage;
    private MoneyBoxOfferData _moneyBoxOffer;
    private int _crystalCountToGive;
    private Action _callback;
    
    private void Start()
    {
        // Removing before adding keeps PurchaseFinished subscribed once, even if it was already
        // attached.
        _vDrop = new VisualizeDrop();
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
        IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;
    }

    public override void Load(object[] options)
    {
        _moneyBoxOffer = UserData.Instance.moneyBoxOffer;
        // A full box gives the offer's maximum limit instead of the current CrystalCount.
        _crystalCountToGive = _moneyBoxOffer.IsFull ? _moneyBoxOffer.GetMaxCrystalLimit() : _moneyBoxOffer.CrystalCount;

        if (!_moneyBoxOffer.IsActive)
        {
            Close();
            return;
        }

        // options must have at least one element. If it is not a BankLibItem, Load returns before
        // adding listeners or calling base.Load.
        var tmpItem = options[0] as BankLibItem;
        if (tmpItem == null)
            return;
        
        // The optional second option is cast directly, so it must be an Action or null.
        if (options.Length > 1)
            _callback = (Action) options[1];

        _offerItem = tmpItem.DeepClone();
            
        // Order matters: SetDrop uses _crystalCountToGive, and SetStage must run before
        // LoadObjectsByStage and SetText, which read _stage.
        SetDrop();
        SetStage();
        LoadObjectsByStage();
        SetText();
        // The crystal hint starts at zero scale; Show scales it up after a delay.
        _crystalHintObject.transform.localScale = Vector3.zero;
        ChangeShowingData();
        // ChangeShowingData may have cleared _offerItem. In that case no listeners are added and
        // base.Load is skipped, and Show closes the window.
        if (_offerItem == null)
            return;
        _closeBtn.onClick.AddListener(Close);
        _completeButton.onClick.AddListener(OnCompleteDrop);
        // Buying is enabled only at stage 2 or 3. Lower stages get a fully grayscale button with
        // no click listener.
        if (_stage > 1)
            _buyBtn.onClick.AddListener(OnBuy);
        else
            _buyBtn.GetComponent<UIGrayscaleShader>().Amount = 1;
        _hintOpenBtn.onClick.AddListener(OnAboutClick);
        _hintCloseBtn.onClick.AddListener(OnCloseAboutClick);
        base.Load();
    }

    private void SetDrop()
    {
        // Uses the first drop entry that has currency. If there is none, Find returns null and the
        // next access to drop.data throws.
        var drop = _offerItem.drop.Find(o => o.data.currency != null);
        var newCurrencies = new List<DropData.Data.DropDataCurrency>();
        // Every entry with currency id 2 is removed and a single one is appended with the crystals
        // to give. For example, [{1,50},{2,10}] with 120 crystals becomes [{1,50},{2,120}].
        const int oldCrystalId = 2;
        foreach (var curr in drop.data.currency)
        {
            if (curr.currency != oldCrystalId)
                newCurrencies.Add(curr);
        }
        newCurrencies.Add(new DropData.Data.DropDataCurrency{currency = oldCrystalId, count = _crystalCountToGive});
        
        drop.data.currency = newCurrencies.ToArray();
    }

    private void LoadObjectsByStage()
    {
        // All four lists are deactivated before the current one is activated. A _stage outside 0
        // to 3 would make the dictionary lookup throw.
        var stageLists = new Dictionary<int, List<GameObject>>();
        stageLists.Add(0, _level0Objects);
        stageLists.Add(1, _level1Objects);
        stageLists.Add(2, _level2Objects);
        stageLists.Add(3, _level3Objects);
        
        foreach (var list in stageLists)
        {
            foreach (var obj in list.Value)
            {
                obj.SetActive(false);
            }
        }

        foreach (var obj in stageLists[_stage])
        {
            obj.SetActive(true);
        }
    }

    private void SetStage()
    {
        // Checks run from most to least full and the first match wins, so a full box is stage 3
        // even if IsHalf is also true.
        _stage = 0;
        if (_moneyBoxOffer.IsFull)
            _stage = 3;
        else if (_moneyBoxOffer.IsHalf)
            _stage = 2;
        else if (_moneyBoxOffer.IsFew)
            _stage = 1;
    }

    public override void Show()
    {
        base.Show();

        // Covers a Load that bailed out or found no store price: the window closes right after
        // base.Show.
        if (_offerItem == null)
        {
            Close();
            return;
        }
        
        ShowAnimForElement(_closeBtn.gameObject, 0.3f, null);
        _crystalHintObject.transform.DOScale(1, 0.3f).SetEase(Ease.OutBack, 2f).SetDelay(0.3f);
        PlayIdle();
    }

    private void OnDestroy()
    {
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
    }
    
    /// <summary>
    /// Acts on the result alone; bankId and storeSpecificId are not read.
    /// </summary>
    private void PurchaseFinished(int bankId, string storeSpecificId, PurchaseResult result)
    {
        switch (result)
        {
            case PurchaseResult.success:
                // Unsubscribes on success so later purchase events do not replay the drop.
                IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
                Debug.Log("BirdSpecialOffer window buy success");
                if (_offerItem != null)
                {
                    // The drop animation fills _dropLayoutGroup and calls OnDropEnd when finished,
                    // which fades the complete panel and closes the window.
                    _vDrop.Load(_dropLayoutGroup, _offerItem.drop, OnDropEnd, null, null);
                    _vDrop.SaveDrop();
                    _vDrop.StartDrop(0.3f, true, false);
                    LogManager.Instance.Table.AddPayment(_offerItem.id, _offerItem.amount);
                    LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.MoneyBox, _offerItem.id, 
                        LogTable.ActionLogTable.ActionLogTableStatus.buy, "map");
                    UserData.Instance.SetNonSyncBilling(_offerItem);
                    UserData.Instance.moneyBoxOffer.Purchase();
                    LocationScene.Instance.HideMoneyBox();
                    var ui = FindObjectOfType<LocationUI>();
                    if (ui != null)
                    {
                        ui.HideMoneyBoxOfferButton();
                    }
                    AudioManager.Instance.PlaySound("buy");
                    ShowCompleteDrop();
                }
                break;
            case PurchaseResult.failure:
                Debug.Log("PurchaseResult.failure");
                // Failure and cancel restore the buy and close listeners that OnBuy removed, then
                // log the popup status.
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.MoneyBox, _offerItem.id, 
                    LogTable.ActionLogTable.ActionLogTableStatus.fail, "map");
                break;
            case PurchaseResult.cancel:
                Debug.Log("PurchaseResult.cancel");
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.MoneyBox, _offerItem.id, 
                    LogTable.ActionLogTable.ActionLogTableStatus.close, "map");
                break;
        }
    }

    private void ShowCompleteDrop()
    {
        // Cross-fade: the body fades out over 1 s while the complete panel fades in over 1.5 s.
        _bodyCanvasGroup.DOFade(0, 1);
        _completeCanvasGroup.gameObject.SetActive(true);
        _completeCanvasGroup.DOFade(1, 1.5f);
    }

    /// <summary>
    /// Expects the listeners to have been removed by OnBuy first; otherwise each click would run
    /// its handler twice.
    /// </summary>
    private void ReturnButtonListeners()
    {
        _buyBtn.onClick.AddListener(OnBuy);
        _closeBtn.onClick.AddListener(Close);
    }
    
    private void OnDropEnd()
    {
        _completeCanvasGroup.DOFade(0, 1).OnComplete(Close);
    }
    
    private void SetText()
    {
        _title.text = Localization.Instance.locale.windows.moneyBoxOffer.title;
        _hintTitle.text = Localization.Instance.locale.windows.moneyBoxOffer.aboutTitle;
        _hintAbout.text = Localization.Instance.locale.windows.moneyBoxOffer.aboutText;
        _completeTitle.text = Localization.Instance.locale.windows.moneyBoxOffer.completeTitle;
        // Stage 3 hides the first text and shows the full-box text. Other stages prefix the
        // minimum limit, e.g. 50 gives "50 " plus secondText1.
        if (_stage == 3)
        {
            _firstText.gameObject.SetActive(false);
            _secondText.text = Localization.Instance.locale.windows.moneyBoxOffer.secondText2;
        }
        else
        {
            _firstText.text = Localization.Instance.locale.windows.moneyBoxOffer.firstText;
            _secondText.text = _moneyBoxOffer.GetMinCrystalLimit() + " " + Localization.Instance.locale.windows.moneyBoxOffer.secondText1;
        }
    }

    private void ChangeShowingData()
    {
        _crystalCount.text = _crystalCountToGive.ToString();
        // Default text is "$" plus the configured price. It is replaced by the store's localized
        // string once IAP is initialized.
        _newPrice.text = "$" + _offerItem.price;
        _price = (decimal)_offerItem.price;

        if (IAPManager.Instance.IsInitialized())
        {
            var product = IAPManager.Instance.storeController.products.WithStoreSpecificID(_offerItem.StoreIdentifier);
            // A missing product or empty localized price logs a warning and clears _offerItem,
            // which later makes Show close the window.
            if (product == null || product.metadata.localizedPriceString == string.Empty)
            {
                UnityEngine.Debug.LogWarning("MoneyBoxOffer: проблема с товаром в магазине");
                _offerItem = null;
                return;
            }

            _newPrice.text = product.metadata.localizedPriceString;
            _price = product.metadata.localizedPrice;
        }
        
        if (_newPrice.text.Equals(string.Empty))
        {
            UnityEngine.Debug.LogWarning("MoneyBoxOffer: цены нет");
            _offerItem = null;
            return;
        }

        try
        {
            string oldPrice = string.Empty;
            // Removes normal and non-breaking spaces from the displayed price, e.g. "1 299,00"
            // becomes "1299,00".
            _newPrice.text = _newPrice.text.Replace(" ", string.Empty);
            _newPrice.text = _newPrice.text.Replace("\u00A0", string.Empty);
            Regex rgx = new Regex("[\\d\\.,]");
            oldPrice = rgx.Replace(_newPrice.text, oldPrice);

            decimal calculatedPrice = _price * (decimal) _offerItem.fakePrice;
            calculatedPrice = Math.Round(calculatedPrice, 2, MidpointRounding.AwayFromZero);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("MoneyBoxOffer: " + e);
            UnityEngine.Debug.LogWarning("MoneyBoxOffer: проблема с приведением фейковой цены к правильному виду");
        }
    }
    
    /// <summary>
    /// Removing listeners blocks repeated taps and closing while the purchase runs. The internet
    /// check then routes to success or failure.
    /// </summary>
    private void OnBuy()
    {
        _buyBtn.onClick.RemoveAllListeners();
        _closeBtn.onClick.RemoveAllListeners();
        DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
    }

    private void OnInternetSuccess()
    {
        // Without an item, the listeners are restored so the window can still be closed.
        if (_offerItem == null)
        {
            Debug.Log("### Buy MoneyBoxOffer _offerItem NULL");
            ReturnButtonListeners();
            return;
        }

        Debug.Log("MoneyBoxOffer. storeId: " + _offerItem.StoreIdentifier + " bankId: " + _offerItem.id);
        // An uninitialized IAPManager is handled the same way as having no internet.
        if (IAPManager.Instance.IsInitialized())
            IAPManager.Instance.Buy(_offerItem.StoreIdentifier, _offerItem.id);
        else
            OnInternetFail();
    }

    private void OnInternetFail()
    {
        ReturnButtonListeners();
        WindowsManager.Instance.ShowAlertNoInternetWindow();
    }

    private void OnCompleteDrop()
    {
        if (_vDrop != null)
        {
            // The listener is removed before DropEnd so a second tap cannot end the drop again.
            _completeButton.onClick.RemoveAllListeners();
            _vDrop.DropEnd();
        }
    }
    
    public void PlayIdle()
    {
        // The idle loop starts only for items with a positive amount.
        if (_offerItem.amount > 0)
        {
            _anim.Play("idle");
            StartCoroutine(PlayIdleCoroutine());
        }
    }
    
    /// <summary>
    /// Plays idle again after a random 3 to 10 s, then starts a new copy of itself. Unity stops it
    /// when the object is disabled or destroyed.
    /// </summary>
    System.Collections.IEnumerator PlayIdleCoroutine()
    {   
        if (_anim == null)
        {
            yield break;
        }
        yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 10f));
        _anim.Play("idle");
        StartCoroutine(PlayIdleCoroutine());
    }
    
    private void SetSocialImage()
    {
        _socialImage.SetActive(true);
    }

    private void OnAboutClick()
    {
        // The open listener is removed while the hint is shown and re-added by OnCloseAboutClick
        // only after its scale-out finishes. DOKill stops any close tweens that are still running.
        _hintOpenBtn.onClick.RemoveAllListeners();
        _hintBody.localScale = Vector3.zero;
        _hintBodyCanvasGroup.alpha = 0;
        _hintObject.SetActive(true);
        _hintHider.DOKill();
        _hintHider.DOFade(0.4f, 0.25f);
        _hintBodyCanvasGroup.DOFade(1, 0.25f);
        _hintBody.DOKill();
        _hintBody.DOScale(1, 0.3f).SetEase(Ease.OutBack);
    }

    private void OnCloseAboutClick()
    {
        _hintHider.DOKill();
        _hintHider.DOFade(0, 0.25f);
        _hintBodyCanvasGroup.DOFade(0, 0.25f).SetDelay(0.1f);
        _hintBody.DOKill();
        _hintBody.DOScale(0, 0.3f).SetEase(Ease.InBack).OnComplete(() =>
        {
            _hintObject.SetActive(false);
            _hintOpenBtn.onClick.AddListener(OnAboutClick);
        });
    }
    
    /// <summary>
    /// Every close path, including an inactive offer in Load, also runs the callback passed in
    /// options[1].
    /// </summary>
    public override void Close()
    {
        base.Close();
        if(_callback != null)
            _callback();
    }
}
