/*
 * Counts sessions and measures, in milliseconds, each session's length and the gap since the
 * previous one ended.
 */
using UnityEngine;

public class UserSessionData
{
    public int counter = 0;
    public long stamp = 0;
    public long inactivity = 0;
    public long duration = 0;

    long _beginTime = 0;
    long _endTime = 0;

    public UserSessionData()
    {
    }

    public void BeginNewSession()
    {
        counter++;
        _beginTime = ZalmeNex.PFExtension.GetTimestampInMilliseconds();

        // Inactivity is computed only once an end time exists, from an earlier EndSession or from
        // save.
        if (_endTime > 0)
        {
            inactivity = ZalmeNex.PFExtension.GetTimestampInMilliseconds() - _endTime;
        }
    }

    public void EndSession()
    {
        _endTime = ZalmeNex.PFExtension.GetTimestampInMilliseconds();
        duration = _endTime - _beginTime;
    }

    public void Clear()
    {
        counter = 0;
        inactivity = 0;
        duration = 0;
    }

    public SessionSaveData CreateSave()
    {
        return new SessionSaveData()
        {
            count = counter,
            endSessionTime = _endTime,
            beginTime = _beginTime
        };
    }

    /// <summary>
    /// Begin time is saved but not restored, so duration depends on BeginNewSession running first.
    /// </summary>
    public void LoadFromSave(SessionSaveData save)
    {
        counter = save.count;
        _endTime = save.endSessionTime;
    }

    /// <summary>
    /// Sync can only raise the counter, never lower it.
    /// </summary>
    public void LoadFromSync(int sid)
    {
        if (counter < sid)
        {
            counter = sid;
        }
    }
}
