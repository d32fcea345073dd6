/// <summary>
/// Something that holds the game flow while it exists. IFlowBlockerListener is told when one is
/// added and removed, by instance, so it can tell which blockers are still there.
/// </summary>
public class PauseBlocker
{
}
