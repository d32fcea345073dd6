/// <summary>
/// Doubly linked first-in-first-out queue of CallTask nodes. AddTask appends at the tail,
/// RemoveTask unlinks any node and clears its links, and UnshiftTask takes the head, so it needs a
/// non-empty list. AddTask does not reset task.next, so added nodes must already be unlinked, as
/// RemoveTask leaves them.
/// </summary>
public sealed class CallTaskList
{
    public CallTask firstTask;
    private CallTask _lastTask;

    public CallTask AddTask(CallTask task)
    {
        if (_lastTask != null)
        {
            _lastTask.next = task;
        }
        task.prev = _lastTask;
        if (firstTask == null)
        {
            firstTask = task;
        }
        _lastTask = task;
        return task;
    }

    public void RemoveTask(CallTask task)
    {
        CallTask nextTask = task.next;
        CallTask prevTask = task.prev;
        if (firstTask == task)
        {
            firstTask = nextTask;
        }
        if (_lastTask == task)
        {
            _lastTask = prevTask;
        }
        if (prevTask != null)
        {
            prevTask.next = nextTask;
        }
        if (nextTask != null)
        {
            nextTask.prev = prevTask;
        }
        task.prev = null;
        task.next = null;
    }

    public CallTask UnshiftTask()
    {
        CallTask task   = firstTask;
        RemoveTask(task);
        return task;
    }
}
