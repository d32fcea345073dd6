using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// What DLCManager does with a downloaded bundle, and whom it tells. DLCManager runs Start on the
/// bundle and then calls Complete; when the download fails it calls Complete alone, so the callback
/// gets the default Result (null, or false).
/// </summary>
public abstract class BundleRoutine<T>
{
    /// <summary>
    /// The bundle's path relative to Main.staticUrl.
    /// </summary>
    protected string _url;

    private readonly Action<T> _callback;

    protected BundleRoutine(string url, Action<T> callback)
    {
        _url = url;
        _callback = callback;
    }

    public string Url
    {
        get { return _url; }
    }

    public T Result { get; protected set; }

    public abstract IEnumerator Start(AssetBundle bundle);

    public void Complete()
    {
        if (_callback != null)
        {
            _callback(Result);
        }
    }
}
