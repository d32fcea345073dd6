/*
 * Tracks a timed bank offer that collects crystals up to limits taken from the chosen item's pig
 * data. Reading IsActive drives the whole cycle. It drops an empty or expired item and picks a new
 * one by targeting. It then reports true while the showing runs and false during the reject or
 * accept delay; otherwise it starts a new showing. All timing comes from one start stamp,
 * _lastBeginShowingTime, which Purchase and SetToZero move, and state round-trips through
 * CreateSave and LoadFromSave.
 */
using System;
using UnityEngine;
using ZalmeNex;

public class MoneyBoxOfferData : ISpecialOfferListener
{
    /// <summary>
    /// Start stamp of the current showing; a value of 0 makes the showing and both delays read as
    /// long over.
    /// </summary>
    private int _lastBeginShowingTime;
    private int _lastBeginFail;
    private int _lastBeginSuccess;
    private int _windowShowStamp;
    /// <summary>
    /// Filled from PigData.capacity by SetCrystalLimits and not saved; both stay 0 until an item
    /// with pig data is set, so IsFull then reads true with no crystals.
    /// </summary>
    private int _minCrystalLimit;
    private int _maxCrystalLimit;

    #region SaveInfo

    public MoneyBoxOfferData()
    {
        _lastBeginShowingTime = 0;
        _lastBeginFail = PFExtension.GetTimestamp();
        _lastBeginSuccess = PFExtension.GetTimestamp();
    }

    public bool Purchased { get;private set;  }

    public BankLibItem OfferItem { get; private set; }

    public int CrystalCount { get; private set; }

    public int PigCounter { get; private set; }
    
    public long ActivationStamp { get; private set; }

    public bool WasActiveLastSession { get; set; }


    public PigLibItem  PigData
    {
        get
        {
            // An id of 0 counts as no item; if the held item lacks pig data it is swapped for the
            // library copy with the same id, and the result can still be null.
            if (OfferItem == null || OfferItem.id == 0)
            {
                return null;
            }

            var pigData = OfferItem.GetPigData();
            if (pigData == null)
            {
                OfferItem = BankLibrary.Instance.GetItem(OfferItem.id);
            }
            
             return OfferItem.GetPigData();
        }
    }

    public bool IsFull => CrystalCount >= _maxCrystalLimit;
    public bool IsHalf => CrystalCount > _minCrystalLimit;
    public bool IsFew => CrystalCount > 0;

    public int GetMinCrystalLimit()
    {
        return _minCrystalLimit;
    }

    public int GetMaxCrystalLimit()
    {
        return _maxCrystalLimit;
    }

    private void SetCrystalLimits()
    {
        if (PigData == null)
        {
            return;
        }
        _minCrystalLimit = PigData.capacity.half;
        _maxCrystalLimit = PigData.capacity.max;
    }

    /// <summary>
    /// Pig duration minus time elapsed since the start stamp: duration 3600, start 10000 and now
    /// 12000 give 1600; false keeps negatives, which tell how long ago the showing ended.
    /// </summary>
    public int TimeOfAction(bool needMathf = true)
    {
        if (PigData == null)
        {
            return 0;
        }
        var time = PigData.duration - (PFExtension.GetTimestamp() - _lastBeginShowingTime);
        if (!needMathf)
        {
            return time;
        }
        return Mathf.Max(0, time);
    }
    
    public bool IsActiveOnServer => IsActive;

    public int FailTime(bool needMathf = true)
    {
        // The reject delay counts from when the showing ended: reject 3600 and TimeOfAction -1000
        // leave 2600; SuccessTime works the same with the accept delay.
        var time = PigData.delay.reject + TimeOfAction(false);
        if (!needMathf)
        {
            return time;
        }
        return Mathf.Max(0, time);
    }

    public int SuccessTime(bool needMathf = true)
    {
        var time = PigData.delay.accept + TimeOfAction(false);
        if (!needMathf)
        {
            return time;
        }
        return Mathf.Max(0, time);
    }
    
    public MoneyBoxOfferSaveData CreateSave()
    {
        return new MoneyBoxOfferSaveData
        {
            duration = _lastBeginShowingTime,
            cooldownFail = _lastBeginFail,
            cooldownSuccess = _lastBeginSuccess,
            purchased = Purchased,
            offerItem = OfferItem,
            crystalCount = CrystalCount,
            windowShowStamp = _windowShowStamp,
            pigCounter = PigCounter,
            activationStamp = ActivationStamp,
            wasActiveLastSession = WasActiveLastSession
        };
    }

    public void LoadFromSave(MoneyBoxOfferSaveData save)
    {
        _lastBeginShowingTime = save.duration;
        _lastBeginFail = save.cooldownFail;
        _lastBeginSuccess = save.cooldownSuccess;
        Purchased = save.purchased;
        OfferItem = save.offerItem;
        CrystalCount = save.crystalCount;
        if (OfferItem != null && OfferItem.id != 0)
        {
            Debug.LogWarning($"offer id: {OfferItem.id}");
            SetCrystalLimits();
        }
        _windowShowStamp = save.windowShowStamp;
        PigCounter = save.pigCounter;
        ActivationStamp = save.activationStamp;
        WasActiveLastSession = save.wasActiveLastSession;
        // Runs last because it needs the restored item, start stamp and WasActiveLastSession.
        CheckLastSession();
    }

    private void CheckLastSession()
    {
        if (OfferItem == null || OfferItem.id == 0)
        {
            return;
        }
        // A showing that ran out while the game was closed but had been active last session logs
        // one delete entry, and the cleared flag stops later loads repeating it.
        if (TimeOfAction(false) < 0 && WasActiveLastSession)
        {
            LogManager.Instance.Table.AddPig("delete", true, 0);
            WasActiveLastSession = false;
        }
    }

    public void LoadFromSync(SyncResponse.MoneyBoxOffer sync)
    {
        CrystalCount = sync.crystal;
    }

    #endregion
    
    public bool IsActive
    {
        get
        {
            // && binds tighter than ||, so an item with id 0 or an expired showing is dropped;
            // during a delay each read that finds an item therefore zeroes CrystalCount and saves.
            if (OfferItem != null && OfferItem.id == 0 || OfferItem != null && TimeOfAction(false) < 0) 
            {
                OfferItem = null;
            }
            if (OfferItem == null)
            {
                OfferItem = FindByTargeting(BankLibrary.Type.MoneyBox);
                if (OfferItem == null || PigData == null)
                {
                    return false;
                }
                SetCrystalLimits();
                CrystalCount = 0;
                UserData.Instance.Save();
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
     
    private bool BeginAction()
    {
        _lastBeginShowingTime = PFExtension.GetTimestamp();
        if (OfferItem == null)
        {
            return false;
        }

        Purchased = false;
        WasActiveLastSession = true;
        PigCounter++;
        ActivationStamp = PFExtension.GetTimestampInMilliseconds();
        LogManager.Instance.Table.AddPig("start", false, 0);
        UserData.Instance.Save();
        return true;
    }

    public void Purchase()
    {
        _lastBeginSuccess = PFExtension.GetTimestamp();
        Purchased = true;
        EndAction();
    }

    public void AddCrystalCount(int count)
    {
        // IsFull is checked first, so IsActive, which can start a showing, is read only when not
        // full; the total can pass max, as 490 of 500 plus 10 at multiplier 2 gives 510.
        if(IsFull || !IsActive)
        { return; }
        
        CrystalCount += count * PigData.multiplier;
    }

    private void EndAction()
    {
        EndAccurate();
        UserData.Instance.Save();
    }

    public void SetToZero()
    {
        _lastBeginShowingTime = 0;
        ActivationStamp = 0;
        UserData.Instance.Save();
    }

    public void Reset()
    {
        UserData.Instance.lastSpecialOfferType = LastSpecialOfferType.Targeting;
        Purchased = false;
        SetToZero();
    }
    
    public void SetWindowOpened()
    {
        _windowShowStamp = PFExtension.GetTimestampSimple();
        UserData.Instance.Save();
    }

    public bool CanShowWindowOnStart()
    {
        var dt = GarmeRel.DateTimeExtension.FromSecondsTimeStamp(default(DateTime), _windowShowStamp);
        var currentDt = GarmeRel.DateTimeExtension.FromSecondsTimeStamp(default(DateTime), PFExtension.GetTimestampSimple());
        // Day, month and year are compared one by one, so a smaller value in any field of the
        // stored stamp counts as an earlier day.
        if (IsFull && (dt.Day < currentDt.Day || dt.Month < currentDt.Month || dt.Year < currentDt.Year))
        {
            return true;
        }
        return false;
    }

    public int GetPigSubstep()
    {
        if (IsHalf)
        {
            return 2;
        }
        return 1;
    }

    public string GetStatus()
    {
        if (IsHalf)
        {
            return "yes";
        }

        return "no";
    }
    
    private void EndAccurate()
    {
        // Leaves one unit on the timer: duration 3600, start 1000000 and now 1001000 give 2600
        // left, the start moves to 997401, and TimeOfAction then returns 1.
        _lastBeginShowingTime -= TimeOfAction(true) - 1;
        if (_lastBeginShowingTime < 0)
        {
            _lastBeginShowingTime = 0;
        }
        UserData.Instance.Save();
    }
}
