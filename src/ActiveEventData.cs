/// <summary>
/// The event being played. SceneLoader loads it before the event scene opens and clears it when
/// the player goes back to a location.
/// </summary>
public class ActiveEventData
{
    public static readonly ActiveEventData Instance = new ActiveEventData();

    public EventDataItem CurrentEvent { get; private set; }

    public bool IsLoaded
    {
        get { return CurrentEvent != null; }
    }

    public void Load(EventDataItem dataItem)
    {
        CurrentEvent = dataItem;
    }

    public void Clear()
    {
        CurrentEvent = null;
    }
}
