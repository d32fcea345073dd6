/*
 * Tracks the daily bonus cycle: the current day within a ten-day round, how many rounds were
 * completed and the time of the last drop. The save, sync and clear paths set all three fields.
 */
using ZalmeNex;

public class UserDailyBonusData
{
    private int _lastDay;
    private int _lastDropTime;
    private int _roundCount;
    
    public UserDailyBonusData()
    {
    }

    public int GetLastDay()
    {
        return _lastDay;
    }

    public int GetLastDropTime()
    {
        return _lastDropTime;
    }
    
    public int RoundCount()
    {
        return _roundCount;
    }

    public void UpdateDay()
    {
        _lastDay++;
        // The day runs 0 to 9: a claim on day 9 wraps it to 0 and adds a round.
        if (_lastDay >= 10)
        {
            _lastDay = 0;
            _roundCount++;
        }
        _lastDropTime = PFExtension.GetTimestamp();
    }

    public void LoadFromSave(DailyBonusSaveData data)
    {
        _lastDay = data.lastDay;
        _lastDropTime = data.lastDropTime;
        _roundCount = data.roundCount;
    }
    
    public DailyBonusSaveData CreateSave()
    {
        return new DailyBonusSaveData
        {
            lastDay = _lastDay,
            lastDropTime = _lastDropTime,
            roundCount = _roundCount
        };
    }

    public void Clear()
    {
        _lastDay = 0;
        _lastDropTime = 0;
        _roundCount = 0;
    }

    public void ResetTimer()
    {
        // Clears only the drop time; the day and the round stay.
        _lastDropTime = 0;
    }

    public void LoadFromSync(int lastDay, int lastDropTime, int roundCount)
    {
        _lastDay = lastDay;
        _lastDropTime = lastDropTime;
        _roundCount = roundCount;
    }
}
