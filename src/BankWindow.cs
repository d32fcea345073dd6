/*
 * Runs the in-app purchase shop window. Load reads a close callback and a placement tag, fills the
 * item slots and the optional special offer with store prices, and Show slides them in with a
 * staggered DOTween sequence. Clicking an item strips every button listener through
 * RemoveAllListeneres, so a second tap cannot start another purchase. PurchaseFinished is
 * subscribed to IAPManager while the window exists; it credits the bought item, logs it and
 * restores the listeners. StartUpdateTime adds a timer that restores the listeners after about 21
 * seconds if no purchase result has done so.
 */
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Purchasing;

public class BankWindow : WindowController
{
    [SerializeField] private GameObject _cat;
    [SerializeField] private Text _title;
    [SerializeField] private Button _closeBtn;
    [SerializeField] private List<BankWindowItem> _items;
    [SerializeField] private GameObject _itemPrefab;
    [SerializeField] private BankWindowOffer _itemOffer;
    [SerializeField] private Sprite _okImage;
    [SerializeField] private Sprite _vkImage;
    private Action _onCloseCallback;
    /// <summary>
    /// Set by the callback every item invokes after a purchase attempt; when true, OnClose does not
    /// log a plain close.
    /// </summary>
    private bool _itemsClicked = false;
    /// <summary>
    /// Placement tag taken from Load's second option and attached to each popup log entry.
    /// </summary>
    private string _place = null;
    private Sprite _socialImage;
    private BankLibItem _purchasingBankItem;

    private bool buying;
    /// <summary>
    /// True while the buttons carry their click listeners; cleared by RemoveAllListeneres and read
    /// by the timeout coroutines.
    /// </summary>
    private bool haveListeners;
    /// <summary>
    /// Seconds counted by StartTimer; it starts at -1, so the loop allows 21 one-second waits.
    /// </summary>
    private int waitTime;

    #region Callbacks

    private void Start()
    {
        // Subscribed here and removed in OnDestroy, so purchase results reach the window only
        // while it exists.
        IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;
        buying = false;
    }

    private void OnDestroy()
    {
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
    }
    #endregion

    /// <summary>
    /// The item is looked up by bank id and then by store id, so a result whose bank id is unknown
    /// can still be credited.
    /// </summary>
    private void PurchaseFinished(int bankId, string storeSpecificId, PurchaseResult result)
    {
        var preIten = BankLibrary.Instance.GetItem(bankId);
        if (preIten == null)
        {
            Debug.LogErrorFormat("BankWindow PurchaseFinished bankItemError: bankItem with id {0} not found, try find by storeSpecificId: {1} ", bankId, storeSpecificId);
            preIten = BankLibrary.Instance.GetItemByStoreId(storeSpecificId);
        }

        bool hasOfferClosed = false;

        switch (result)
        {
            case PurchaseResult.success:
                Debug.Log("Bank window buy success");
                if (preIten != null)
                {
                    // Credits the item's currency, then the first drop entry that carries boosts;
                    // other drop entries are not applied here.
                    UserData.Instance.money.AddCount(preIten.currency, preIten.amount, true);
                    if (preIten.drop != null)
                    {
                        DropData dropDataBoost = preIten.drop.Find(o => o.data.boost != null);
                        if (dropDataBoost != null)
                        {
                            UserData.Instance.AddBoosts(dropDataBoost, true);
                        }
                    }

                    // The event id is the current level's id only when a level screen is open on a
                    // level of type "event"; otherwise it is 0.
                    var eventId = LevelScreen.Instance != null && LevelScreen.Instance.Level.LibItem.Type == "event" ? LevelScreen.Instance.Level.LibItem.id : 0;
                    LogManager.Instance.Table.AddPayment(preIten.id, preIten.amount, LogManager.Instance.Table.GetPlace(), eventId);
                    LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, preIten.id, LogTable.ActionLogTable.ActionLogTableStatus.buy, _place);
                    UserData.Instance.SetNonSyncBilling(preIten);
                    // These item types finish the special offer, and the offer's listener is not
                    // restored below.
                    if (preIten.type == 3 || preIten.type == 5)
                    {
                        hasOfferClosed = true;
                        _itemOffer.Finish();
                    }
                }

                 // The sound plays on success even when no item could be resolved.
                 AudioManager.Instance.PlaySound("buy",false,0.05f);
                break;
            case PurchaseResult.failure:
                Debug.LogError("PurchaseResult.failure");
                break;
            case PurchaseResult.cancel:
                Debug.Log("PurchaseResult.cancel");
                // A cancel logs a close popup, with id 0 when the item was not found.
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, preIten != null ? preIten.id : 0, LogTable.ActionLogTable.ActionLogTableStatus.close, _place);
                break;
            default:
                break;
        }

        // Runs for every result and undoes the RemoveAllListeneres done by the clicked item; an
        // offer that has been bought stays unclickable.
        SetAllListeners(!hasOfferClosed);
    }

    /// <summary>
    /// Expects options[0] to be an Action, which may be null, run on close, and options[1] to be
    /// the placement; with fewer than two options this throws.
    /// </summary>
    public override void Load(params object[] options)
    {
        base.Load();
        this.transform.parent.GetComponent<Canvas>().worldCamera =  CameraHelper.GetUiCamera();
        _onCloseCallback = (Action)options[0];
        _place = options[1].ToString();

        _closeBtn.onClick.AddListener(Close);
        _closeBtn.GetComponentInChildren<Text>().text = Localization.Instance.locale.windows.bank.backBtn;
        // The close button and the cat start at these positions; Show tweens them in and
        // CloseAnimation tweens them back to the same values.
        _closeBtn.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-160, -75);

        _cat.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(1700, -485);
        SettingItems();
    }

    private void SettingItems()
    {
        // The list is copied before sorting, so the library's own list keeps its order.
        List<BankLibItem> tempList = new List<BankLibItem>(BankLibrary.Instance.Items);
        tempList.Sort(CompareBankItems);

        // Loads only as many slots as there are both items and slots. For example, 8 library items
        // and 6 slots load the 6 lowest order values.
        for (int i = 0, count = tempList.Count < _items.Count ? tempList.Count : _items.Count; i < count; i++)
        {
            string priceWithLocalize = SetPriceWithLocalizeToItem(tempList[i]);
            decimal priceWithItem = SetPriceWithItem(tempList[i]);
            _items[i].Load(tempList[i], priceWithLocalize, priceWithItem, (str) =>
            {
                _itemsClicked = true;
            }, this, _socialImage);
            // Each item starts at y 500, and Show tweens it down to its row.
            _items[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(_items[i].GetComponent<RectTransform>().anchoredPosition.x, 500);
        }

        SettingOfferItem();
    }

    private void SettingOfferItem()
    {
        BankLibItem specialOfferItem = null;

        // The offer is hidden when the user's special offer is inactive or when no matching item
        // is found.
        if (!UserData.Instance.specialOffer.IsActive)
        {
            _itemOffer.gameObject.SetActive(false);
            return;
        }

        if (SettingsLibrary.Instance.client.newSpecialOffers.isOn)
        {
            specialOfferItem = UserData.Instance.specialOffer.OfferItem;
        }
        else
        {
            // Otherwise the first bank item with a boost drop that passes the user's targeting
            // check is used.
            specialOfferItem = BankLibrary.Instance.GetItemsWithDrop().FindAll(o =>
            {
                return o.drop.Find(b => b.data.boost != null) != null;
            }).Find(o =>
            {
                return UserData.Instance.CheckTargeting(o);
            });
        }

        if (specialOfferItem != null)
        {
            var priceWithLocalize = SetPriceWithLocalizeToItem(specialOfferItem);
            var priceWithItem = SetPriceWithItem(specialOfferItem);
            _itemOffer.Load(specialOfferItem, priceWithLocalize, priceWithItem, (str) =>
            {
                _itemsClicked = true;
            }, this, _socialImage);
        }
        else
        {
            _itemOffer.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// Until the store is initialized, the price is "$" plus the library price, so 4.99 shows
    /// "$4.99"; after that it is the store's localized string.
    /// </summary>
    private string SetPriceWithLocalizeToItem(BankLibItem item)
    {
        var priceWithLocalize = "$" + item.price;

        if (IAPManager.Instance.IsInitialized())
        {
            Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(item.StoreIdentifier);
            priceWithLocalize = product.metadata.localizedPriceString;
        }

        return priceWithLocalize;
    }

    /// <summary>
    /// Decimal counterpart of the price string, taken from the same source; the offer multiplies it
    /// to build its old price.
    /// </summary>
    private decimal SetPriceWithItem(BankLibItem item)
    {
        decimal actualPrice = (decimal)item.price;
        
        if (IAPManager.Instance.IsInitialized())
        {
            Product product = IAPManager.Instance.storeController.products.WithStoreSpecificID(item.StoreIdentifier);
            actualPrice = product.metadata.localizedPrice;
        }

        return actualPrice;
    }

    /// <summary>
    /// Sorts ascending by order, so lower values fill the first slots.
    /// </summary>
    private int CompareBankItems(BankLibItem one, BankLibItem two)
    {
        return one.order.CompareTo(two.order);
    }

    public override void Show()
    {
        base.Show();
        Debug.Log("Bank window open");

        // Tweens are inserted at staggered start times. The offer starts at 0.1 s, then the items
        // from last index to first, each 0.1 s later. With 6 items, index 5 starts at 0.2 s and
        // index 0 at 0.7 s.
        Sequence mySequence = DOTween.Sequence();
        float time = 0.1f;

        if (_itemOffer != null && _itemOffer.gameObject.activeSelf)
        {
            mySequence.Insert(time, _itemOffer.GetComponent<RectTransform>().DOAnchorPosY(-775, 0.5f).SetEase(Ease.OutBack, 2f));
            _itemOffer.Show();
        }

        for (int i = _items.Count - 1; i >= 0; i--)
        {
            time += 0.1f;
            // Indices 0 to 2 land in the row at y -250; higher indices land in the row at -775,
            // alongside the offer.
            int posY = i > 2 ? -775 : -250;
            mySequence.Insert(time, _items[i].GetComponent<RectTransform>().DOAnchorPosY(posY, 0.5f).SetEase(Ease.OutBack, 2f));
            _items[i].Show();
        }

        // The close button starts together with index 0, and the cat follows 0.1 s later.
        mySequence.Insert(time, _closeBtn.GetComponent<RectTransform>().DOAnchorPosX(150, 0.5f).SetEase(Ease.OutBack, 2f));

        time += 0.1f;
        mySequence.Insert(time, _cat.GetComponent<RectTransform>().DOAnchorPosX(-300, 0.5f).SetEase(Ease.OutBack, 1f));

        // Runs on MainBehavior, so the coroutine keeps going even if this window's object is
        // deactivated first.
        MainBehavior.Instance.StartCoroutine(PlayIdle());

        EventUI eventUI = FindObjectOfType<EventUI>();
        if (eventUI != null)
        {
            eventUI.HideOfferTimer();
        }
    }

    IEnumerator PlayIdle()
    {
        yield return new WaitForSeconds(1.2f);

        if (_itemOffer != null && _itemOffer.gameObject.activeSelf)
        {
            _itemOffer.PlayIdle();
        }

        for (int i = _items.Count - 1; i >= 0; i--)
            {
            _items[i].PlayIdle();
        }
    }

    protected override void CloseAnimation(Action onAnimateComplete)
    {
        // The base's completion callback fires when the 0.3 s close-button tween ends; the other
        // tweens are not awaited.
        _closeBtn.GetComponent<RectTransform>().DOAnchorPosX(-160, 0.3f).OnComplete(() => { onAnimateComplete.Invoke(); });
        _cat.GetComponent<RectTransform>().DOAnchorPosX(1700, 0.3f);

        foreach (BankWindowItem item in _items)
        {
            item.GetComponent<RectTransform>().DOAnchorPosY(1300, 0.5f);
        }
        _itemOffer.GetComponent<RectTransform>().DOAnchorPosY(1300, 0.5f);

        // The close callback runs at once, before any of these tweens finish.
        if (_onCloseCallback != null)
        {
            _onCloseCallback.Invoke();
        }
    }

    /// <summary>
    /// Items call this on click, so no button responds while a purchase is pending, the close
    /// button included.
    /// </summary>
    public void RemoveAllListeneres()
    {
        haveListeners = false;
        foreach (BankWindowItem item in _items)
        {
            item.RemoveListener();
        }
        _itemOffer.RemoveListener();
        _closeBtn.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Removes first, so repeated calls never stack duplicate listeners; pass false to keep the
    /// offer unclickable.
    /// </summary>
    public void SetAllListeners(bool needOfferListener = true)
    {
        RemoveAllListeneres();

        haveListeners = true;

        foreach (BankWindowItem item in _items)
        {
            item.SetListener();
        }
        if (needOfferListener)
        {
            _itemOffer.SetListener();
        }
        _closeBtn.onClick.AddListener(Close);
    }

    protected override void OnClose()
    {
        base.OnClose();

        // A plain close is logged only when no item's callback has run; purchases and cancels are
        // logged in PurchaseFinished.
        if (!_itemsClicked)
        {
            LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, 0, LogTable.ActionLogTable.ActionLogTableStatus.close, _place);
        }
    }



    /// <summary>
    /// TimeReport waits while buying is true. StartTimer clears buying after at most 21 seconds, or
    /// as soon as listeners are back. TimeReport then restores the listeners if they are still
    /// missing.
    /// </summary>
    public void StartUpdateTime()
    {
        Debug.Log("StartUpdateTime"); 
        
        buying = true; 
        waitTime = -1;
        StartCoroutine(TimeReport());
        
        StartCoroutine(StartTimer());
    }

    IEnumerator TimeReport()
    {
        while (buying)
        {
            yield return null;
        }

        // Skipped when PurchaseFinished has already restored the listeners.
        if (!haveListeners)
        {
            SetAllListeners();
        }
    }

    IEnumerator StartTimer()
    {
        // waitTime runs from -1 through 19 before the check fails, giving 21 one-second waits;
        // restored listeners end the loop early.
        while (waitTime < 20 && !haveListeners)
        {
            waitTime++;
            yield return new WaitForSeconds(1f);
        }
        buying = false;
    }
}
