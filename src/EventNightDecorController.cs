/// <summary>
/// A night decor variant that reports itself as enabled in every case.
/// </summary>
public class EventNightDecorController : NightDecorController
{
    public EventNightDecorController() : base()
    {
    }

    public override bool CheckEnabled()
    {
        return true;
    }
}
