/*
 * Schedules callbacks on an integer clock advanced by Update. Pending events form a doubly linked
 * list kept sorted by stamp, with head and tail pointers that are either both null or both set.
 * Add inserts by scanning back from the tail, and Update pops and runs, in order, every event
 * whose stamp has been reached. Events added during an Update with zero or negative delay fire at
 * once instead of being queued. Clear drops everything and resets the clock to zero.
 */
using System;

public class TimeLineEvent
{
    public TimeLineEvent next;
    public TimeLineEvent prev;
    public int stamp;
    public Action<object[]> callback;
    public object[] callbackParams;

    public TimeLineEvent()
    {
    }

    public void Load(int stamp, Action<object[]> callback, object[] callbackParams)
    {
        this.callbackParams = callbackParams;
        this.callback = callback;
        this.stamp = stamp;
    }

    public void End()
    {
        if (this.stamp > 1)
        {
            // Subtracting stamp + 1 leaves -1: a stamp of 40 becomes 40 - 41 = -1. Stamps of 1 or
            // less are left unchanged.
            this.stamp -= this.stamp + 1;
        }
    }

    public void Clear()
    {
        next = null;
        prev = null;
        // Dropping references lets the callback and its arguments be collected; a handle kept by a
        // caller has a null callback once the event has fired.
        callback = null;
        callbackParams = null;
    }
}

public class TimeLineManager
{
    private TimeLineEvent _firstEvent;
    private TimeLineEvent _lastEvent;
    private int _currentStamp;
    private bool _isUpdateInProgress;
    
    public TimeLineManager()
    {
    }

    public void Load()
    {
    }

    public void Update(int timmePassed)
    {
        _currentStamp += timmePassed;
        if (_firstEvent != null)
        {
            _isUpdateInProgress = true;
            TimeLineEvent timeLineEvent = _firstEvent;
            while (timeLineEvent != null && timeLineEvent.stamp <= _currentStamp)
            {
                // The head is unlinked before its callback runs, so a callback that adds or clears
                // events works on a consistent list; the loop then re-reads the head.
                _firstEvent = timeLineEvent.next;
                if (_firstEvent != null)
                {
                    _firstEvent.prev = null;
                }
                else
                {
                    _lastEvent = null;
                }

                timeLineEvent.callback(timeLineEvent.callbackParams);
                timeLineEvent.Clear();
                timeLineEvent = _firstEvent;
            }

            _isUpdateInProgress = false;
        }
    }

    public TimeLineEvent Add(int delay, Action<object[]> callback, params object[] callbackParams)
    {
        // During an Update such an event would already be due, so it runs immediately and no
        // handle is returned. Outside Update, a zero delay is queued and fires on the next Update.
        if (_isUpdateInProgress && delay <= 0)
        {
            callback(callbackParams);
            return null;
        }
        else
        {
            delay += _currentStamp;
            TimeLineEvent timeLineEvent = new TimeLineEvent();
            timeLineEvent.Load(delay, callback, callbackParams);
            if (_firstEvent != null)
            {
                // The backward scan stops at the last event whose stamp is not greater, so equal
                // stamps fire in the order they were added. For example, stamp 10 added to [5, 10,
                // 20] lands between the existing 10 and 20.
                TimeLineEvent reverse = _lastEvent;
                do
                {
                    if (reverse.stamp > timeLineEvent.stamp)
                    {
                        reverse = reverse.prev;
                    }
                    else
                    {
                        break;
                    }
                } while (reverse != null);

                if (reverse != null)
                {
                    timeLineEvent.next = reverse.next;
                    timeLineEvent.prev = reverse;
                    reverse.next = timeLineEvent;
                    if (timeLineEvent.next != null)
                    {
                        timeLineEvent.next.prev = timeLineEvent;
                    }
                    else
                    {
                        _lastEvent = timeLineEvent;
                    }
                }
                else
                {
                    // Every queued stamp was larger, so the event becomes the new head.
                    timeLineEvent.next = _firstEvent;
                    _firstEvent.prev = timeLineEvent;
                    _firstEvent = timeLineEvent;
                }
            }
            else
            {
                _firstEvent = timeLineEvent;
                _lastEvent = timeLineEvent;
            }

            return timeLineEvent;
        }
    }

    public void Clear()
    {
        TimeLineEvent timeLineEvent = this._firstEvent;
        while (timeLineEvent != null)
        {
            TimeLineEvent next = timeLineEvent.next;
            timeLineEvent.Clear();
            timeLineEvent = next;
        }

        _firstEvent = null;
        _lastEvent = null;
        _isUpdateInProgress = false;
        _currentStamp = 0;
    }

    public bool IsStable => _firstEvent == null;

    public int CurrentTime => _currentStamp;
}
