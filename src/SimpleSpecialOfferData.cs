/*
 * Runs the targeted special offer on timings from the client settings, taking turns with the
 * first-pay offer held in UserData. Reading IsActive resolves the item, either by walking the
 * new-offer chain from a stored id or by a targeting search. It then returns true while the
 * showing runs and false during the reject or accept delay; otherwise it starts the next showing
 * through BeginAction. Timing rests on one start stamp that Purchase, EndAccurate, EndCooldowns
 * and SetToZero shift, and only ids, stamps and flags are saved, so the item is resolved again
 * after a load.
 */
using System;
using UnityEngine;
using ZalmeNex;

public class SimpleSpecialOfferData : ISpecialOfferListener
{
    private int _lastBeginShowingTime;
    private int _lastBeginFail;
    private int _lastBeginSuccess;
    private int _currentID;
    private int _windowShowStamp;
    public int currentStreak;
    /// <summary>
    /// Makes CanShowWindowOnStart answer at most once until EndCooldowns clears it.
    /// </summary>
    private bool _windowAvailabilityAlreadyChecked;
    /// <summary>
    /// Set when IsActive takes the configured start item, so the next UpdateCurrentItem keeps that
    /// item instead of advancing the chain.
    /// </summary>
    private bool _isCurrentIdWasNull;

    #region SaveInfo

    public SimpleSpecialOfferData()
    {
        _lastBeginShowingTime = 0;
        _lastBeginFail = PFExtension.GetTimestamp();
        _lastBeginSuccess = PFExtension.GetTimestamp();
    }

    public int CurrentID => _currentID;

    public bool Purchased { get;private set;  }

    public BankLibItem OfferItem { get; private set; }

    public int TimeOfAction(bool needMathf = true)
    {
        // Duration and cooldowns come from the global specialOffer settings, not the item:
        // duration 3600 with 4000 elapsed gives -400.
        var time = SettingsLibrary.Instance.client.specialOffer.duration - (PFExtension.GetTimestamp() - _lastBeginShowingTime);
        if (!needMathf)
        {
            return time;
        }
        return Mathf.Max(0, time);
    }
    
    public bool IsActiveOnServer => IsActive;

    public int FailTime(bool needMathf = true)
    {
        var time = SettingsLibrary.Instance.client.specialOffer.cooldownFail + TimeOfAction(false);
        if (!needMathf)
        {
            return time;
        }
        return Mathf.Max(0, time);
    }

    public int SuccessTime(bool needMathf = true)
    {
        var time = SettingsLibrary.Instance.client.specialOffer.cooldownSuccess + TimeOfAction(false);
        if (!needMathf)
        {
            return time;
        }
        return Mathf.Max(0, time);
    }
    
    public SimpleSpecialOfferSaveData CreateSave()
    {
        // failBegan is always written as false, and OfferItem is not saved, only its id.
        return new SimpleSpecialOfferSaveData
        {
            duration = _lastBeginShowingTime,
            cooldownFail = _lastBeginFail,
            cooldownSuccess = _lastBeginSuccess,
            purchased = Purchased,
            failBegan = false,
            currentItemID = _currentID,
            windowShowStamp = _windowShowStamp
        };
    }

    public void LoadFromSave(SimpleSpecialOfferSaveData save)
    {
        _lastBeginShowingTime = save.duration;
        _lastBeginFail = save.cooldownFail;
        _lastBeginSuccess = save.cooldownSuccess;
        _currentID = save.currentItemID;
        Purchased = save.purchased;
        _windowShowStamp = save.windowShowStamp;
    }
    
    public void LoadFromSync(SyncResponse.SimpleSpecialOffer sync)
    {
        _currentID = sync.currentID;
    }

    #endregion
    
    public bool OfferingNow => TimeOfAction(false) >= 0;

    public bool IsActive
    {
        get
        {
            // this case need if once appear offer is night end when app is close
            if (OfferItem == null)
            {
                // While the first-pay offer is showing, this offer's timer is cut to its last unit
                // and it stays inactive.
                if (UserData.Instance.firstPaySpecialOffer.OfferItem != null && UserData.Instance.firstPaySpecialOffer.OfferingNow)
                {
                    EndAccurate();
                    return false;
                }
                
                if (SettingsLibrary.Instance.client.newSpecialOffers.isOn)
                {
                    // On first use the configured start item is taken if the user passes its
                    // targeting; failing that returns false and leaves the id at 0.
                    if (_currentID == 0)
                    {
                        _isCurrentIdWasNull = true;
                        var itemId = BankLibrary.Instance.GetItem(SettingsLibrary.Instance.client.newSpecialOffers.specialOfferStartItemID);
                        if (itemId != null)
                        {
                            if (!UserData.Instance.CheckTargeting(itemId))
                            {
                                return false;
                            }
                            _currentID = itemId.id;
                        }
                    }
                    var item = BankLibrary.Instance.GetItem(_currentID);
                    // The start item skips a second targeting check; any other stored id must pass
                    // targeting or no item is held.
                    if (_isCurrentIdWasNull)
                    {
                        OfferItem = item;
                    }
                    else
                    {
                        OfferItem = UserData.Instance.CheckTargeting(item) ? item : null;
                    }
                   
                }
                else
                {
                    OfferItem = FindByTargeting(BankLibrary.Type.SpecialOffer);
                }
                if (OfferItem == null)
                {
                    return false;
                }
            }
            if (TimeOfAction(false) >= 0)
            {
                return true;
            }
            if (Purchased)
            {
                if (SuccessTime(false) >= 0)
                {
                    return false;
                }
            }
            else
            {
                if (FailTime(false) >= 0)
                {
                    return false;
                }
            }

            return BeginAction();
        }
    }
    
    private BankLibItem FindByTargeting(BankLibrary.Type type)
    {
        return BankLibrary.Instance.GetItemsWithDrop()
           .FindAll(o => o.type == (int)type)
           .Find(o => UserData.Instance.CheckTargeting(o));
    }

    public void SetWindowOpened()
    {
        _windowShowStamp = PFExtension.GetTimestampSimple();
        UserData.Instance.Save();
    }

    public bool CanShowWindowOnStart()
    {
        if (!SettingsLibrary.Instance.client.newSpecialOffers.isOn)
        {
            return false;
        }

        if (_windowAvailabilityAlreadyChecked)
        {
            return false;
        }
        // Set before the date check, so later calls return false even if this one did.
        _windowAvailabilityAlreadyChecked = true;
        
        var dt = GarmeRel.DateTimeExtension.FromSecondsTimeStamp(default(DateTime), _windowShowStamp);
        var currentDt = GarmeRel.DateTimeExtension.FromSecondsTimeStamp(default(DateTime), PFExtension.GetTimestampSimple());
        if (dt.Day < currentDt.Day || dt.Month < currentDt.Month || dt.Year < currentDt.Year)
        {
            return true;
        }
        return false;    

    }

    public bool CanShowWindowAfterFail()
    {
        // Short-circuits, so IsActive, which can start a showing, is read only with new offers on;
        // a failCountForShow of 0 turns this off, and with 3 a streak of 3 or more qualifies.
        if (SettingsLibrary.Instance.client.newSpecialOffers.isOn &&
            IsActive &&
            SettingsLibrary.Instance.client.newSpecialOffers.failCountForShow > 0 &&
            currentStreak >= SettingsLibrary.Instance.client.newSpecialOffers.failCountForShow)
        {
            return true;
        }
        return false;
    }

    private bool BeginAction()
    {
        // While alternation blocks, the start stamp stays put, so each later IsActive read past
        // the delay tries again.
        if (CheckForAlternation())
        {
            return false;
        }
        _lastBeginShowingTime = PFExtension.GetTimestamp();
        // Runs before Purchased is reset, so the chain follows the bought or skipped link of the
        // showing that just ended.
        UpdateCurrentItem();
        if (OfferItem == null) {return false;};
        Purchased = false;
        // CheckForAlternation blocks this offer when the first-pay item is showing or this value
        // is FirstPay.
        UserData.Instance.lastSpecialOfferType = LastSpecialOfferType.Targeting;
        UserData.Instance.Save();
        return true;
    }

    private void UpdateCurrentItem()
    {
        if (!SettingsLibrary.Instance.client.newSpecialOffers.isOn)
        {
            return;
        }

        // Consumes the start-item flag, so the item picked in IsActive is shown as is for this
        // first showing.
        if (_isCurrentIdWasNull)
        {
            _isCurrentIdWasNull = false;
            return;
        }
        
        if (_currentID == 0)
        {
            var item = FindByTargeting(BankLibrary.Type.NewSpecialOffer);
            _currentID = item != null ? item.id : 0;            
        }
        else if (Purchased)
        {
            // The next id comes from the held item's bought or skipped link, and the item is kept
            // only if it passes targeting.
            _currentID = OfferItem.next.bought;            
        }
        else
        {
            _currentID = OfferItem.next.skipped;           
        }
        var item1 = BankLibrary.Instance.GetItem(_currentID);
        OfferItem = UserData.Instance.CheckTargeting(item1) ? item1 : null;
    }

    private bool CheckForAlternation()
    {
        if (UserData.Instance.firstPaySpecialOffer.OfferItem != null)
        {
            if (UserData.Instance.firstPaySpecialOffer.OfferingNow)
            {
                return true;
            }
            if (UserData.Instance.lastSpecialOfferType == LastSpecialOfferType.FirstPay)
            {
                return true;
            }
        }        
        return false;
    }

    public void Purchase()
    {
        _lastBeginSuccess = PFExtension.GetTimestamp();
        Purchased = true;
        EndAction();
    }

    private void EndAction()
    {
        // Moves the start back a full duration: with 1000 of 3600 left, TimeOfAction becomes
        // -2600, so 2600 of the accept delay counts as passed.
        _lastBeginShowingTime -= SettingsLibrary.Instance.client.specialOffer.duration;
        UserData.Instance.Save();
    }
    
    public void EndAccurate()
    {
        // Leaves one unit on the timer: 2600 left moves the start back 2599, so TimeOfAction
        // returns 1; a negative start is clamped to 0.
        _lastBeginShowingTime -= TimeOfAction(true) - 1;
        if (_lastBeginShowingTime < 0)
        {
            _lastBeginShowingTime = 0;
        }
        UserData.Instance.Save();
    }

    public void EndCooldowns()
    {
        _windowShowStamp = 0;
        _windowAvailabilityAlreadyChecked = false;
        if (Purchased)
        {
            // Leaves one unit of the current delay: cooldownFail 7200 with TimeOfAction -200 gives
            // 7000, the start moves back 6999, and FailTime becomes 1. Delays already over stay as
            // they are.
            var t = SettingsLibrary.Instance.client.specialOffer.cooldownSuccess + TimeOfAction(false);
            if (t > 0)
            {
                _lastBeginShowingTime -= t - 1;
            }
        }
        else
        {
            var t = SettingsLibrary.Instance.client.specialOffer.cooldownFail + TimeOfAction(false);
            if (t > 0)
            {
                _lastBeginShowingTime -= t - 1;
            }
        }
    }
    
    public void SetToZero()
    {
        // A zero start makes the showing and both delays read as long over, so the next IsActive
        // read can begin a new showing.
        _lastBeginShowingTime = 0;
        UserData.Instance.Save();
    }

    public void Reset()
    {
        // Clearing Purchased makes the chain and delay treat the last showing as skipped.
        UserData.Instance.lastSpecialOfferType = LastSpecialOfferType.Targeting;
        Purchased = false;
        SetToZero();
    }
}
