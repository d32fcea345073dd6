// Stand-in helper (no vendor counterpart): runs the outside SDKs' callbacks on a later frame of the engine
// stand-in's frame loop, the way the real SDKs answer asynchronously. Each queued action runs once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sdk
{
    /// <summary>
    /// Queues callbacks for a later frame; they run at the end of the next frame, from the engine's FrameHooks.
    /// </summary>
    internal static class LaterFrame
    {
        private struct Entry
        {
            public int Frame;
            public Action Action;
        }

        private static readonly List<Entry> _queue = new List<Entry>();
        private static bool _registered;
        private static int _lastFrame;

        /// <summary>
        /// Runs the action in a frame after the current one.
        /// </summary>
        public static void Run(Action action)
        {
            if (action == null)
                return;
            if (!_registered)
            {
                _registered = true;
                FrameHooks.Register(RunDue);
            }
            DropIfEngineReset();
            _queue.Add(new Entry { Frame = Time.frameCount, Action = action });
        }

        /// <summary>
        /// Runs every action queued in an earlier frame; actions queued while running wait for a later frame.
        /// </summary>
        private static void RunDue()
        {
            DropIfEngineReset();
            if (_queue.Count == 0)
                return;
            int frame = Time.frameCount;
            var due = new List<Action>();
            for (int i = 0; i < _queue.Count; i++)
            {
                if (_queue[i].Frame < frame)
                {
                    due.Add(_queue[i].Action);
                    _queue.RemoveAt(i);
                    i--;
                }
            }
            foreach (var action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// The engine starts again from frame 0 when it is reset (between tests); callbacks of the world that
        /// was torn down are dropped then.
        /// </summary>
        private static void DropIfEngineReset()
        {
            int frame = Time.frameCount;
            if (frame < _lastFrame)
                _queue.Clear();
            _lastFrame = frame;
        }
    }
}
