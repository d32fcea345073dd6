/*
 * Shows a discounted store offer built from a cloned bank item, and on a successful purchase plays
 * its reward drop and a completion panel before closing. Load reads the options array, picks the
 * log popup kind and fills the texts. ChangeShowingData then resolves the prices and may clear the
 * item; button listeners and boost slots are set up only if the item is still there. Show closes
 * at once when no item is left. The buy button checks connectivity and then asks IAPManager to
 * buy, and PurchaseFinished, subscribed in Start, reacts to the store result. OnDropEnd fades the
 * completion panel and closes, and OnClose runs the callback given to Load.
 */
using Garmerel.Native.Crossplatform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using ZalmeNex;
using UnityEngine;
using UnityEngine.UI;

public class FailSpecialOfferWindow : WindowController
{
    [SerializeField]
    private Animator _anim;
    [SerializeField]
    private TMPro.TMP_Text _title;
    [SerializeField]
    private Text _bubbleText;
    [SerializeField]
    private Button _closeBtn;
    [SerializeField]
    private Button _buyBtn;
    [SerializeField]
    private List<Transform> _offerBoosts = new List<Transform>();
    [SerializeField]
    private Transform _boostsPlace;

    [SerializeField]
    private GameObject _chest;
    [SerializeField]
    private TMPro.TMP_Text _crystalCount;
    [SerializeField]
    private Text _oldPrice;
    [SerializeField]
    private Text _newPrice;
    [SerializeField]
    private Transform _rays;

    [SerializeField]
    private CanvasGroup _bodyCanvasGroup;
    [SerializeField]
    private TMPro.TMP_Text _completeTitle;
    [SerializeField]
    private HorizontalLayoutGroup _dropLayoutGroup;
    [SerializeField]
    private Button _completeButton;
    [SerializeField]
    private CanvasGroup _completeCanvasGroup;

    [SerializeField]
    private Sprite _okImage;
    [SerializeField]
    private Sprite _vkImage;
    [SerializeField]
    private Image _socialImage;
    [SerializeField]
    private GameObject _petSkin;
    [SerializeField]
    private Transform _plus;


    /// <summary>
    /// Set from options[3]. It switches to the new-window boost layout with the pet skin, and after
    /// a purchase it hides the event buttons on LocationUI and EventUI.
    /// </summary>
    private bool _isEvent = false;
    /// <summary>
    /// Read from options[4] and used only to choose _popup. Load does not reset it, so without
    /// options[4] it keeps whatever value it already had.
    /// </summary>
    private BankLibrary.Type _bankType;
    /// <summary>
    /// Popup kind passed to the action log on buy and on cancel.
    /// </summary>
    private LogTable.ActionLogTable.PopupWindow _popup;
    /// <summary>
    /// Created in Start; it plays the purchased drop into _dropLayoutGroup and reports the end
    /// through OnDropEnd.
    /// </summary>
    private VisualizeDrop _vDrop;
    /// <summary>
    /// Clone of the item given to Load. Null means there is no usable offer, and ChangeShowingData
    /// sets it to null when no price can be resolved.
    /// </summary>
    private BankLibItem _offerItem;
    /// <summary>
    /// Numeric base for the crossed-out old price: the store's localized price when the store is
    /// initialized, otherwise the library price.
    /// </summary>
    private decimal _price;
    private Action _callback;

    #region UNITY_CALLBACKS

    private void Start()
    {
        _vDrop = new VisualizeDrop();
        // Stays subscribed for the window's lifetime and is removed in OnDestroy. The handler does
        // not compare bankId or storeSpecificId with the offer, so it reacts to every processed
        // purchase.
        IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;
    }

    private void OnDestroy()
    {
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
    }

    #endregion

    #region PRIVATE_METHODS

    private void PurchaseFinished(int bankId, string storeSpecificId, PurchaseResult result)
    {
        switch (result)
        {
            case PurchaseResult.success:
                Debug.Log("Special offer window buy success");
                if (_offerItem != null)
                {
                    // The close button is disabled while the drop plays; the back-key state set
                    // here is set back to false in OnDropEnd.
                    _closeBtn.interactable = false;
                    Main.SetCloseOnBackKeyState(true);
                    // Runs before _vDrop.Load so that the crystal amount is part of the drop that
                    // is shown and saved.
                    TryAddCrystalToDrop();
                    _vDrop.Load(_dropLayoutGroup, _offerItem.drop, OnDropEnd);
                    _vDrop.SaveDrop(false);
                    _vDrop.StartDrop();
                    LogManager.Instance.Table.AddPayment(_offerItem.id, _offerItem.amount,
                        LogManager.Instance.Table.GetPlace());
                    LogManager.Instance.Table.AddPopup(_popup, _offerItem.id,
                        LogTable.ActionLogTable.ActionLogTableStatus.buy, "map");
                    UserData.Instance.specialOffer.Purchase();
                    AudioManager.Instance.PlaySound("buy");
                    ShowCompleteDrop();
                    if (_isEvent)
                    {
                        var ui = FindObjectOfType<LocationUI>();
                        if (ui != null)
                        {
                            ui.HideHalloweenButton();
                            LocationUI.UpdateReminders();
                        }

                        var evui = FindObjectOfType<EventUI>();
                        if (evui != null)
                        {
                            evui.HideHalloweenButton();
                        }
                    }
                }

                // Server sync runs on every success, even when _offerItem is null.
                Garmerel.Server.RequestSync.Default();
                break;
            case PurchaseResult.failure:
                Debug.Log("PurchaseResult.failure");
                // Failure and cancel rebuild the button listeners so the player can retry or
                // close.
                ReturnButtonListeners();
                break;
            case PurchaseResult.cancel:
                Debug.Log("PurchaseResult.cancel");
                ReturnButtonListeners();
                if (_offerItem != null)
                {
                    LogManager.Instance.Table.AddPopup(_popup, _offerItem.id,
                        LogTable.ActionLogTable.ActionLogTableStatus.close, "map");
                }
                break;
        }
    }

    /// <summary>
    /// Appends the offer's crystal amount as an extra currency drop entry; for example, amount 500
    /// adds one entry of 500 CRYSTALS. Nothing is added when the amount is 0 or less, or when the
    /// drop list is null.
    /// </summary>
    private void TryAddCrystalToDrop()
    {
        if (_offerItem.amount <= 0)
        {
            return;
        }

        DropData tmpDrop = new DropData
        {
            data = new DropData.Data
            {
                currency = new DropData.Data.DropDataCurrency[1]
            }
        };
        tmpDrop.data.currency[0] = new DropData.Data.DropDataCurrency
        {
            currency = Currencies.Currency.CRYSTALS,
            count = _offerItem.amount
        };
        if (_offerItem.drop != null)
        {
            _offerItem.drop.Add(tmpDrop);
        }
    }

    /// <summary>
    /// Cross-fades from the offer body to the completion panel. The body fades out over 1 s and the
    /// chest shrinks to zero. The panel is activated before its 1.5 s fade-in so that the fade is
    /// visible.
    /// </summary>
    private void ShowCompleteDrop()
    {
        _bodyCanvasGroup.DOFade(0.0f, 1.0f);
        if (_chest != null)
        {
            _chest.transform.DOScale(0.0f, 1.0f);
        }

        _completeCanvasGroup.gameObject.SetActive(true);
        _completeCanvasGroup.DOFade(1.0f, 1.5f);
    }

    /// <summary>
    /// Removing every listener before re-adding leaves each button with exactly one handler,
    /// however many times this runs.
    /// </summary>
    private void ReturnButtonListeners()
    {
        _buyBtn.onClick.RemoveAllListeners();
        _closeBtn.onClick.RemoveAllListeners();
        _buyBtn.onClick.AddListener(OnBuy);
        _closeBtn.onClick.AddListener(Close);
    }

    /// <summary>
    /// Closing waits for the 1 s fade-out of the completion panel.
    /// </summary>
    private void OnDropEnd()
    {
        Main.SetCloseOnBackKeyState(false);
        _completeCanvasGroup.DOFade(0.0f, 1.0f).OnComplete(Close);
    }

    #endregion

    #region PROTECTED_METHODS

    /// <summary>
    /// Options: [0] BankLibItem, [1] Action callback, [2] optional string[] with title, bubble and
    /// complete title at 0..2, [3] optional event flag, [4] optional bank type. A null item leaves
    /// the window unloaded, and Show closes it.
    /// </summary>
    public override void Load(object[] options)
    {
        var item = options[0] as BankLibItem;
        // The callback is stored before the null check, so even a window left unloaded runs it on
        // close.
        _callback = (Action)options[1];
        if (item == null)
        {
            return;
        }

        _offerItem = item.DeepClone();
        base.Load();
        string[] localinfo = null;
        // Entries past index 1 are optional; a shorter array or a null entry keeps the current
        // values. When given, localinfo needs at least three strings.
        if (options.Length > 2 && options[2] != null)
        {
            localinfo = (string[])options[2];
        }

        if (options.Length > 3 && options[3] != null)
        {
            _isEvent = (bool)options[3];
        }

        if (options.Length > 4 && options[4] != null)
        {
            _bankType = (BankLibrary.Type)options[4];
        }

        switch (_bankType)
        {
            case BankLibrary.Type.FailSpecialOffer:
                _popup = LogTable.ActionLogTable.PopupWindow.FailOffer;
                break;
            case BankLibrary.Type.SpecialOffer:
                _popup = LogTable.ActionLogTable.PopupWindow.Offer;
                break;
            case BankLibrary.Type.NewSpecialOffer:
                _popup = LogTable.ActionLogTable.PopupWindow.NewOffer;
                break;
            case BankLibrary.Type.Skin:
                _popup = LogTable.ActionLogTable.PopupWindow.SkinEventOffer;
                break;
            default:
                _popup = LogTable.ActionLogTable.PopupWindow.Bank;
                break;
        }

        Debug.Log("FailSpecialOfferWindow popup: " + _popup);

        // Each text falls back to the localized default when no localinfo is given.
        _title.text = localinfo != null
            ? localinfo[0]
            : Localization.Instance.locale.windows.failSpecialOffer.title;

        if (_bubbleText != null)
        {
            _bubbleText.text = localinfo != null
                ? localinfo[1]
                : Localization.Instance.locale.windows.failSpecialOffer.bubble;
        }

        _completeTitle.text = localinfo != null
            ? localinfo[2]
            : Localization.Instance.locale.windows.failSpecialOffer.completeTitle;
        // Must run before the listener setup: it may null _offerItem, in which case the window
        // gets no handlers or boosts and Show closes it.
        ChangeShowingData();
        if (_offerItem == null)
        {
            return;
        }

        _closeBtn.onClick.AddListener(Close);
        _buyBtn.onClick.AddListener(OnBuy);
        _completeButton.onClick.AddListener(OnCompleteDrop);

        Text buyButtonText = _buyBtn.GetComponentInChildren<Text>();
        if (buyButtonText != null)
        {
            buyButtonText.text = Localization.Instance.locale.client.bulbGet_reward;
        }

        // The new layout is used when the client setting asks for it, or for event offers.
        if (SettingsLibrary.Instance.client.newSpecialOffers.showNewWindow || _isEvent)
        {
            LoadBoostsForNewWindow();
        }
        else
        {
            LoadBoosts();
        }
    }

    public override void Show()
    {
        base.Show();
        // base.Show runs before this check, so a window whose price failed to resolve opens and
        // closes at once.
        if (_offerItem == null)
        {
            Close();
            return;
        }
        ShowAnimForElement(_closeBtn.gameObject, 0.45f, null, true);
        PlayIdle();
    }

    #endregion

    /// <summary>
    /// Обновляем информацию о кристаллах, если они есть, и цену.
    /// </summary>
    private void ChangeShowingData()
    {
        DropData.Data.DropDataCurrency imSet = null;
        // A positive item amount wins. Otherwise the count comes from the first drop entry that
        // has any currency, and only if that entry includes CRYSTALS. The drop list must be
        // non-null on this path.
        if (_offerItem.amount > 0)
        {
            _crystalCount.text = _offerItem.amount.ToString();
        }
        else
        {
            DropData dd = _offerItem.drop.Find(o => o.data.currency != null && o.data.currency.Length > 0);
            if (dd != null)
            {
                imSet = dd.data.currency.FirstOrDefault(o => o.currency == Currencies.Currency.CRYSTALS);
                if (imSet != null)
                {
                    _crystalCount.text = imSet.count.ToString();
                }
            }
        }

        //Извлекаем информацию из характеристик бандла
        _newPrice.text = "$ " + _offerItem.price;
        _price = (decimal)_offerItem.price;

        // When the store is ready, its localized price text and value replace the library price.
        if (IAPManager.Instance.IsInitialized())
        {
            var offerStoreData = IAPManager.Instance.storeController.products
                .WithStoreSpecificID(_offerItem.StoreIdentifier);

            // A missing product or an empty localized price means the offer cannot be sold, so the
            // item is cleared.
            if ((offerStoreData == null) || (offerStoreData.metadata.localizedPriceString == string.Empty))
            {
                Debug.LogWarning("FailSpecialOffer: проблема с товаром в магазине");
                _offerItem = null;
                return;
            }

            _newPrice.text = offerStoreData.metadata.localizedPriceString;
            _price = offerStoreData.metadata.localizedPrice;
        }

        if (_newPrice.text.Equals(string.Empty))
        {
            Debug.LogWarning("FailSpecialOffer: цены нет");
            _offerItem = null;
            return;
        }

        string currency = string.Empty;
        // Stripping digits, dots and commas leaves the currency part: "$ 4.99" leaves "$ " and
        // "4,99 €" leaves " €".
        Regex r = new Regex("[\\d\\.,]");
        currency = r.Replace(_newPrice.text, currency);

        try
        {
            // The old price is price × fakePrice, rounded to 2 places away from zero; for example,
            // 4.99 × 2 = 9.98. The currency goes in front when the price text starts with the
            // first currency character. An empty currency makes currency[0] throw, and the catch
            // shows "0".
            decimal fakePrice = _price * (decimal)_offerItem.fakePrice;
            fakePrice = (decimal)Math.Round(fakePrice, 2, MidpointRounding.AwayFromZero);
            _oldPrice.text = _newPrice.text.IndexOf(currency[0]) == 0 ? currency + fakePrice : fakePrice + currency;
        }
        catch (Exception e)
        {
            Debug.LogWarning("ФэилАкция: " + e);
            Debug.LogWarning("ФэилАкция: проблема с приведением фейковой цены к правильному виду");
            _oldPrice.text = "0";
        }

        // With neither a crystal amount nor a crystal drop, the chest and the crystal count are
        // hidden.
        if (_offerItem.amount == 0 && imSet == null)
        {
            //Не имеет отношения к кристаллам, так что можно удалить из окна
            if (_chest != null)
            {
                _chest.SetActive(false);
            }

            _crystalCount.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Загружаем бусты в окно.
    /// Дополнительно выравниваем их по центру, если не обрабатываем кристаллы.
    /// </summary>
    private void LoadBoosts()
    {
        // Places the filled slots at fixed coordinates, with one variant when the offer has
        // crystals (amount > 0) and another without. Four or more boosts keep the slots' current
        // positions. The switch indexes slots 0 to 2, so _offerBoosts needs at least three
        // entries.
        DropData.Data.DropDataBoost[] boostsList = UpdateBoostsData();
        if (boostsList.Length == 0)
        {
            return;
        }

        switch (boostsList.Length)
        {
            case 1:
                _offerBoosts[0].localPosition = _offerItem.amount > 0
                    ? new Vector2(0, 118.0f)
                    : new Vector2(0, -110.0f);
                _offerBoosts[1].gameObject.SetActive(false);
                _offerBoosts[2].gameObject.SetActive(false);
                break;
            case 2:
                _offerBoosts[0].localPosition = _offerItem.amount > 0
                    ? new Vector2(-155.0f, 70.0f)
                    : new Vector2(-100.0f, 50.0f);
                _offerBoosts[1].localPosition = _offerItem.amount > 0
                    ? new Vector2(155.0f, 70.0f)
                    : new Vector2(100.0f, 50.0f);
                _offerBoosts[2].gameObject.SetActive(false);

                // Without crystals, the two-boost layout also moves the rays, the price block and
                // the buy button.
                if (_offerItem.amount == 0)
                {
                    if (_rays != null)
                    {
                        _rays.transform.localPosition = new Vector2(_rays.transform.localPosition.x, 120.0f);
                    }

                    _oldPrice.transform.parent.localPosition = new Vector2(
                        _oldPrice.transform.parent.localPosition.x,
                        -90.0f);
                    _buyBtn.transform.localPosition = new Vector2(_buyBtn.transform.localPosition.x, -70.0f);
                }

                break;
            case 3:
                _offerBoosts[0].localPosition = _offerItem.amount > 0
                    ? new Vector2(-180.0f, 50.0f)
                    : new Vector2(-155.0f, 50.0f);
                _offerBoosts[1].localPosition = _offerItem.amount > 0
                    ? new Vector2(180.0f, 50.0f)
                    : new Vector2(155.0f, 50.0f);
                _offerBoosts[2].localPosition = _offerItem.amount > 0
                    ? new Vector2(0, 118.0f)
                    : new Vector2(0, -110.0f);
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Moves the whole boost container rather than each slot, lowering it to y 0 for three boosts.
    /// Event offers then place each slot, show the pet skin and move the plus sign.
    /// </summary>
    private void LoadBoostsForNewWindow()
    {
        DropData.Data.DropDataBoost[] boostsList = UpdateBoostsData();
        if (boostsList.Length == 0)
        {
            return;
        }

        switch (boostsList.Length)
        {
            case 1:
                _boostsPlace.localPosition = new Vector2(390.0f, 50.0f);
                _offerBoosts[1].gameObject.SetActive(false);
                _offerBoosts[2].gameObject.SetActive(false);
                break;
            case 2:
                _boostsPlace.localPosition = new Vector2(390.0f, 50.0f);
                _offerBoosts[2].gameObject.SetActive(false);
                break;
            case 3:
                _boostsPlace.localPosition = new Vector2(390.0f, 0.0f);
                break;
        }

        if (_isEvent)
        {
            _offerBoosts[0].transform.localPosition = new Vector2(-12, -165);
            _offerBoosts[1].transform.localPosition = new Vector2(108, -8);
            _offerBoosts[2].transform.localPosition = new Vector2(14, 170);
            _petSkin.transform.localPosition = new Vector2(-161, 17);
            _petSkin.SetActive(true);
            _plus.localPosition = new Vector2(13.5f, 10.5f);
        }
    }

    /// <summary>
    /// Loads boost data into the slots in order and activates them, using only the first drop entry
    /// that has boosts. Boosts beyond the number of slots are skipped but are still counted in the
    /// returned array, which the callers use to choose the layout. Returns an empty array when
    /// there is no item or no boost entry.
    /// </summary>
    private DropData.Data.DropDataBoost[] UpdateBoostsData()
    {
        if (_offerItem == null)
        {
            return new DropData.Data.DropDataBoost[] { };
        }

        DropData boosts = _offerItem.drop.Find(o => o.data.boost != null);
        if (boosts == null)
        {
            return new DropData.Data.DropDataBoost[] { };
        }

        DropData.Data.DropDataBoost[] boostsList = _offerItem.drop.Find(o => o.data.boost != null).data.boost;
        for (int i = 0; i < boostsList.Length; ++i)
        {
            if (i >= _offerBoosts.Count)
            {
                break;
            }

            var dropBoost = _offerBoosts[i].GetComponent<SpecialOfferBoost>();
            dropBoost.Load(boostsList[i]);
            _offerBoosts[i].gameObject.SetActive(true);
        }

        return boostsList;
    }

    /// <summary>
    /// The purchase starts only after the connectivity check, which continues in OnInternetSuccess
    /// or OnInternetFail.
    /// </summary>
    private void OnBuy()
    {
        DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
    }

    private void OnInternetSuccess()
    {
        if (_offerItem == null)
        {
            Debug.Log("### Buy failSpecialOffer _offerItem NULL");
            ReturnButtonListeners();
            return;
        }

        // A store that is not initialized is handled the same way as having no connection.
        if (IAPManager.Instance.IsInitialized())
        {
            IAPManager.Instance.Buy(_offerItem.StoreIdentifier, _offerItem.id);
        }
        else
        {
            OnInternetFail();
        }
    }

    private void OnInternetFail()
    {
        ReturnButtonListeners();
        WindowsManager.Instance.ShowAlertNoInternetWindow();
    }

    /// <summary>
    /// Lets the player skip the drop animation. The listener is removed first, so a second tap does
    /// nothing.
    /// </summary>
    private void OnCompleteDrop()
    {
        if (_vDrop != null)
        {
            _completeButton.onClick.RemoveAllListeners();
            _vDrop.DropEnd(true);
        }
    }

    /// <summary>
    /// The idle animation runs only for offers with a crystal amount. It relies on _offerItem being
    /// non-null, which Show ensures before calling it.
    /// </summary>
    public void PlayIdle()
    {
        if (_anim == null)
        {
            return;
        }

         if (_offerItem.amount > 0)
        {
            _anim.Play("idle");    
            StartCoroutine(PlayIdleCoroutine());
        }
    }

    /// <summary>
    /// Replays idle at random intervals of 3 to 10 s. Each pass starts a new coroutine, so the loop
    /// lasts until the object's coroutines stop.
    /// </summary>
    private IEnumerator PlayIdleCoroutine()
    {
        if (_anim == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(UnityEngine.Random.Range(3.0f, 10.0f));
        _anim.Play("idle");
        StartCoroutine(PlayIdleCoroutine());
    }
    protected override void OnClose()
    {
        base.OnClose();
        if (_callback != null)
        {
            _callback();
        }
    }
}
