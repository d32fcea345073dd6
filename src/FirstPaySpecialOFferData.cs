/*
 * Runs the first-pay special offer, which sells pet items (bird, kitty, puppy, rabbit) one after
 * another in timed windows. IsActive is the entry point. It restores or advances the offer item by
 * pet, keeps the window showing while time is left, waits out the success or inactive cooldown
 * after the window ends, and then calls BeginAction to start the next window. It gives way to the
 * other special offer in UserData.Instance.specialOffer: it ends itself when that offer is
 * showing, and ends that offer when it begins. Timer methods work as in the fail offer, from
 * _lastBeginShowingTime and the birdSpecialOffer settings. CreateSave and LoadFromSave persist
 * everything except OfferItem, which IsActive rebuilds.
 */
using System.Linq;
using UnityEngine;
using Garmerel;
using Garmerel.Server;
using ZalmeNex;
using System.Collections.Generic;

public class FirstPaySpecialOFferData : ISpecialOfferListener
{
    /// <summary>
    /// Timestamp of the last opened present. Zero until SetPresentOpenedTime is called, so
    /// PresentAvailble is true once the clock passes presentCooldown.
    /// </summary>
    private int _presentOpenedTime;
    private int _lastBeginShowingTime;
    private int _lastBeginFail;
    private int _currentStreak;
    private bool _otherOffersSetToZero = false;
    private int _lastBeginSuccess;
    /// <summary>
    /// Bird-type bank items that pass targeting. They are refilled before each search, because
    /// SetCurrentOfferItemByPet reads this list.
    /// </summary>
    private List<BankLibItem> _offerItems;
    public FirstPaySpecialOFferData()
    {
        _lastBeginShowingTime = 0;
        _lastBeginFail = PFExtension.GetTimestamp();
    }

    public bool BirdPurchased
    {
        get;
        private set;
    }

    /// <summary>
    /// Ownership of kitty, puppy and rabbit is read from pet ids 5–10 in user data. The bird uses
    /// its own saved flag.
    /// </summary>
    public bool KittyPurchased
    {
        get { return UserData.Instance.pets.IsEnabled(5) || UserData.Instance.pets.IsEnabled(6); }
    }

    public bool PuppyPurchased
    {
        get { return UserData.Instance.pets.IsEnabled(7) || UserData.Instance.pets.IsEnabled(8); }
    }

    public bool RabbitPurchased
    {
        get { return UserData.Instance.pets.IsEnabled(9) || UserData.Instance.pets.IsEnabled(10); }
    }

    /// <summary>
    /// True only when all four pets are owned. In that case IsActive and SetNextOfferItemByPet stop
    /// at once.
    /// </summary>
    public bool PetsPurchased
    {
        get { return BirdPurchased && KittyPurchased && PuppyPurchased && RabbitPurchased; }
    }

    /// <summary>
    /// The item shown before the last EndAccurate. Nothing here reads it.
    /// </summary>
    public BankLibItem LastOfferItem { get; private set; }

    public BankLibItem OfferItem
    {
        get;
        private set;
    }

    public int CurrentStreak
    {
        get { return _currentStreak; }
        set { _currentStreak = value; }
    }

    /// <summary>
    /// Reads the streak threshold from the fail offer settings. IsActive does not check it.
    /// </summary>
    public bool CurrentStreakEnough
    {
        get
        {
            return _currentStreak >= SettingsLibrary.Instance.client.failSpecialOffer.streak;
        }
    }

    public FirstPayOfferPet CurrentPet { get; set; }
    public FirstPayOfferPet NextPet { get; set; }
    public bool OfferPurchased { get; private set; }

    /// <summary>
    /// Remaining window seconds: activeTime minus the time since the start. It is negative once the
    /// window has ended, and OfferingNow treats zero as still showing.
    /// </summary>
    public int TimeOfAction(bool needMathf = true)
    {
        var timeResult = SettingsLibrary.Instance.client.birdSpecialOffer.activeTime - (PFExtension.GetTimestamp() - _lastBeginShowingTime);

        if (!needMathf)
        {
            return timeResult;
        }

        return UnityEngine.Mathf.Max(0, timeResult);
    }

    public bool IsActiveOnServer { get => IsActive; }

    /// <summary>
    /// Cooldown before the next window when the last one ended unbought, counted from the end of
    /// the window because the negative remaining time is added.
    /// </summary>
    public int FailTime(bool needMathf = true)
    {
        var timeResult = SettingsLibrary.Instance.client.birdSpecialOffer.inactiveTime + TimeOfAction(false);

        if (!needMathf)
        {
            return timeResult;
        }

        return UnityEngine.Mathf.Max(0, timeResult);
    }

    public int SuccessTime(bool needMathf = true)
    {
        var timeResult = SettingsLibrary.Instance.client.birdSpecialOffer.cooldownSuccess + TimeOfAction(false);

        if (!needMathf)
        {
            return timeResult;
        }

        return UnityEngine.Mathf.Max(0, timeResult);
    }

    /// <summary>
    /// True while the remaining time is zero or more. With a start timestamp of 0, the raw value is
    /// far below zero, so it reads false.
    /// </summary>
    public bool OfferingNow {  get { return TimeOfAction(false) >= 0; } }

    public FirstPaySpecialOfferSaveData CreateSave()
    {
        return new FirstPaySpecialOfferSaveData
        {
            beginShowTime = _lastBeginShowingTime,
            beginFailTime = _lastBeginFail,
            purchased = BirdPurchased,
            presentOpenedTime = _presentOpenedTime,
            otherOffersSetToZero = _otherOffersSetToZero,
            nextPet = NextPet,
            cooldownSuccess = _lastBeginSuccess,
            offerPurchased = OfferPurchased,
            currentPet = CurrentPet
        };
    }

    public void LoadFromSave(FirstPaySpecialOfferSaveData save)
    {
        _presentOpenedTime = save.presentOpenedTime;
        _lastBeginShowingTime = save.beginShowTime;
        _lastBeginFail = save.beginFailTime;
        _otherOffersSetToZero = save.otherOffersSetToZero;
        BirdPurchased = save.purchased;
        NextPet = save.nextPet;
        CurrentPet = save.currentPet;
        OfferPurchased = save.offerPurchased;
        _lastBeginSuccess = save.cooldownSuccess;
    }

    public void LoadFromSync(SyncResponse.FirstPaySpecialOffer sync, bool birdPurchased)
    {
        // A true value from the server wins. When the server reports false, the value passed in is
        // kept.
        BirdPurchased = sync.isBirdPurchased == false ? birdPurchased : sync.isBirdPurchased;
    }

    public bool PresentAvailble()
    {
        return PFExtension.GetTimestamp() - _presentOpenedTime >= SettingsLibrary.Instance.client.birdSpecialOffer.presentCooldown;
    }

    public void SetPresentOpenedTime()
    {
        _presentOpenedTime = PFExtension.GetTimestamp();
        UserData.Instance.Save();
    }

    /// <summary>
    /// A getter with side effects. It may end this window or the other offer, change CurrentPet and
    /// NextPet, start a window and save.
    /// </summary>
    public bool IsActive
    {
        get
        {
            if(PetsPurchased)
            {
                return false;
            }

            // OfferItem is not saved, so during a running window it is rebuilt from CurrentPet. If
            // the other special offer is showing, this one ends instead.
            if (TimeOfAction(false) >= 0 && OfferItem == null)
            {
                if (UserData.Instance.specialOffer.OfferingNow)
                {
                    EndAccurate();
                    return false;
                }

                _offerItems = BankLibrary.Instance.GetItemsWithDrop()
                                                  .FindAll(o => o.type == BankLibItem.SpecialOfferType.bird)
                                                  .FindAll(o => UserData.Instance.CheckTargeting(o));

                SetCurrentOfferItemByPet(CurrentPet);
            }

            // The current pet yields no item, for example because it has been bought, so the
            // getter moves on and searches the following pets.
            if (OfferItem == null)
            {
                CurrentPet++;
                // Checked again after advancing, so two offers never show at the same time while
                // this window still has time left.
                if (TimeOfAction(false) >= 0 && UserData.Instance.specialOffer.OfferingNow)
                {
                    EndAccurate();
                    return false;
                }

                SetNextOfferItemByPet();

                if (OfferItem == null)
                {
                    return false;
                }
            }

            // A window with time left is simply reported active.
            if (TimeOfAction(false) >= 0)
            {
                return true;
            }
            else
            {
                // After a purchase, the success cooldown must pass before a new window. Clearing
                // OfferPurchased afterwards returns later cycles to the inactive cooldown.
                if (OfferPurchased)
                {
                    if (SuccessTime(false) >= 0)
                    {
                        return false;
                    }
                    else
                    {
                        OfferPurchased = false;
                    }
                }
                else
                {
                    if (FailTime(false) >= 0)
                    {
                        return false;
                    }
                }
            }
            // Reached only once the window has ended and the cooldown in effect has passed.
            // BeginAction may still refuse.
            return BeginAction();
        }
    }

    /// <summary>
    /// Requires _offerItems to be filled. OfferItem is set only when the pet is not yet owned, and
    /// then to the first item whose drop matches that pet or to null, so for an owned pet it keeps
    /// its previous value.
    /// </summary>
    private void SetCurrentOfferItemByPet(FirstPayOfferPet pet)
    {
        if (pet == FirstPayOfferPet.Bird)
        {
            if (!BirdPurchased)
            {
                OfferItem = _offerItems.Find(o => o.drop.Exists(d => d.data.bird != 0));
            }
        }

        if (pet == FirstPayOfferPet.Kitty)
        {
            if (!KittyPurchased)
            {
                OfferItem = _offerItems.Find(o => o.drop.Exists(d => d.data.smallpet == 5 || d.data.smallpet == 6));
            }
        }

        if (pet == FirstPayOfferPet.Puppy)
        {
            if (!PuppyPurchased)
            {
                OfferItem = _offerItems.Find(o => o.drop.Exists(d => d.data.smallpet == 7 || d.data.smallpet == 8));
            }
        }

        if (pet == FirstPayOfferPet.Rabbit)
        {
            if (!RabbitPurchased)
            {
                OfferItem = _offerItems.Find(o => o.drop.Exists(d => d.data.smallpet == 9 || d.data.smallpet == 10));
            }
        }
    }

    /// <summary>
    /// Searches from NextPet around the whole pet cycle for the first unowned pet with an item, and
    /// leaves NextPet on that pet. For example, if NextPet is Puppy, the puppy is owned and a
    /// rabbit item exists, NextPet ends as Rabbit with the rabbit item set.
    /// </summary>
    private void SetNextOfferItemByPet()
    {
        if (PetsPurchased)
        {
            return;
        }

        // The largest enum value, used to wrap NextPet back to Bird after it is incremented past
        // the end.
        var maxValue = ((FirstPayOfferPet[])System.Enum.GetValues(typeof(FirstPayOfferPet))).Cast<FirstPayOfferPet>().Max();
        if (NextPet > maxValue)
        {
            NextPet = FirstPayOfferPet.Bird;
        }
        // Remembered so that the loop stops after one full cycle with no item found, leaving
        // OfferItem null.
        var oldNextPet = NextPet;
        OfferItem = null;
       _offerItems = BankLibrary.Instance.GetItemsWithDrop()
                                               .FindAll(o => o.type == BankLibItem.SpecialOfferType.bird)
                                               .FindAll(o => UserData.Instance.CheckTargeting(o));
        while (true)
        {
            SetCurrentOfferItemByPet(NextPet);
            if(OfferItem != null)
            {
                return;
            }
            NextPet++;
            if (NextPet > maxValue)
            {
                NextPet = FirstPayOfferPet.Bird;
            }
            if (oldNextPet == NextPet)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Refuses while the other special offer is showing, or when the last special offer to begin
    /// was this one.
    /// </summary>
    private bool BeginAction()
    {
        if(UserData.Instance.specialOffer.OfferingNow)
        {
            return false;
        }

        // Returning false here means two first-pay windows cannot begin in a row from this method.
        // It depends on lastSpecialOfferType being set to another value elsewhere.
        if(UserData.Instance.lastSpecialOfferType == LastSpecialOfferType.FirstPay)
        {
            return false;
        }

        Debug.LogWarning("BeginAction call 1");

        SetNextOfferItemByPet();
        // NextPet is advanced past the chosen pet even when no item is found, so the next search
        // starts one pet later.
        CurrentPet = NextPet;
        NextPet++;

        if (OfferItem == null)
        {
            return false;
        }

        // Ends the other special offer so that only this one shows, then marks this one as the
        // last to begin.
        UserData.Instance.specialOffer.EndAccurate();

        UserData.Instance.lastSpecialOfferType = LastSpecialOfferType.FirstPay;

        _otherOffersSetToZero = false;

        _lastBeginShowingTime = PFExtension.GetTimestamp();
        UserData.Instance.Save();

        return true;
    }

    public void PurchaseBird()
    {
        BirdPurchased = true;
        UserData.Instance.Save();
    }

    /// <summary>
    /// Shifting the start back by activeTime ends the window and turns the remaining time into
    /// minus the time since the start. For example, after 3600 s, SuccessTime becomes
    /// cooldownSuccess - 3600, so the cooldown counts from when the window began.
    /// </summary>
    public void Purchase()
    {
        OfferItem = null;
        _lastBeginSuccess = PFExtension.GetTimestamp();
        OfferPurchased = true;
        _lastBeginShowingTime -= SettingsLibrary.Instance.client.birdSpecialOffer.activeTime;
        UserData.Instance.Save();
        // Asks for a server sync after the purchase has been saved locally.
        RequestSync.Default(null);
    }

    /// <summary>
    /// Clears the item and moves the start back by the remaining time minus one. For example, with
    /// 500 s left, the start moves back 499 s and the remaining time becomes 1. The start is kept
    /// at zero or above.
    /// </summary>
    public void EndAccurate()
    {
        if (OfferItem != null)
        {
            LastOfferItem = OfferItem;
        }
        OfferItem = null;
        _lastBeginShowingTime -= TimeOfAction() - 1;
        if(_lastBeginShowingTime < 0)
        {
            _lastBeginShowingTime = 0;
        }
        UserData.Instance.Save();
    }

    /// <summary>
    /// Moves the start back so that the cooldown in effect has exactly 1 s left. For example, with
    /// timeDiff 300, the start moves back 299. A cooldown that is already over is left unchanged.
    /// </summary>
    public void EndCooldowns()
    {
        if (OfferPurchased)
        {
            var timeDiff = SettingsLibrary.Instance.client.birdSpecialOffer.cooldownSuccess + TimeOfAction(false);

            if (timeDiff > 0)
            {
                _lastBeginShowingTime -= timeDiff - 1;
            }
        }
        else
        {
            var timeDiff = SettingsLibrary.Instance.client.birdSpecialOffer.inactiveTime + TimeOfAction(false);

            if (timeDiff > 0)
            {
                _lastBeginShowingTime -= timeDiff - 1;
            }
        }
    }

    /// <summary>
    /// Returns the offer to its first state: the bird comes first, the targeting offer is marked as
    /// last, and pets 5–10 are removed from the user so those pets can be offered again.
    /// </summary>
    public void Reset()
    {
        _otherOffersSetToZero = false;
        BirdPurchased = false;
        OfferPurchased = false;
        _lastBeginShowingTime = 0;
        CurrentPet = FirstPayOfferPet.Bird;
        NextPet = FirstPayOfferPet.Bird;
        UserData.Instance.lastSpecialOfferType = LastSpecialOfferType.Targeting;
        for (int i = 5; i <= 10; i++)
        {
            UserData.Instance.pets.RemovePet(i);
        }
        UserData.Instance.Save();
    }
}
