/// <summary>
/// The auto-generated event. Its scene is named after this class.
/// </summary>
public class AutoEvent
{
}
