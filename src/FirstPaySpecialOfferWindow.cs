/*
 * Shows a one-time first-payment offer, runs its purchase and plays the reward drop. Load takes a
 * BankLibItem from options[0] and works on its DeepClone. It sets the text for the current pet and
 * builds the shown and crossed-out prices from store metadata. If the price cannot be shown, it
 * sets _offerItem to null, and Show then closes the window. Buying removes the button listeners,
 * checks the internet and calls IAPManager.Buy. PurchaseFinished, subscribed in Start, either
 * plays and saves the drop through VisualizeDrop or puts the listeners back. The complete button
 * ends the drop, which leads to OnDropEnd, closing the window and showing the pet in the location
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using ZalmeNex;
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using TMPro;

public class FirstPaySpecialOfferWindow : WindowController
{
    [SerializeField]
    private Animator _anim;
    [SerializeField]
    private TMP_Text _title;
    [SerializeField]
    private Text _bubbleText;
    [SerializeField]
    private Button _closeBtn;
    [SerializeField]
    private Button _buyBtn;
    [SerializeField]
    private List<Transform> _offerBoosts;
    [SerializeField]
    private Transform _boostsPlace;
    [SerializeField] 
    private Transform _birdInCage;
    [SerializeField] 
    private GameObject _chest;

    [SerializeField] 
    private Text _crystalCount;
    [SerializeField] 
    private Text _oldPrice;
    [SerializeField] 
    private Text _newPrice;
    [SerializeField] 
    private Transform _rays;
    [SerializeField]
    private CanvasGroup _bodyCanvasGroup;
    [SerializeField]
    private CanvasGroup _birdBubbleCanvasGroup;

    [SerializeField] 
    private TMP_Text _completeTitle;
    
    [SerializeField]
    private HorizontalLayoutGroup _dropLayoutGroup;
    [SerializeField]
    private Button _completeButton;
    [SerializeField]
    private CanvasGroup _completeCanvasGroup;
    [SerializeField]
    private Transform _birdRays;
    [SerializeField]
    private RectTransform _birdDrop;

    [SerializeField] 
    private GameObject _socialImage;
    [SerializeField]
    private GameObject _socialOldPriceImage;
    [SerializeField]
    private Sprite _okImage;
    [SerializeField]
    private Sprite _vkImage;

    [Header("ExtraDrop")] 
    [SerializeField]
    private GameObject _bird;
    [SerializeField]
    private GameObject _puppy;
    [SerializeField]
    private GameObject _kitty;
    [SerializeField]
    private GameObject _rabbit;

    /// <summary>
    /// The pet object that ShowCurrentPet turned on. For the bird this is _birdInCage, not _bird.
    /// ShowCompleteDrop scales it to zero.
    /// </summary>
    private GameObject _current;

    private VisualizeDrop _vDrop;

    /// <summary>
    /// Working copy of the offer. It is null when Load got no BankLibItem or when ChangeShowingData
    /// found no usable price, and null stops Show, LoadBoosts and OnInternetSuccess.
    /// </summary>
    private BankLibItem _offerItem;
    /// <summary>
    /// Starts as the item's own price and is replaced by the store's localizedPrice when IAP is
    /// initialized. It is the base for the crossed-out price.
    /// </summary>
    private decimal _price;
    /// <summary>
    /// Small-pet id taken from the drop after a successful purchase. It stays 0 for an offer with a
    /// bird or no pet, and OnDropEnd uses that to decide between TryShowBird and ShowPet.
    /// </summary>
    private int _petId;

    private void Start()
    {
        _vDrop = new VisualizeDrop();
        
        // Removing before adding keeps this handler subscribed once, even if it was already
        // attached.
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
        IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;
    }

    public override void Load(object[] options)
    {
        // Any other type in options[0] makes Load return before base.Load, with no text, prices or
        // listeners set.
        var offerItem = options[0] as BankLibItem;
        if (offerItem == null)
        {
            return;
        }
        
        // Later changes, such as the crystal entry from TryAddCrystalToDrop, go to this returned
        // object rather than to options[0].
        _offerItem = offerItem.DeepClone();
        
        base.Load();
        SetText();
        ChangeShowingData();
        // ChangeShowingData can null the item, so this check must come after it. Buttons then get
        // no listeners, and Show closes the window.
        if (_offerItem == null)
        {
            return;
        }
        _closeBtn.onClick.AddListener(Close);
        _buyBtn.onClick.AddListener(OnBuy);
        _completeButton.onClick.AddListener(OnCompleteDrop);

        LoadBoosts();
    }

    public override void Show()
    {
        base.Show();
        // Covers an item nulled during Load: the window opens and closes at once.
        if (_offerItem == null)
        {
            Close();
            return;
        }

        ShowAnimForElement(_closeBtn.gameObject);
        ShowCurrentPet();
        // The bird's speech bubble fades in over 0.35 s, starting 0.75 s after Show.
        _birdBubbleCanvasGroup.DOFade(1f, 0.35f).SetDelay(0.75f);
        PlayIdle();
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
                // After a success this window stops listening, so later purchases from other
                // windows do not replay the drop here.
                IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
                Debug.Log("BirdSpecialOffer window buy success");
                if (_offerItem != null)
                {
                    // The crystal entry has to be in _offerItem.drop before _vDrop.Load, otherwise
                    // it is neither shown nor saved.
                    TryAddCrystalToDrop();
                    // OnDropEnd is handed to VisualizeDrop as the callback for the end of the
                    // drop. The drop is saved before its animation starts.
                    _vDrop.Load(_dropLayoutGroup, _offerItem.drop, OnDropEnd);
                    _vDrop.SaveDrop();
                    _vDrop.StartDrop();
                    // The first entry with a non-zero smallpet gives _petId. An offer whose pet is
                    // a bird leaves _petId at 0.
                    var dropData = _offerItem.drop.Find(o => o.data.smallpet != 0);
                    if (dropData != null)
                    {
                        _petId = dropData.data.smallpet;
                    }

                    var birdDrop = _offerItem.drop.Find(o => o.data.bird != 0);
                    // An error is logged only when the drop has neither a small pet nor a bird.
                    if (dropData == null && birdDrop == null)
                    {
                        Debug.LogError("FirstPaySpecialOfferWindow: NO PETS in drop, bankitem id: " + _offerItem.id);
                    }

                    LogManager.Instance.Table.AddPayment(_offerItem.id, _offerItem.amount);
                    LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.FirstPayOffer, _offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.buy, "map");
                    // Records the billing and marks the first-pay offer as bought in user data.
                    UserData.Instance.SetNonSyncBilling(_offerItem);
                    UserData.Instance.firstPaySpecialOffer.Purchase();
                    // Either UI may be missing from the loaded scenes, so each one's offer button
                    // is hidden only if it is found.
                    var locationUI = FindObjectOfType<LocationUI>();
                    if (locationUI != null)
                    {
                        locationUI.HideFirstPayOfferButton();
                    }

                    var eventUI = FindObjectOfType<EventUI>();
                    if (eventUI != null)
                    {
                        eventUI.HideFirstPayOfferButton();
                    }
                    AudioManager.Instance.PlaySound("buy", false, 0.05f);
                    ShowCompleteDrop();
                }
                break;
            case PurchaseResult.failure:
                Debug.Log("PurchaseResult.failure");
                // Failure and cancel put back the listeners OnBuy removed.
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.FirstPayOffer, _offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.fail, "map");
                break;
            case PurchaseResult.cancel:
                Debug.Log("PurchaseResult.cancel");
                ReturnButtonListeners();
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.FirstPayOffer, _offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.close, "map");
                break;
        }
    }

    /// <summary>
    /// With amount 500, one DropData is added, holding a single currency entry {currency = 2, count
    /// = 500}. Amount 0 or below adds nothing. A null drop list also drops the entry silently.
    /// </summary>
    private void TryAddCrystalToDrop()
    {
        if (_offerItem.amount <= 0)
        {
            return;
        }

        var dropData = new DropData
        {
            data = new DropData.Data
            {
                currency = new DropData.Data.DropDataCurrency[1]
            }
        };

        dropData.data.currency[0] = new DropData.Data.DropDataCurrency
        {
            currency = 2,
            count = _offerItem.amount,
        };

        if (_offerItem.drop != null)
        {
            _offerItem.drop.Add(dropData);
        }
    }

    /// <summary>
    /// Over one second the pet, chest and main body vanish, while the completion panel with its
    /// button is turned on and fades in over 1.5 s.
    /// </summary>
    private void ShowCompleteDrop()
    {
        if (_current != null)
        {
            _current.transform.DOScale(0, 1f);
        }

        _bodyCanvasGroup.DOFade(0, 1f);
        _chest.transform.DOScale(0, 1f);
        _completeCanvasGroup.gameObject.SetActive(true);
        _completeCanvasGroup.DOFade(1, 1.5f);
    }

    private void ReturnButtonListeners()
    {
        _buyBtn.onClick.AddListener(OnBuy);
        _closeBtn.onClick.AddListener(Close);
    }

    /// <summary>
    /// The completion panel fades out for 1 s and then Close runs. _petId == 0 asks LocationUI to
    /// show the bird.
    /// </summary>
    private void OnDropEnd()
    {
        _completeCanvasGroup.DOFade(0, 1f).OnComplete(Close);
        var locationUI = FindObjectOfType<LocationUI>();
        if (locationUI != null)
        {
            locationUI.TryShowBird(_petId == 0);
        }

        // The garden scene is checked first and the house scene only if the garden is not loaded.
        // The pet and its bowl decor are shown only when there is a small pet and one of these
        // scenes is loaded.
        var scene = SceneManager.GetSceneByName("LocationGarden");
        if (!scene.isLoaded)
        {
            scene = SceneManager.GetSceneByName("LocationHouse");
        }

        if (_petId != 0 && scene.isLoaded)
        {
            LocationScene.Instance.ShowPet(_petId, true, true);
            LocationScene.Instance.LoadChildBowlDecorByChildId(_petId, true);
        }
    }

    /// <summary>
    /// A CurrentPet outside the four cases leaves the title and bubble texts as they are. The
    /// complete title is set in every case.
    /// </summary>
    private void SetText()
    {
        switch (UserData.Instance.firstPaySpecialOffer.CurrentPet)
        {
            case FirstPayOfferPet.Bird:
                _title.text = Localization.Instance.locale.windows.birdSpecialOffer.birdTitle;
                _bubbleText.text = Localization.Instance.locale.windows.birdSpecialOffer.birdBubble;
                break;
            case FirstPayOfferPet.Kitty:
                _title.text = Localization.Instance.locale.windows.birdSpecialOffer.kittyTitle;
                _bubbleText.text = Localization.Instance.locale.windows.birdSpecialOffer.kittyBubble;
                break;
            case FirstPayOfferPet.Puppy:
                _title.text = Localization.Instance.locale.windows.birdSpecialOffer.puppyTitle;
                _bubbleText.text = Localization.Instance.locale.windows.birdSpecialOffer.puppyBubble;
                break;
            case FirstPayOfferPet.Rabbit:
                _title.text = Localization.Instance.locale.windows.birdSpecialOffer.rabbitTitle;
                _bubbleText.text = Localization.Instance.locale.windows.birdSpecialOffer.rabbitBubble;
                break;
        }

        _completeTitle.text = Localization.Instance.locale.windows.birdSpecialOffer.completeTitle;
    }

    private void ShowCurrentPet()
    {
        switch (UserData.Instance.firstPaySpecialOffer.CurrentPet)
        {
            case FirstPayOfferPet.Bird:
                _current = _birdInCage.gameObject;
                _current.gameObject.SetActive(true);
                // Only the bird moves in: after 0.25 s it slides to local Y -950 over 0.4 s, with
                // OutBack overshoot 2.4. The other pets are just turned on.
                _current.GetComponent<RectTransform>().DOLocalMoveY(-950f, 0.4f).SetEase(Ease.OutBack, 2.4f).SetDelay(0.25f);
                break;
            case FirstPayOfferPet.Kitty:
                _current = _kitty;
                _current.gameObject.SetActive(true);
                break;
            case FirstPayOfferPet.Puppy:
                _current = _puppy;
                _current.gameObject.SetActive(true);
                break;
            case FirstPayOfferPet.Rabbit:
                _current = _rabbit;
                _current.gameObject.SetActive(true);
                break;
        }
    }

    private void ChangeShowingData()
    {
        _crystalCount.text = _offerItem.amount.ToString();
        // Starts from "$" plus the item's price. When IAP is initialized, this is replaced by the
        // store's localized price string.
        _newPrice.text = "$" + _offerItem.price;
        _price = (decimal)_offerItem.price;
        
        if (IAPManager.Instance.IsInitialized())
        {
            var item = IAPManager.Instance.storeController.products.WithStoreSpecificID(_offerItem.StoreIdentifier);
            // A product missing from the store, or one with an empty localized price, nulls the
            // item, which closes the window in Show.
            if (item == null || item.metadata.localizedPriceString == string.Empty)
            {
                Debug.LogWarning("FirstPaySpecialOffer: проблема с товаром в магазине");
                _offerItem = null;
                return;
            }
            _newPrice.text = item.metadata.localizedPriceString;
            _price = item.metadata.localizedPrice;
        }

        if (_newPrice.text.Equals(string.Empty))
        {
            Debug.LogWarning("FirstPaySpecialOffer: цены нет");
            _offerItem = null;
            return;
        }

        try
        {
            string sign = string.Empty;
            // Ordinary and non-breaking spaces are stripped from the shown price text itself. The
            // regex then deletes digits, dots and commas, leaving only the currency sign, for
            // example "$" from "$4.99".
            _newPrice.text = _newPrice.text.Replace(" ", string.Empty);
            _newPrice.text = _newPrice.text.Replace("\u00A0", string.Empty);
            Regex r = new Regex("[\\d\\.,]");
            sign = r.Replace(_newPrice.text, sign);
            // Example: a price of 4.99 with fakePrice 2 gives 9.98, shown as "$9.98" because "$"
            // is at index 0. A sign found later in the text goes after the number. A midpoint such
            // as 4.975 rounds to 4.98.
            var fakePrice = _price * (decimal)_offerItem.fakePrice;
            fakePrice = decimal.Round(fakePrice, 2, System.MidpointRounding.AwayFromZero);
            // A price text with no sign left makes sign[0] throw, and the catch then shows "0" as
            // the old price.
            _oldPrice.text = (_newPrice.text.IndexOf(sign[0]) == 0) ? sign + fakePrice : fakePrice + sign;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("BirdOffer: " + e);
            Debug.LogWarning("BirdOffer: проблема с приведением фейковой цены к правильному виду");
            _oldPrice.text = "0";
        }

        // With no crystals, the chest and crystal count are hidden, and LoadBoosts uses its
        // no-crystal layout.
        if (_offerItem.amount == 0)
        {
            _chest.SetActive(false);
            _crystalCount.gameObject.SetActive(false);
        }
    }

    private void LoadBoosts()
    {
        if (_offerItem == null)
        {
            return;
        }
        // Only the first drop entry with a boost array is used. Boosts beyond the number of
        // _offerBoosts slots are skipped.
        var dropData = _offerItem.drop.Find(o => o.data.boost != null);
        if (dropData == null)
        {
            return;
        }
        var lootBoosts = _offerItem.drop.Find(o => o.data.boost != null).data.boost;

        for (int i = 0; i < lootBoosts.Length; i++)
        {
            if (i >= _offerBoosts.Count)
            {
                break;
            }

            var boost = _offerBoosts[i].GetComponent<SpecialOfferBoost>();
            boost.Load(lootBoosts[i]);
            _offerBoosts[i].gameObject.SetActive(true);
        }

        // Positions depend on the boost count and on whether crystals are shown. Cases 1 and 2
        // index slots 1 and 2, so the list needs three slots. Any other count keeps the slots'
        // scene positions.
        switch (lootBoosts.Length)
        {
            case 1:
                _offerBoosts[0].localPosition = _offerItem.amount > 0 ? new Vector2(80f, -105f) : new Vector2(-130f, -110f);
                _offerBoosts[1].gameObject.SetActive(false);
                _offerBoosts[2].gameObject.SetActive(false);
                break;
            case 2:
                _offerBoosts[0].localPosition = _offerItem.amount > 0 ? new Vector2(65f, 0f) : new Vector2(-130f, -110f);
                _offerBoosts[1].localPosition = _offerItem.amount > 0 ? new Vector2(65f, -225f) : new Vector2(80f, -110f);
                _offerBoosts[2].gameObject.SetActive(false);
                break;
            case 3:
                _offerBoosts[0].localPosition = _offerItem.amount > 0 ? new Vector2(-60f, 100f) : new Vector2(-130f, -110f);
                _offerBoosts[1].localPosition = _offerItem.amount > 0 ? new Vector2(100f, -50f) : new Vector2(80f, -220f);
                _offerBoosts[2].localPosition = _offerItem.amount > 0 ? new Vector2(50f, -250f) : new Vector2(80f, 0f);
                break;
            default:
                return;
        }
    }

    private void OnBuy()
    {
        // Both buttons stay dead while the check and purchase are pending, which blocks a second
        // buy or a close mid-purchase. ReturnButtonListeners restores them on every failure path.
        _buyBtn.onClick.RemoveAllListeners();
        _closeBtn.onClick.RemoveAllListeners();
        DeviceInfo.CheckInternet(OnInternetSuccess, OnInternetFail);
    }

    private void OnInternetSuccess()
    {
        if (_offerItem == null)
        {
            Debug.Log("### Buy birdSpecialOffer _offerItem NULL");
            ReturnButtonListeners();
            return;
        }
        
        Debug.Log("Bird. storeId: " + _offerItem.StoreIdentifier + " bankId: " + _offerItem.id);
        
        // An uninitialized IAP is handled like a lost connection: listeners come back and the
        // no-internet alert opens.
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

    private void OnCompleteDrop()
    {
        if (_vDrop != null)
        {
            // Removing the listener first means a second tap cannot call DropEnd again.
            _completeButton.onClick.RemoveAllListeners();
            _vDrop.DropEnd();
        }
    }

    public void PlayIdle()
    {
        // The chest idle animation plays only when the offer has crystals, so the chest is shown.
        if (_offerItem.amount <= 0)
        {
            return;
        }
        
        _anim.Play("idle");
        StartCoroutine(PlayIdleCoroutine());
    }
    
    /// <summary>
    /// Replays "idle" after a random 3 to 10 s wait, then starts a new copy of itself. The loop
    /// ends once _anim is null.
    /// </summary>
    private IEnumerator PlayIdleCoroutine()
    {
        if (_anim == null)
        {
            yield break;
        }

        yield return new WaitForSeconds(Random.Range(3f, 10f));
        _anim.Play("idle");

        StartCoroutine(PlayIdleCoroutine());
    }

    private void SetSocialImage()
    {
        _socialImage.SetActive(true);
        _socialOldPriceImage.SetActive(true);
    }
}
