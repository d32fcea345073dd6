using System;
using System.Collections.Generic;

/// <summary>
/// Runs its steps strictly one after another, then calls the done callback of Execute.
/// An async step receives its parameters (by convention param[0] is OnAsyncFuncDone as an Action)
/// and the chain waits until it calls OnAsyncFuncDone; a step that never calls it stalls the chain
/// for good. A sync step (AddFunc) is done when it returns.
/// Only one step runs at a time, so the single OnAsyncFuncDone always belongs to the running step.
/// </summary>
public sealed class SerialProcess
{
    private sealed class Step
    {
        public Action<object[]> func;
        public object[] param;
        public bool isAsync;
    }

    private readonly List<Step> _steps = new List<Step>();
    private int _nextStep;

    private Action<object[]> _onDone;
    private bool _started;
    private bool _done;

    /// <summary>
    /// Set while an async step has not reported done.
    /// </summary>
    private bool _waiting;

    /// <summary>
    /// Set while RunSteps loops. A step that continues synchronously from inside its own call
    /// only clears _waiting, and the loop goes on, so long chains do not nest calls.
    /// </summary>
    private bool _running;

    public void AddAsyncFunc(Action<object[]> func, params object[] param)
    {
        _steps.Add(new Step { func = func, param = param, isAsync = true });
    }

    public void AddFunc(Action<object[]> func, params object[] param)
    {
        _steps.Add(new Step { func = func, param = param, isAsync = false });
    }

    public void Execute(Action<object[]> onDone)
    {
        if (_started)
        {
            return;
        }
        _started = true;
        _onDone = onDone;
        RunSteps();
    }

    /// <summary>
    /// The continuation of the running async step. A call while no async step waits is ignored.
    /// </summary>
    public void OnAsyncFuncDone()
    {
        if (!_waiting)
        {
            return;
        }
        _waiting = false;
        RunSteps();
    }

    private void RunSteps()
    {
        if (_running)
        {
            return;
        }

        _running = true;
        try
        {
            while (!_waiting && _nextStep < _steps.Count)
            {
                Step step = _steps[_nextStep++];
                if (step.isAsync)
                {
                    _waiting = true;
                }
                if (step.func != null)
                {
                    step.func(step.param);
                }
            }
        }
        finally
        {
            _running = false;
        }

        if (!_waiting && _nextStep >= _steps.Count && !_done)
        {
            _done = true;
            if (_onDone != null)
            {
                _onDone(new object[0]);
            }
        }
    }
}
