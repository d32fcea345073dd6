/*
 * Holds a callback and its arguments as an IActor for later execution. Play invokes the callback
 * once with the stored array, removes itself from its manager, then drops every reference.
 */
using System;
using UnityEngine;

public class DelayedEffect : IActor
{
    /// <summary>
    /// Incremented once per construction and shared by all instances.
    /// </summary>
    public static int instanceCounter = 0;
    private System.Action<object[]> _callback;
    private object[] _callbackParams;
    private ActorManager _manager;
    
    public DelayedEffect(System.Action<object[]> callback, params object[] callbackParams)
    {
        instanceCounter++;
        this._callback = callback;
        this._callbackParams = callbackParams;
    }

    public ActorManager Manager
    {
        get
        {
            return _manager;
        }
        set
        {
            _manager = value;
        }
    }

    public void Play()
    {
        this._callback(this._callbackParams); 
        // Manager must be set before Play. Clear afterwards leaves the callback null, so Play
        // works only once.
        this._manager.Remove(this);
        Clear();
    }

    public void Clear()
    {
        _manager = null;
        _callback = null;
        _callbackParams = null;
    }
}
