using System;

/// <summary>
/// The source of pet phrase triggers: raises a trigger when a game event matches one of the
/// phrase trigger library's items.
/// </summary>
public class TriggersManager
{
    public static readonly TriggersManager Instance = new TriggersManager();

    public event Action<TriggerInfo> OnTriggerActivate;
}
