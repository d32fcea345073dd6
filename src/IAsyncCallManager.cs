using System;

/// <summary>
/// Spreads calls over frames: AddTask runs the call at once while the frame's time budget lasts
/// and queues it for a later frame otherwise. A queued task can be removed before it runs.
/// </summary>
public interface IAsyncCallManager
{
    /// <summary>
    /// Returns null when the call ran at once, else the queued task.
    /// </summary>
    CallTask AddTask(Action func, bool syncMode = false);

    void RemoveTask(CallTask task);

    /// <summary>
    /// The time budget per frame, in milliseconds.
    /// </summary>
    int MaxTimePerFrame();

    void MaxTimePerFrame(int value);
}
