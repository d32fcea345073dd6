using System;

/// <summary>
/// A synchronous step: the function runs with its parameters and the step is done when it
/// returns. The run goes through AsyncCallManager like AsyncFuncProcess, so when the frame's
/// budget is spent it happens on a later frame and the callback follows then.
/// </summary>
public sealed class FuncProcess : IAsyncProcess
{
    private readonly Action<object[]> _func;
    private readonly object[] _params;

    private Action<object[]> _callback;
    private object[] _callbackParams;

    private CallTask _funcApplyTask;
    private CallTask _fireCallbackTask;

    private bool _funcDone;
    private bool _executing;
    private bool _syncMode;

    public FuncProcess(Action<object[]> func, object[] param)
    {
        _func = func;
        _params = param;
    }

    public bool Execute(Action<object[]> callback = null, bool skipCallbackIfInstant = false, bool syncMode = false, bool syncChildren = false, params object[] callbackParams)
    {
        _callback = callback;
        _callbackParams = callbackParams;
        _syncMode = syncMode;

        _executing = true;
        _funcApplyTask = AsyncCallManager.Instance.AddTask(ApplyFunc, syncMode);
        _executing = false;

        if (!_funcDone)
        {
            // Queued: ApplyFunc fires the callback when it runs.
            return false;
        }

        if (!skipCallbackIfInstant && _callback != null)
        {
            _fireCallbackTask = AsyncCallManager.Instance.AddTask(FireCallback, syncMode);
        }
        return _fireCallbackTask == null;
    }

    private void ApplyFunc()
    {
        _funcApplyTask = null;
        if (_func != null)
        {
            _func(_params);
        }
        _funcDone = true;

        // Ran inside Execute: Execute itself decides about the callback.
        if (!_executing && _callback != null)
        {
            _fireCallbackTask = AsyncCallManager.Instance.AddTask(FireCallback, _syncMode);
        }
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
    }

    public float GetProgress()
    {
        return _funcDone ? 1f : 0f;
    }
}
