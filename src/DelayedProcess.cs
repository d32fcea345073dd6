using System;

/// <summary>
/// A step whose process is built only when it starts: Execute calls the factory with its
/// parameters and executes the process it returns, forwarding the callback. A factory that
/// returns null makes an empty step that is done at once.
/// </summary>
public sealed class DelayedProcess : IAsyncProcess
{
    private readonly Func<object[], IAsyncProcess> _factory;
    private readonly object[] _factoryParams;

    private IAsyncProcess _process;
    private bool _killed;

    public DelayedProcess(Func<object[], IAsyncProcess> subprocessFactoryMethod, object[] subprocessFactoryMethodParams)
    {
        _factory = subprocessFactoryMethod;
        _factoryParams = subprocessFactoryMethodParams;
    }

    public bool Execute(Action<object[]> callback = null, bool skipCallbackIfInstant = false, bool syncMode = false, bool syncChildren = false, params object[] callbackParams)
    {
        if (_killed)
        {
            return false;
        }

        _process = _factory != null ? _factory(_factoryParams) : null;
        if (_process == null)
        {
            _process = new FuncProcess(null, null);
        }

        return _process.Execute(callback, skipCallbackIfInstant, syncMode, syncChildren, callbackParams);
    }

    public void Kill()
    {
        _killed = true;
        if (_process != null)
        {
            _process.Kill();
        }
    }

    public float GetProgress()
    {
        return _process != null ? _process.GetProgress() : 0f;
    }
}
