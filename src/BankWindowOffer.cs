/*
 * Special-offer variant of a bank slot. On Load it reuses the base setup, computes a higher old
 * price from the store price, lays out up to three boost icons from the item's boost drop and
 * starts the offer timer. Finish runs after a successful offer purchase: it marks the offer
 * bought, slides the panel away and asks the location UI to try the first-pay special offer.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BankWindowOffer : BankWindowItem
{
    [SerializeField] private Text _oldPrice;
    [SerializeField] private List<Transform> _offerBoosts;
    [SerializeField] private OfferTimer _offerTimer;

    private BankLibItem offerItem;

    public override void Load(BankLibItem lib, string priceWithLocalize, decimal price, Action<string> callback, BankWindow bankWindow, Sprite socialImage = null)
    {
        // The social image is not passed to the base, because the offer also resizes the old-price
        // image when it shows one.
        base.Load(lib, priceWithLocalize, price, callback, bankWindow);

        offerItem = lib;

        SettingsSpecialOfferItems();

        if (socialImage != null)
        {
            _oldPrice.transform.Find("Image").GetComponent<RectTransform>().sizeDelta = new Vector2(100, 10);
            _socialImage.GetComponent<Image>().sprite = socialImage;
            _socialImage.SetActive(true);
        }

        _offerTimer.Load(UserData.Instance.specialOffer, TryShowFirstPaySpecialOffer);
    }

    public override void Show()
    {
        base.Show();
        _offerTimer.Show();
    }

    public void SettingsSpecialOfferItems()
    {
        try
        {
            string symbolPriceMask = string.Empty;
            // Stripping digits, dots and commas leaves the currency mark, so "$4.99" gives "$".
            // With a fakePrice multiplier of 2, the old price is 9.98 and shows as "$9.98",
            // because the mark leads the text; a mark found elsewhere is appended instead.
            Regex regex = new Regex(@"[\d\.,]");
            symbolPriceMask = regex.Replace(_priceWithLocalize.text, symbolPriceMask);
            decimal fakePrice = _price * (decimal)offerItem.fakePrice;
            fakePrice = Math.Round(fakePrice, 2, MidpointRounding.AwayFromZero);
            _oldPrice.text = _priceWithLocalize.text.IndexOf(symbolPriceMask[0]) == 0 ? symbolPriceMask + fakePrice : fakePrice + symbolPriceMask;
        }
        catch (Exception e)
        {
            Debug.LogWarning("Акция: " + e);
            Debug.LogWarning("Акция: проблема с приведением фейковой цены к правильному виду");
            _oldPrice.text = "0";
        }

        // Requires a drop entry with boosts; only the first such entry is shown.
        DropData.Data.DropDataBoost[] boosts = offerItem.drop.Find(o => o.data.boost != null).data.boost;

        for (int i = 0; i < boosts.Length; i++)
        {
            if (i >= _offerBoosts.Count)
                break;

            SpecialOfferBoost obj = _offerBoosts[i].GetComponent<SpecialOfferBoost>();
            obj.Load(boosts[i]);
        }

        // One boost is centered and two are aligned at y 0, with unused slots hidden; three or
        // more keep the prefab layout. The cases index three slots.
        switch (boosts.Length)
        {
            case 1:
                _offerBoosts[0].localPosition = Vector2.zero;
                _offerBoosts[1].gameObject.SetActive(false);
                _offerBoosts[2].gameObject.SetActive(false);
                break;
            case 2:
                _offerBoosts[0].localPosition = new Vector3(_offerBoosts[0].localPosition.x, 0);
                _offerBoosts[1].localPosition = new Vector3(_offerBoosts[1].localPosition.x, 0);
                _offerBoosts[2].gameObject.SetActive(false);
                break;
            default:
                break;
        }

        // Starts at y 500 like the other items, for BankWindow.Show to tween it in.
        GetComponent<RectTransform>().anchoredPosition = new Vector2(GetComponent<RectTransform>().anchoredPosition.x, 500);
    }

    public void Finish()
    {
        UserData.Instance.specialOffer.Purchase();
        // Clears listeners on this object's own Button, which is separate from the base's
        // background button.
        gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
        gameObject.GetComponent<RectTransform>().DOAnchorPosY(1500, 0.5f).SetEase(Ease.OutBack, 2f);
        TryShowFirstPaySpecialOffer();
    }

    private void TryShowFirstPaySpecialOffer()
    {
        var tempLocationUI = FindObjectOfType<LocationUI>();
        if (tempLocationUI != null)
        {
            tempLocationUI.TryShowFirstPaySpecialOffer();
        }
    }
}
