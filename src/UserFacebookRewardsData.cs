/// <summary>
/// Tracks whether the login reward was taken, plus two counters (free boosts used and free lives
/// asked) that go back to zero once the calendar day of the current timestamp differs from the last
/// reset. Both counter getters and both increments call TryResetBonusData first, so a count left
/// from an earlier day is zeroed before it is read or raised. Every change that happens outside
/// loading and Clear is saved through UserData.Instance.Save.
/// </summary>
public class UserFacebookRewardsData
{
    bool _isLoginRewardReceived;
    int _freeBoostsUsedCount;
    int _freeLivesAskedCount;
    /// <summary>
    /// Zero means no reset has happened yet, and CanResetBonusData then reports true.
    /// </summary>
    int _lastResetStamp;

    public bool IsLoginRewardReceived => _isLoginRewardReceived;

    public int FreeBoostsUsedCount
    {
        get
        {
            // Reading this count can reset both counters and save as a side effect.
            TryResetBonusData();

            return _freeBoostsUsedCount;
        }
    }

    public int FreeLivesAskedCount
    {
        get
        {
            TryResetBonusData();

            return _freeLivesAskedCount;
        }
    }

    public bool CanResetBonusData
    {
        get
        {
            if (_lastResetStamp == 0) return true;

            int currentStamp = ZalmeNex.DorbeVan.GetTimestamp();
            var now = ZalmeNex.DorbeVan.TimestampToDateTime(currentStamp);
            var last = ZalmeNex.DorbeVan.TimestampToDateTime(_lastResetStamp);

            // Compares calendar dates rather than 24 hours elapsed. Example: 23:59 and 00:01 the
            // next day count as different days.
            return (now.Day != last.Day || now.Month != last.Month || now.Year != last.Year);
        }
    }

    public void IncrementFreeBoostsUsed()
    {
        TryResetBonusData();

        _freeBoostsUsedCount++;
        UserData.Instance.Save();
    }

    public void IncrementFreeLivesAsked()
    {
        TryResetBonusData();

        _freeLivesAskedCount++;
        UserData.Instance.Save();
    }

    public void TryResetBonusData()
    {
        if (CanResetBonusData)
        {
            _freeBoostsUsedCount = 0;
            _freeLivesAskedCount = 0;
            // Stamping now keeps further calls on the same day from resetting again.
            _lastResetStamp = ZalmeNex.DorbeVan.GetTimestamp();
            UserData.Instance.Save();
        }
    }

    public void MarkLoginRewardAsReceived()
    {
        _isLoginRewardReceived = true;
        UserData.Instance.Save();
    }

    public FacebookRewardsSaveData CreateSave()
    {
        return new FacebookRewardsSaveData
        {
            isLoginRewardReceived = _isLoginRewardReceived,
            freeBoostsUsedCount = _freeBoostsUsedCount,
            freeLivesAskedCount = _freeLivesAskedCount,
            lastResetStamp = _lastResetStamp
        };
    }

    /// <summary>
    /// Stale counts are not reset here; that happens on the next read or increment.
    /// </summary>
    public void LoadFromSave(FacebookRewardsSaveData saveData)
    {
        _isLoginRewardReceived = saveData.isLoginRewardReceived;
        _freeBoostsUsedCount = saveData.freeBoostsUsedCount;
        _freeLivesAskedCount = saveData.freeLivesAskedCount;
        _lastResetStamp = saveData.lastResetStamp;
    }

    public void Clear()
    {
        _isLoginRewardReceived = false;
        _freeBoostsUsedCount = 0;
        _freeLivesAskedCount = 0;
        _lastResetStamp = 0;
    }
}
