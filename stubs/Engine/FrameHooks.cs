// Stand-in hook for the per-frame work of the libraries the engine drives (DOTween, PlayableDirector): the callbacks
// run once per frame, right after the behaviours' Update (EngineHost.Tick calls Run) (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class FrameHooks
    {
        private static readonly List<Action> _callbacks = new List<Action>();

        /// <summary>Adds a callback run once per frame, in registration order.</summary>
        public static void Register(Action callback)
        {
            _callbacks.Add(callback);
        }

        /// <summary>Runs the callbacks; an exception is logged and ends only that callback.</summary>
        public static void Run()
        {
            foreach (Action callback in _callbacks.ToArray())
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
