/*
 * List node that holds a callback and its neighbours, with a static pool of released nodes that
 * CreateTask reuses before allocating.
 */
using System;

public sealed class CallTask
{
    public Action func;
    public CallTask next;
    public CallTask prev;



    private const int POOL_SIZE = 50;
    private static readonly CallTask[] Pool = new CallTask[POOL_SIZE];
    private static int _poolItemCount;

    public static CallTask CreateTask(Action func)
    {
        CallTask task = _poolItemCount == 0 ? new CallTask() : Pool[--_poolItemCount];
        task.func = func;
        return task;
    }

    public static void ReleaseTask(CallTask task)
    {
        task.func = null;
        // Once 50 nodes are pooled, further released nodes are not kept.
        if (_poolItemCount < Pool.Length)
        {
            Pool[_poolItemCount++] = task;
        }
    }
}
