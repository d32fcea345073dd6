/// <summary>
/// Notified whenever a PauseBlocker is added or removed.
/// </summary>
public interface IFlowBlockerListener {
    void OnFlowBlockerAdded(PauseBlocker blocker);
    void OnFlowBlockerRemoved(PauseBlocker blocker);
}
