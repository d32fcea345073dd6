/*
 * Shows a purchasable event offer built from the BankLibItem passed to Load, with localized texts
 * and a price taken from the store when IAP is initialized. If no price can be resolved, the offer
 * is set to null, and Show then closes the window. Pressing buy removes the button listeners,
 * checks the internet and calls IAPManager.Buy. The result comes back through the
 * OnPurchaseProcessed event subscribed in Start and is handled by PurchaseFinished. Success plays
 * a drop animation, records logs, hides event buttons and crossfades to the completion panel;
 * failure or cancel restores the listeners.
 */
using System;
using DG.Tweening;
using Garmerel.Native.Crossplatform;
using ZalmeNex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;


public class EventSkinOfferWindow : WindowController
{
    [SerializeField] private TMPro.TMP_Text _title;

    [SerializeField] private TMPro.TMP_Text _description0;

    [SerializeField] private TMPro.TMP_Text _description1;

    [SerializeField] private Button _closeBtn;

    [SerializeField] private Button _buyBtn;

    [SerializeField] private UnityEngine.UI.Text _newPrice;
    [SerializeField] private Transform _rays;
    
    [SerializeField] private TMPro.TMP_Text _completeTitle;
    [SerializeField] private HorizontalLayoutGroup _dropLayoutGroup;
    [SerializeField] private Button _completeButton;

    [SerializeField] private CanvasGroup _completeCanvasGroup;
    [SerializeField] private CanvasGroup _bodyCanvasGroup;

    [SerializeField] private GameObject _socialImage;
    [SerializeField] private GameObject _socialOldPriceImage;
    [SerializeField] private Sprite _okImage;
    [SerializeField] private Sprite _vkImage;

    /// <summary>
    /// When not null, it is scaled down to zero in ShowCompleteDrop.
    /// </summary>
    private GameObject _current;
    private VisualizeDrop _vDrop;
    
    /// <summary>
    /// Deep copy of the item given to Load. It is set to null when no price can be resolved; a null
    /// value makes Show close the window and OnInternetSuccess skip the purchase.
    /// </summary>
    private BankLibItem _offerItem;
    /// <summary>
    /// Holds the store's localized price when one is available, otherwise the item's own price.
    /// </summary>
    private decimal _price;
    private int _petId;

    private Action _onClose;

    private void Start()
    {
        _vDrop = new VisualizeDrop();

        // Removing before adding keeps at most one subscription of this handler on the singleton.
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
        IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;
    }

    public override void Load(object[] options)
    {
        // options[0] must be the BankLibItem and options[1] the close callback. Any other first
        // value returns before base.Load and before any listeners are attached.
        var item = options[0] as BankLibItem;
        
        if (item == null)
        {
            return;
        }

        _onClose = (Action) options[1];
        
        // A copy lets ChangeShowingData null or change the offer without touching the caller's
        // item.
        _offerItem = item.DeepClone();
        
        base.Load();

        SetText();
        ChangeShowingData();

        // Button listeners are attached only when the price check in ChangeShowingData kept the
        // offer.
        if (_offerItem == null)
        {
            return;
        }

        _closeBtn.onClick.AddListener(Close);
        _buyBtn.onClick.AddListener(OnBuy);
        _completeButton.onClick.AddListener(OnCompleteDrop);
    }

    public override void Show()
    {
        base.Show();
        
        if (_offerItem == null)
        {
            Close();
            return;
        }

        ShowAnimForElement(_closeBtn.gameObject);
    }

    private void OnDestroy()
    {
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
    }

    private void PurchaseFinished(int bankId, string storeSpecificId, PurchaseResult result)
    {
        switch (result)
        {
            case PurchaseResult.success:
                // Unsubscribing after success stops later purchase events from replaying the drop
                // in this window.
                IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;

                Debug.Log("EventSkinOffer window buy success");
                
                if (_offerItem != null)
                {
                    // The drop is loaded into the layout group, saved, then animated after a 0.3
                    // second delay; OnDropEnd runs when it finishes.
                    _vDrop.Load(_dropLayoutGroup, _offerItem.drop, OnDropEnd);
                    _vDrop.SaveDrop(false);
                    _vDrop.StartDrop(0.3f);

                    // Takes the first drop entry with a nonzero smallpet. If there is none, _petId
                    // keeps its previous value.
                    var petDrop = _offerItem.drop.Find(o => o.data.smallpet != 0);
                    
                    if (petDrop != null)
                    {
                        _petId = petDrop.data.smallpet;
                    }

                    LogManager.Instance.Table.AddPayment(_offerItem.id, _offerItem.amount);
                    LogManager.Instance.Table.AddPopup(
                        LogTable.ActionLogTable.PopupWindow.SkinEventOffer,
                        _offerItem.id,
                        LogTable.ActionLogTable.ActionLogTableStatus.buy);


                    UserData.Instance.SetNonSyncBilling(_offerItem);

                    var locationUI = FindObjectOfType<LocationUI>();
                    
                    if (locationUI != null)
                    {
                        locationUI.HideHalloweenButton();
                        LocationUI.UpdateReminders();
                    }

                    var eventUI = FindObjectOfType<EventUI>();
                    if (eventUI != null)
                    {
                        eventUI.HideHalloweenButton();
                    }

                    AudioManager.Instance.PlaySound("buy");

                    ShowCompleteDrop();
                }
                
                break;
            case PurchaseResult.failure:
                Debug.Log("PurchaseResult.failure");
                // Restores the listeners that OnBuy removed, so the player can retry or close.
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.SkinEventOffer,
                                                   _offerItem.id,
                                                   LogTable.ActionLogTable.ActionLogTableStatus.fail);
                break;
            case PurchaseResult.cancel:
                Debug.Log("PurchaseResult.cancel");
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.SkinEventOffer,
                                                   _offerItem.id,
                                                   LogTable.ActionLogTable.ActionLogTableStatus.close);
                break;
        }
    }

    /// <summary>
    /// Crossfade: the body fades out over 1 second, and the completion panel is activated before it
    /// fades in over 1.5 seconds.
    /// </summary>
    private void ShowCompleteDrop()
    {
        if (_current != null)
        {
            _current.transform.DOScale(0f, 1f);
        }

        _bodyCanvasGroup.DOFade(0f, 1f);

        _completeCanvasGroup.gameObject.SetActive(true);
        _completeCanvasGroup.DOFade(1, 1.5f);
    }

    private void ReturnButtonListeners()
    {
        // Only buy and close are re-added; the complete button is not touched here.
        _buyBtn.onClick.AddListener(OnBuy);
        _closeBtn.onClick.AddListener(Close);
    }
    
    private void OnDropEnd()
    {
        // Fades the completion panel out over 1 second, then closes the window, which also runs
        // the callback from Load.
        _completeCanvasGroup.DOFade(0, 1f).OnComplete(Close);
    }

    private void SetText()
    {
        _title.text = Localization.Instance.locale.windows.eventSkinOffer.title;
        _completeTitle.text = Localization.Instance.locale.windows.birdSpecialOffer.completeTitle;

        _description0.text = Localization.Instance.locale.windows.eventSkinOffer.description;
        _description1.text = Localization.Instance.locale.windows.eventSkinOffer.description2;
    }

    private void ChangeShowingData()
    {
        // Fallback text from the item price, for example 4.99 gives "$4.99". When IAP is
        // initialized, the store's localized string replaces it.
        _newPrice.text = "$" + _offerItem.price;
        _price = (decimal) _offerItem.price;

        if (IAPManager.Instance.IsInitialized())
        {
            var product = IAPManager.Instance.storeController.products.WithStoreSpecificID(_offerItem.StoreIdentifier);

            // A missing product or an empty localized price string drops the offer.
            if (product == null || product.metadata.localizedPriceString == string.Empty)
            {
                Debug.LogWarning("FirstPaySpecialOffer: проблема с товаром в магазине");
                _offerItem = null;
                return;
            }

            _newPrice.text = product.metadata.localizedPriceString;
            _price = product.metadata.localizedPrice;
        }

        // Checks the final text, whichever source set it.
        if (_newPrice.text.Equals(string.Empty))
        {
            Debug.LogWarning("EventSkinOfferWindow: цены нет");
            _offerItem = null;
            return;
        }
    }

    private void OnBuy()
    {
        // Clearing both buttons stops repeated purchases or closing while the check and purchase
        // are pending. ReturnButtonListeners restores them on failure, cancel or no internet.
        _buyBtn.onClick.RemoveAllListeners();
        _closeBtn.onClick.RemoveAllListeners();

        DeviceInfo.CheckInternet(
            OnInternetSuccess,
            OnInternetFail);
    }
    
    private void OnInternetSuccess()
    {
        if (_offerItem == null)
        {
            ReturnButtonListeners();
            return;
        }

        if (IAPManager.Instance.IsInitialized())
        {
            IAPManager.Instance.Buy(_offerItem.StoreIdentifier, _offerItem.id);
        }
        else
        {
            // Uninitialized IAP is handled the same way as no connection: the listeners come back
            // and the no-internet alert is shown.
            OnInternetFail();
        }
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
            // Removing the listener first keeps a second tap from calling DropEnd again.
            _completeButton.onClick.RemoveAllListeners();
            _vDrop.DropEnd(true);
        }
    }

    private void SetSocialImage()
    {
        _socialImage.SetActive(true);
        _socialOldPriceImage.SetActive(true);
    }
    
    /// <summary>
    /// The callback from Load runs after the base window has closed.
    /// </summary>
    public override void Close()
    {
        base.Close();
        _onClose?.Invoke();
    }
}
