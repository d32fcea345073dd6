/// <summary>
/// A pet phrase trigger that fired: which trigger, how urgent, for which pet (0 for any) and
/// after what delay.
/// </summary>
public class TriggerInfo
{
    public int triggerId;
    public int priority;
    public int targetPetId;
    public float delay;

    public TriggerInfo ShallowCopy()
    {
        return (TriggerInfo)MemberwiseClone();
    }
}
