/*
 * Shows a single bank offer passed in as options[0] and sells it through IAPManager.
 * ChangeShowingData fills the price texts, and it derives an old price by multiplying the shown
 * price by fakePrice. LoadBoosts builds one SpecialOfferBoost per boost in the offer's drop. OnBuy
 * removes the buy listener and starts the store purchase. PurchaseFinished either grants the
 * currency and boosts and closes, or puts OnBuy back on the button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Purchasing;

public class SpecialOfferWindow : WindowController
{
    [SerializeField] private Animator _anim;
    [SerializeField] private TMP_Text _title;
    [SerializeField] private Button _closeBtn;
    [SerializeField] private Button _buyBtn;
    [SerializeField] private Transform _boostsPlace;
    [SerializeField] private List<GameObject> _boosts = new List<GameObject>();
    [SerializeField] private Text _crystalCount;
    [SerializeField] private Text _oldPrice;
    [SerializeField] private Text _newPrice;

    private BankLibItem _offerItem;

    private decimal _price;
    
    /// <summary>
    /// The subscription lasts from Start to OnDestroy. The handler runs for every processed
    /// purchase and finds the item by store id rather than using _offerItem.
    /// </summary>
    private void Start()
    {
        IAPManager.Instance.OnPurchaseProcessed += PurchaseFinished;
    }

    private void OnDestroy()
    {
        IAPManager.Instance.OnPurchaseProcessed -= PurchaseFinished;
    }

    /// <summary>
    /// On success it adds currency, logs the payment, grants boosts from the first drop entry that
    /// has boost data, marks the special offer purchased, plays a sound and closes. On failure or
    /// cancel it re-adds OnBuy, which OnBuy itself had removed.
    /// </summary>
    private void PurchaseFinished(int bankId, string storeSpecificId, PurchaseResult result)
    {
        BankLibItem offerItem = BankLibrary.Instance.GetItemByStoreId(storeSpecificId);
        switch (result)
        {
            case PurchaseResult.success:
            {
                Debug.Log("Special offer window buy success");
                if (offerItem != null)
                {
                    UserData.Instance.money.AddCount(offerItem.currency, offerItem.amount, true);
                    
                    LogManager.Instance.Table.AddPayment(offerItem.id, offerItem.amount, 0);
                    LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.buy);

                    if (offerItem.drop != null)
                    {
                        var drop = offerItem.drop.Find(o => o.data.boost != null);
                        if (drop != null)
                        {
                            UserData.Instance.AddBoosts(drop);
                        }    
                    }

                    UserData.Instance.SetNonSyncBilling(_offerItem);
                    
                    UserData.Instance.specialOffer.Purchase();
                }
                AudioManager.Instance.PlaySound("buy", false, 0.05f);
                Close();
                break;
            }
            case PurchaseResult.failure:
                Debug.Log("PurchaseResult.failure");
                
                _buyBtn.onClick.AddListener(OnBuy);
                
                break;
            case PurchaseResult.cancel:
                Debug.Log("PurchaseResult.cancel");
                _buyBtn.onClick.AddListener(OnBuy);
                
                LogManager.Instance.Table.AddPopup(LogTable.ActionLogTable.PopupWindow.Bank, offerItem.id, LogTable.ActionLogTable.ActionLogTableStatus.close);
                
                break;
        }
    }

    /// <summary>
    /// An options[0] that is not a BankLibItem makes the as-cast yield null, so the window closes
    /// before base.Load and before any listener is added.
    /// </summary>
    public override void Load(params object[] options)
    {
        _offerItem = options[0] as BankLibItem;

        if (_offerItem == null)
        {
            Close();
            return;
        }
        
        base.Load();
        
        _title.text = Localization.Instance.locale.windows.specialOffer.title;
        
        _closeBtn.onClick.AddListener(Close);
        _buyBtn.onClick.AddListener(OnBuy);

        ChangeShowingData();
        
        LoadBoosts();
    }

    public override void Show()
    {
        base.Show();
        ShowAnimForElement(_closeBtn.gameObject, 0.35f, null, true, 0.05f);
        PlayIdle();
    }

    /// <summary>
    /// The text defaults to "$" plus the price. When IAP is initialized, the store's localized
    /// string and price replace it. The old price is the shown price times fakePrice, rounded to
    /// two places away from zero, with the currency symbol on the same side.
    /// </summary>
    private void ChangeShowingData()
    {
        _crystalCount.text = _offerItem.amount.ToString();
        _newPrice.text = "$" + _offerItem.price;
        _price = (decimal) _offerItem.price;

        if (IAPManager.Instance.IsInitialized())
        {
            Product p = IAPManager.Instance.storeController.products.WithStoreSpecificID(_offerItem.StoreIdentifier);
            _newPrice.text = p.metadata.localizedPriceString;
            _price = p.metadata.localizedPrice;
        }

        try
        {
            string currencySymbol = string.Empty;
            _newPrice.text = _newPrice.text.Replace(" ", string.Empty);
            _newPrice.text = _newPrice.text.Replace("\u00A0", string.Empty);
            // Deleting digits, dots and commas leaves only the symbol. For example, "$4.99" leaves
            // "$"; with a fakePrice of 2 the old price is 9.98 and, because "$" comes first, it
            // reads "$9.98". For "4,99€" the symbol "€" goes after the number.
            var rgx = new Regex("[\\d\\.,]");
            currencySymbol = rgx.Replace(_newPrice.text, currencySymbol);

            var priceTmp = _price * (decimal) _offerItem.fakePrice;
            priceTmp = Math.Round(priceTmp, 2, MidpointRounding.AwayFromZero);
            _oldPrice.text = _newPrice.text.IndexOf(currencySymbol[0]) == 0 ? currencySymbol + priceTmp : priceTmp + currencySymbol;
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Акция: " + ex);
            Debug.LogWarning("Акция: проблема с приведением фейковой цены к правильному виду");
            _oldPrice.text = "0";
        }
    }

    private void LoadBoosts()
    {
        if(_offerItem == null) return;
        
        // The boosts come from the first drop entry that has boost data. With no drop or no such
        // entry, nothing is added.
        var boosts = _offerItem.drop?.Find(o => o.data.boost != null)?.data.boost;

        var boostsField = _boostsPlace.Find("LayoutGroup");

        if (boosts != null)
        {
            foreach (var t in boosts)
            {
                var prefab = Resources.Load("UI/SpecialOfferBoost");
                var boost = (GameObject)Instantiate(prefab);
                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                boost.transform.SetParent(boostsField, false);
                boost.name = "LevelStartBoost_" + t.boostID;

                _boosts.Add(boost);

                var boostScript = boost.GetComponent<SpecialOfferBoost>();
                boostScript.Load(t);
            }
        }
    }

    private void OnBuy()
    {
        if (_offerItem != null)
        {
            // Clearing the listeners blocks repeated taps until PurchaseFinished adds OnBuy back
            // on failure or cancel.
            _buyBtn.onClick.RemoveAllListeners();
            IAPManager.Instance.Buy(_offerItem.StoreIdentifier, _offerItem.id);
        }
        else
        {
            Debug.Log("### Buy simpleSpecialOffer _offerItem NULL");
        }
    }
    
    /// <summary>
    /// Plays idle now. The coroutine then replays it after a random wait of 3 to 10 seconds, and
    /// each run starts the next, so it continues while the object stays active.
    /// </summary>
    public void PlayIdle()
    {
        _anim.Play("idle");
        StartCoroutine(PlayIdleCoroutine());
    }
    
    private IEnumerator PlayIdleCoroutine()
    {
        if(_anim == null) yield break;
        yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 10f));
        _anim.Play("idle");
        StartCoroutine(PlayIdleCoroutine());
    }
}
