/*
 * Decides whether the failure-triggered special offer is showing and which bank item it sells,
 * from a showing start timestamp, a purchase flag and a karma score. The IsActive getter drives
 * the logic. Each read may lower karma for an offer that ran out unbought, start a new showing
 * once the fail or success cooldown has passed and the streak is long enough, and check that the
 * store has a priced product. Timers come from settings and are counted from
 * _lastBeginShowingTime. CreateSave and LoadFromSave carry the state between sessions.
 */
using ZalmeNex;
using UnityEngine;
using System.Linq;
using Garmerel;
using UnityEngine.Purchasing;

public class FailSpecialOfferData : ISpecialOfferListener
{
    /// <summary>
    /// Start timestamp of the current or last showing. Zero means no offer has been shown yet, and
    /// TryMinusKarma and IsActive rely on that.
    /// </summary>
    private int _lastBeginShowingTime;
    private int _lastBeginFail;
    private int _lastBeginSuccess;
    /// <summary>
    /// Set only from outside through CurrentStreak. CurrentStreakEnough compares it with the
    /// settings threshold.
    /// </summary>
    private int _currentStreak;
    public FailSpecialOfferData()
    {
        _lastBeginShowingTime = 0;
        _lastBeginFail = PFExtension.GetTimestamp();
        _lastBeginSuccess = PFExtension.GetTimestamp();
    }

    public bool Purchased
    {
        get;
        private set;
    }

    public BankLibItem OfferItem
    {
        get;
        private set;
    }

    /// <summary>
    /// Kept in the range -2 to 2 by PlusKarma and MinusKarma. GetNewFailOffer picks the offer whose
    /// karma equals this value.
    /// </summary>
    private int _currentKarma;

    public bool OfferingNow { get; set; }

    /// <summary>
    /// Set once an expired, unbought showing has cost karma, so the penalty is not charged again.
    /// Cleared when a new showing starts.
    /// </summary>
    bool _endActionCounted;
    /// <summary>
    /// Targeting of the current OfferItem. A change in targeting resets karma in SetNewOffer.
    /// </summary>
    int _currentTargeting;

    /// <summary>
    /// Seconds left in the showing: duration minus the time since the start. For example, with
    /// duration 3600, a start at 1000 and now at 1600, the result is 3000. The raw value goes
    /// negative after expiry, and the cooldown methods depend on that.
    /// </summary>
    public int TimeOfAction(bool needMathf = true)
    {
        var timeResult = SettingsLibrary.Instance.client.failSpecialOffer.duration - (PFExtension.GetTimestamp() - _lastBeginShowingTime);

        if (!needMathf)
        {
            return timeResult;
        }

        return UnityEngine.Mathf.Max(0, timeResult);
    }

    /// <summary>
    /// Reads IsActive, so it has the same side effects: karma changes, new showings and saves.
    /// </summary>
    public bool IsActiveOnServer { get => IsActive; }

    /// <summary>
    /// Adding the negative time since expiry counts the cooldown down from the end of the showing.
    /// For example, with cooldownFail 7200 and an offer that expired 7300 s ago, the result is
    /// -100, so a new showing is allowed.
    /// </summary>
    public int FailTime(bool needMathf = true)
    {
        var timeResult = SettingsLibrary.Instance.client.failSpecialOffer.cooldownFail + TimeOfAction(false);

        if (!needMathf)
        {
            return timeResult;
        }

        return UnityEngine.Mathf.Max(0, timeResult);
    }

    /// <summary>
    /// Same as FailTime, but uses the cooldown that applies after a purchase.
    /// </summary>
    public int SuccessTime(bool needMathf = true)
    {
        var timeResult = SettingsLibrary.Instance.client.failSpecialOffer.cooldownSuccess + TimeOfAction(false);

        if (!needMathf)
        {
            return timeResult;
        }

        return UnityEngine.Mathf.Max(0, timeResult);
    }

    public int CurrentStreak { get => _currentStreak; set => _currentStreak = value; }

    public bool CurrentStreakEnough
    {
        get
        {
            return _currentStreak >= SettingsLibrary.Instance.client.failSpecialOffer.streak;
        }
    }

    public bool CheckCanShowOfferByCurrentStreak
    {
        get { return IsActive && CurrentStreakEnough; }
    }

    /// <summary>
    /// The duration and cooldown fields store start timestamps, not lengths. failBegan is always
    /// written as false.
    /// </summary>
    public FailSpecialOfferSaveData CreateSave()
    {
        return new FailSpecialOfferSaveData
        {
            duration = _lastBeginShowingTime,
            cooldownFail = _lastBeginFail,
            cooldownSuccess = _lastBeginSuccess,
            purchased = Purchased,
            failBegan = false,
            currentKarma = _currentKarma,
            offerItem = OfferItem,
            currentTargeting = _currentTargeting,
            endActionCounted = _endActionCounted,
        };
    }

    public void LoadFromSave(FailSpecialOfferSaveData save)
    {
        _lastBeginShowingTime = save.duration;
        _lastBeginFail = save.cooldownFail;
        _lastBeginSuccess = save.cooldownSuccess;
        Purchased = save.purchased;
        _currentKarma = save.currentKarma;
        OfferItem = save.offerItem;
        _currentTargeting = save.currentTargeting;
        _endActionCounted = save.endActionCounted;
    }

    /// <summary>
    /// Saves only when karma actually changes, so calls at the cap of 2 cost nothing.
    /// </summary>
    private void PlusKarma()
    {
        if (_currentKarma < 2)
        {
            _currentKarma++;
            UserData.Instance.Save();
        }
    }

    private void MinusKarma()
    {
        if (_currentKarma > -2)
        {
            _currentKarma--;
            UserData.Instance.Save();
        }
    }

    /// <summary>
    /// Returns the first fail-type item that passes the user's targeting and whose karma equals
    /// _currentKarma, or null.
    /// </summary>
    private BankLibItem GetNewFailOffer()
    {
        var tempOffer = BankLibrary.Instance.GetItemsWithDrop()
                                            .FindAll(o => o.type == BankLibItem.SpecialOfferType.fail)
                                            .FindAll(o => UserData.Instance.CheckTargeting(o))
                                            .Find(o => o.karma == _currentKarma);
        return tempOffer;
    }

    /// <summary>
    /// Does nothing for a null item or for one with the same title as the current offer, so
    /// repeated calls do not reset karma or save.
    /// </summary>
    private void SetNewOffer(BankLibItem newOfferItem)
    {
        if (newOfferItem != null)
        {
            if (OfferItem == null || newOfferItem.title != OfferItem.title)
            {
                // Karma is tracked per targeting group, so moving to a new group starts again from
                // zero.
                if (_currentTargeting != newOfferItem.targeting)
                {
                    _currentKarma = 0;
                }

                // The lookup uses the karma that may just have been reset, so it can pick a
                // different item than the one passed in.
                newOfferItem = GetNewFailOffer() ?? newOfferItem; //transfer to offer within the same targeting
                OfferItem = newOfferItem;

                if (_currentTargeting != OfferItem.targeting)
                {
                    _currentTargeting = OfferItem.targeting;
                }

                UserData.Instance.Save();
            }
        }
    }

    /// <summary>
    /// Charges the penalty only when a real showing has run out unbought and has not yet been
    /// counted.
    /// </summary>
    private void TryMinusKarma()
    {
        if (TimeOfAction(false) <= 0 && _lastBeginShowingTime != 0 && !Purchased && !_endActionCounted)
        {
            _endActionCounted = true;
            MinusKarma();
        }
    }

    private void BeginNewOffer(BankLibItem newOfferItem)
    {
        SetNewOffer(newOfferItem);

        _lastBeginShowingTime = PFExtension.GetTimestamp();
    }

    /// <summary>
    /// A getter with side effects. It may lower karma, begin a new showing and save user data, so
    /// every read can change state.
    /// </summary>
    public bool IsActive
    {
        get
        {
            TryMinusKarma();
            var offerItem = GetNewFailOffer();
            // With no matching offer, the getter returns early only if nothing was ever shown or
            // the last showing was already penalised. Otherwise it goes on and may pass null to
            // BeginNewOffer, which still restarts the timer.
            if (offerItem == null)
            {
                if (_lastBeginShowingTime == 0 || _endActionCounted)
                {
                    return false;
                }
            }

            var result = true;
            // After expiry, the next showing waits for the success cooldown if the item was
            // bought, or the fail cooldown if not, and in both cases for a long enough streak.
            if (TimeOfAction(false) < 0)
            {
                if (Purchased)
                {
                    // Purchased is cleared before the new showing begins, so the next expiry is
                    // judged by the fail cooldown unless the offer is bought again.
                    if (SuccessTime(false) < 0 && CurrentStreakEnough)
                    {
                        Purchased = false;
                        BeginNewOffer(offerItem);
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    if (FailTime(false) < 0 && CurrentStreakEnough)
                    {
                        BeginNewOffer(offerItem);
                    }
                    else
                    {
                        result = false;
                    }
                }
            }

            // A new showing has started, so clear the penalty flag to allow karma to be charged
            // when it ends.
            if (_endActionCounted && TimeOfAction(false) > 0)
            {
                _endActionCounted = false;
                UserData.Instance.Save();
            }

            // Even during an active showing, the result is false unless the IAP store is
            // initialized and knows the product with a non-empty localized price.
            if (IAPManager.Instance.IsInitialized() && OfferItem != null)
            {
                var offerProduct = IAPManager.Instance.storeController.products.WithStoreSpecificID(OfferItem.StoreIdentifier);

                if (offerProduct == null || offerProduct.metadata.localizedPriceString == string.Empty)
                {
                    Debug.LogWarning("FailSpecialOffer: проблема с товаром в магазине");
                    result = false;
                }
            }
            else
            {
                Debug.LogWarning("FailSpecialOffer: магазин не инициализирован или отсутствует подходящий товар");

                result = false;
            }

            return result;
        }
    }

    public void Reset()
    {

    }
}
