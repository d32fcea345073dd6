/*
 * Wraps the first-win event: it is active when the library has a first-win event, the user passes
 * its targeting and its time has not run out, and it exposes the first additional drop of that
 * event.
 */
using ZalmeNex;

public class FirstWinEventData : EventDataItem
{
    public FirstWinEventData(string type, string sceneName = null) : base(type, sceneName)
    {
    }

    /// <summary>
    /// Stored in the base class's current event save, so it is kept along with that save.
    /// </summary>
    public bool IsShown
    {
        get
        {
            return CurrentEventSave.isShown;
        }
        set
        {
            CurrentEventSave.isShown = value;
        }
    }

    /// <summary>
    /// CheckIteration runs first, then the event item is fetched again from the library on every
    /// read, so IsActive always follows the library.
    /// </summary>
    public override bool IsActive
    {
        get
        {
            CheckIteration();
            return TryUpdateEventItem() && UserData.Instance.CheckTargeting(EventItem) && TimeOfAction(true) > 0;
        }
    }

    protected override bool TryUpdateEventItem()
    {
        EventItem = EventLibrary.Instance.GetFirstWinEvent();
        if (EventItem == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires the event to have at least one additional drop. Only the first one is returned, or
    /// null when there is no event.
    /// </summary>
    public DropData GetDrop()
    {
        if(EventItem != null)
        {
            return EventItem.eventAdditionalDrop[0];
        }
        else
        {
            return null;
        }
    }
    
    /// <summary>
    /// The count of currency id 3 in the first additional drop, or 0 when there is no event.
    /// </summary>
    public int GetCurrencyDrop()
    {
        if (EventItem != null)
        {
            return EventItem.eventAdditionalDrop[0].GetCurrencyCount(3);
        }
        else
        {
            return 0;
        }
    }
}
