// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, WaitForEndOfFrame, ...) (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield whose keepWaiting is polled once per frame (Unity's CustomYieldInstruction).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// Unity's other yield helpers, WaitForFixedUpdate, WaitUntil and WaitWhile, have no
    /// counterpart in this stub, so only the yield types declared here get special handling in
    /// SetWait.
    /// </summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float _waitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (_waitUntil < 0f)
                    _waitUntil = Time.realtimeSinceStartup + waitTime;
                var wait = Time.realtimeSinceStartup < _waitUntil;
                if (!wait)
                    _waitUntil = -1f;
                return wait;
            }
        }

        public override void Reset()
        {
            _waitUntil = -1f;
        }
    }

    /// <summary>A running coroutine: a stack of enumerators (nested IEnumerators run inside it) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            None,
            NextFrame,
            Seconds,
            EndOfFrame,
            Routine,
            Custom,
            Async
        }

        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal readonly string m_methodName;
        internal readonly List<IEnumerator> m_stack = new List<IEnumerator>();
        internal readonly List<Coroutine> m_waiters = new List<Coroutine>();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_waitFrame;
        internal double m_waitUntil;
        internal object m_waitObject;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            m_owner = owner;
            m_root = root;
            m_methodName = methodName;
            m_stack.Add(root);
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> _all = new List<Coroutine>();

        internal static bool InEndOfFrame;

        internal static int Count
        {
            get { return _all.Count; }
        }

        internal static void Clear()
        {
            foreach (var co in _all.ToArray())
                Finish(co, false);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.m_live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            _all.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                return;
            foreach (var co in _all.ToArray())
            {
                if (co.m_owner == owner && co.m_root == routine)
                    Finish(co, false);
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine == null || routine.m_done)
                return;
            if (routine.m_owner != owner)
            {
                // Unity stops only coroutines started on this behaviour.
                return;
            }
            Finish(routine, false);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in _all.ToArray())
            {
                if (ReferenceEquals(co.m_owner, owner))
                    Finish(co, false);
            }
        }

        private static void Finish(Coroutine co, bool completed)
        {
            if (co.m_done)
                return;
            co.m_done = true;
            co.m_stack.Clear();
            _all.Remove(co);
            if (!completed)
                return;
            // Coroutines waiting on this one continue at once, as in Unity.
            foreach (var waiter in co.m_waiters.ToArray())
            {
                if (!waiter.m_done && waiter.m_wait == Coroutine.Wait.Routine && waiter.m_waitObject == co)
                {
                    waiter.m_wait = Coroutine.Wait.None;
                    Step(waiter);
                }
            }
            co.m_waiters.Clear();
        }

        private static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                var top = co.m_stack[co.m_stack.Count - 1];
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_owner);
                    Finish(co, false);
                    return;
                }
                if (co.m_done)
                    return;
                if (!moved)
                {
                    co.m_stack.RemoveAt(co.m_stack.Count - 1);
                    if (co.m_stack.Count == 0)
                    {
                        Finish(co, true);
                        return;
                    }
                    continue;
                }
                if (!SetWait(co, top.Current))
                    return;
            }
        }

        /// <summary>Records what the coroutine waits for; true when it goes on at once.</summary>
        private static bool SetWait(Coroutine co, object y)
        {
            co.m_waitFrame = Time.frameCount;
            co.m_waitObject = y;
            switch (y)
            {
                case null:
                    co.m_wait = Coroutine.Wait.NextFrame;
                    return false;
                case WaitForSeconds w:
                    co.m_wait = Coroutine.Wait.Seconds;
                    co.m_waitUntil = Time.s_time + w.m_Seconds;
                    return false;
                case WaitForEndOfFrame _:
                    co.m_wait = Coroutine.Wait.EndOfFrame;
                    if (InEndOfFrame)
                        co.m_waitFrame++;
                    return false;
                case Coroutine other:
                    if (other.m_done)
                    {
                        co.m_wait = Coroutine.Wait.NextFrame;
                        return false;
                    }
                    co.m_wait = Coroutine.Wait.Routine;
                    other.m_waiters.Add(co);
                    return false;
                case AsyncOperation op:
                    co.m_wait = op.isDone ? Coroutine.Wait.NextFrame : Coroutine.Wait.Async;
                    return false;
                case CustomYieldInstruction custom:
                    if (!custom.keepWaiting)
                        return true;
                    co.m_wait = Coroutine.Wait.Custom;
                    return false;
                case IEnumerator nested:
                    co.m_wait = Coroutine.Wait.None;
                    co.m_stack.Add(nested);
                    return true;
                default:
                    co.m_wait = Coroutine.Wait.NextFrame;
                    return false;
            }
        }

        /// <summary>Resumes the coroutines whose wait is over (after Update), or the WaitForEndOfFrame ones.</summary>
        internal static void Run(bool endOfFrame)
        {
            InEndOfFrame = endOfFrame;
            try
            {
                var frame = Time.frameCount;
                foreach (var co in _all.ToArray())
                {
                    if (co.m_done)
                        continue;
                    var owner = co.m_owner;
                    if (owner.m_destroyed || owner.m_gameObject == null || !owner.m_gameObject.m_live)
                    {
                        Finish(co, false);
                        continue;
                    }
                    if (Ready(co, endOfFrame, frame))
                    {
                        co.m_wait = Coroutine.Wait.None;
                        Step(co);
                    }
                }
            }
            finally
            {
                InEndOfFrame = false;
            }
        }

        private static bool Ready(Coroutine co, bool endOfFrame, int frame)
        {
            if (endOfFrame)
                return co.m_wait == Coroutine.Wait.EndOfFrame && co.m_waitFrame <= frame;
            switch (co.m_wait)
            {
                case Coroutine.Wait.NextFrame:
                    return frame > co.m_waitFrame;
                case Coroutine.Wait.Seconds:
                    return frame > co.m_waitFrame && Time.s_time >= co.m_waitUntil;
                case Coroutine.Wait.Async:
                    return ((AsyncOperation)co.m_waitObject).isDone;
                case Coroutine.Wait.Custom:
                    if (frame <= co.m_waitFrame)
                        return false;
                    try
                    {
                        return !((CustomYieldInstruction)co.m_waitObject).keepWaiting;
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, co.m_owner);
                        Finish(co, false);
                        return false;
                    }
                default:
                    return false;
            }
        }
    }

    /// <summary>MonoBehaviour.Invoke by method name, run by game time after Update.</summary>
    internal static class Invokes
    {
        private sealed class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Time;
            public bool Cancelled;
        }

        private static readonly List<Entry> _entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time)
        {
            _entries.Add(new Entry { Owner = owner, Method = method, Time = UnityEngine.Time.s_time + Math.Max(0f, time) });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            foreach (var e in _entries.ToArray())
            {
                if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method))
                {
                    e.Cancelled = true;
                    _entries.Remove(e);
                }
            }
        }

        internal static void Clear()
        {
            _entries.Clear();
        }

        internal static void Run()
        {
            var now = UnityEngine.Time.s_time;
            foreach (var e in _entries.ToArray())
            {
                if (e.Cancelled || e.Time > now)
                    continue;
                if (e.Owner.m_destroyed)
                {
                    _entries.Remove(e);
                    continue;
                }
                _entries.Remove(e);
                // As in Unity, invokes go on while the object is inactive or the behaviour disabled.
                if (!Messages.Send(e.Owner, e.Method))
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
            }
        }
    }
}
