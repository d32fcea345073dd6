/*
 * Wraps a function that reports its own completion by calling OnFuncDone, as an IAsyncProcess.
 * Execute schedules the function through AsyncCallManager and keeps the callback. The callback is
 * scheduled once both Execute has run and OnFuncDone has been called, in either order. Kill
 * cancels pending scheduled calls and calls killFunc only for a function that started but has not
 * finished.
 */
using System;

public sealed class AsyncFuncProcess : IAsyncProcess
{
    private readonly Action<object[]> _func;
    private readonly Func<float> _getProgressFunc;
    private readonly Action _killFunc;
    private object[] _params;

    private Action<object[]> _callback;
    private object[] _callbackParams;

    private CallTask _funcApplyTask;
    private CallTask _fireCallbackTask;

    private bool _funcApplied;
    private bool _executionDone;
    private bool _funcDone;
    private bool _syncMode;

    public AsyncFuncProcess(Action<object[]> func, Func<float> getProgressFunc = null, Action killFunc = null)
    {
        _func = func;
        _getProgressFunc = getProgressFunc;
        _killFunc = killFunc;
    }

    public void LoadParams(object[] param)
    {
        _params = param;
    }

    public void OnFuncDone()
    {
        _funcDone = true;
        if (_executionDone && _callback != null)
        {
            _fireCallbackTask = AsyncCallManager.Instance.AddTask(FireCallback, _syncMode);
        }
    }

    /// <summary>
    /// Returns true only when the function finished during this call and no callback task was left
    /// pending, for example because skipCallbackIfInstant was set or callback is null.
    /// </summary>
    public bool Execute(Action<object[]> callback = null, bool skipCallbackIfInstant = false, bool syncMode = false, bool syncChildren = false, params object[] callbackParams)
    {
        _funcApplyTask = AsyncCallManager.Instance.AddTask(ApplyFunc, syncMode);
        // When ApplyFunc runs at once and the function calls OnFuncDone inside it, _executionDone
        // is still false, so OnFuncDone schedules nothing and the else branch handles the
        // callback.
        if (!_funcDone)
        {
            _callback = callback;
            _callbackParams = callbackParams;
            _syncMode = syncMode;
        }
        else if (!skipCallbackIfInstant && (callback != null))
        {
            _callback = callback;
            _callbackParams = callbackParams;
            _fireCallbackTask = AsyncCallManager.Instance.AddTask(FireCallback, syncMode);
        }
        _executionDone = true;
        return _funcDone && _fireCallbackTask == null;
    }

    private void ApplyFunc()
    {
        _funcApplyTask = null;
        _func(_params);
        _funcApplied = true;
    }

    private void FireCallback()
    {
        _fireCallbackTask = null;
        _callback(_callbackParams);
    }

    public void Kill()
    {
        if (_funcApplyTask != null)
        {
            AsyncCallManager.Instance.RemoveTask(_funcApplyTask);
            _funcApplyTask = null;
        }
            
        if (_fireCallbackTask != null)
        {
            AsyncCallManager.Instance.RemoveTask(_fireCallbackTask);
            _fireCallbackTask = null;
        }
        
        _callback = null;

        // _funcApplied keeps killFunc from running for a function that never started.
        if (_funcApplied && !_funcDone && _killFunc != null)
        {
            _killFunc();
        }
    }

    public float GetProgress()
    {
        // A finished function always reports 1; without a progress function, an unfinished one
        // reports 0.
        return _funcDone? 1f: (_getProgressFunc != null? _getProgressFunc(): 0f);
    }
}
