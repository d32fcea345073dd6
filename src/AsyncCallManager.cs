/*
 * Spreads callbacks across frames under a millisecond budget. On every update of the main
 * behaviour, OnEnterFrame restarts the budget and drains queued tasks until it is spent. AddTask
 * runs a callback at once while budget remains and no drain is running, and otherwise appends it
 * to a pooled linked list. The process classes reach this through the static Instance.
 */
using UnityEngine;

public sealed class AsyncCallManager : IAsyncCallManager
{
    public static readonly AsyncCallManager Instance = new AsyncCallManager();

    /// <summary>
    /// Budget in milliseconds, zero until MaxTimePerFrame(int) is called. At zero, each frame runs
    /// one task: either a queued one in OnEnterFrame or the first direct AddTask call.
    /// </summary>
    private int _maxTimePerFrame;
    private readonly CallTaskList _taskList;

    private int _frameStartStamp;
    private bool _processingAllowed;
    private bool _taskListProcessingInProgress;

    public AsyncCallManager()
    {
        _taskList = new CallTaskList();
        SingletonBehavior<MainBehavior>.Instance.updateDelegate += OnEnterFrame;
        OnEnterFrame();
    }

    private void OnEnterFrame()
    {
        _frameStartStamp = GetTimer();
        _processingAllowed = true;
        if (_taskList.firstTask != null)
        {
            ProcessTaskList();
        }
    }

    private void ProcessTaskList()
    {
        _taskListProcessingInProgress = true;
        while (_taskList.firstTask != null)
        {
            // The node is unlinked and pooled before func runs, so func may add or remove tasks
            // freely.
            CallTask task = _taskList.UnshiftTask();
            System.Action func = task.func;
            CallTask.ReleaseTask(task);
            func();
            // The budget is checked after each call, so at least one task runs per frame even when
            // that call alone overruns it.
            if (GetTimer() - _frameStartStamp >= _maxTimePerFrame)
            {
                _processingAllowed = false;
                break;
            }
        }
        _taskListProcessingInProgress = false;
    }

    public CallTask AddTask(System.Action func, bool syncMode = false)
    {
        if (syncMode)
        {
            func();
            return null;
        }
        if (_processingAllowed && !_taskListProcessingInProgress)
        {
            // The flag is updated before the call so nested AddTask calls made by func see the
            // current budget, and again afterwards for later calls.
            _processingAllowed = GetTimer() - _frameStartStamp < _maxTimePerFrame;
            func();
            _processingAllowed = GetTimer() - _frameStartStamp < _maxTimePerFrame;
            return null;
        }
        return _taskList.AddTask(CallTask.CreateTask(func));
    }

    public void RemoveTask(CallTask task)
    {
        _taskList.RemoveTask(task);
    }

    public int MaxTimePerFrame()
    {
        return _maxTimePerFrame;
    }

    public void MaxTimePerFrame(int value)
    {
        _maxTimePerFrame = value;
    }

    private static int GetTimer()
    {
        return (int)(Time.realtimeSinceStartup * 1000f);
    }
}
