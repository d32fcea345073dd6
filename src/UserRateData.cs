/*
 * Holds the player's app rating state; the three public setters save all user data at once, while
 * loading from save sets fields without saving.
 */
using UnityEngine;

public class UserRateData
{
    private bool _wasRate5;
    /// <summary>
    /// Only carried through save and load; nothing else here reads or changes it.
    /// </summary>
    private int _closeStamp;
    private bool _lowRating;
    private int _lastRateTime;


    public UserRateData()
    {
    }

    public void LoadFromSave(RateSaveData rate)
    {
        _wasRate5 = rate.rated5Stars;
        _closeStamp = rate.closeStamp;
        _lowRating = rate.closeWithLowRating;
        _lastRateTime = rate.lastRateTime;
    }

    /// <summary>
    /// Writes the four fields back in the same shape LoadFromSave reads.
    /// </summary>
    internal RateSaveData CreateSave()
    {
        return new RateSaveData()
        {
            rated5Stars = _wasRate5,
            closeStamp = _closeStamp,
            closeWithLowRating = _lowRating,
            lastRateTime = _lastRateTime
        };
    }

    public bool Rated5Stars
    {
        get { return _wasRate5; }
        set
        {
            _wasRate5 = value;
            UserData.Instance.Save();
        }
    }
    public bool CloseWithLowRating
    {
        get { return _lowRating; }
        set
        {
            _lowRating = value;
            UserData.Instance.Save();
        }
    }

    public int LastRateTime
    {
        get { return _lastRateTime; }
        set
        {
            _lastRateTime = value;
            UserData.Instance.Save();
        }
    }
}
