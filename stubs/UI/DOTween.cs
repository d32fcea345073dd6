// Stand-in for DOTween (DG.Tweening): Tween, Tweener, Sequence, the DOTween statics and the eases (DOTween not shipped).
// Tweens run on the engine stand-in's frames (FrameHooks): delays, loops, eases and callbacks as in DOTween, safe mode on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Stops at InOutBounce, whereas DOTween's Ease also has Flash, InFlash, OutFlash and
    /// InOutFlash plus its internal zero and custom values, all missing here; the names that are
    /// shared keep DOTween's order and so its numbers.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

    /// <summary>
    /// A tween or sequence. Positions are in seconds; fullPosition runs over all loops (delay excluded).
    /// </summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;
        /// <summary>
        /// Only these three public callbacks exist here, with onStart kept internal; DOTween's
        /// Tween also has onPlay, onPause, onRewind, onStepComplete and onWaypointChange, which
        /// this stub neither declares nor fires.
        /// </summary>
        public TweenCallback onUpdate, onComplete, onKill;

        internal TweenCallback onStart;
        internal float delay, duration, elapsedDelay, fullPosition;
        internal int loops = 1, completedLoops;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = DOTween.defaultEaseType;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal float easePeriod = DOTween.defaultEasePeriod;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool active = true, isPlaying = true, isSequenced, creationLocked;
        internal bool startupDone, delayComplete, playedOnce, isComplete;
        internal Sequence sequenceParent;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        /// <summary>Captures the start values (first time the tween is reached).</summary>
        internal abstract void Startup();

        /// <summary>Renders the tween inside loop <paramref name="loop"/>, going from local time a to b (b &lt; a: backwards).</summary>
        internal abstract void Render(int loop, float a, float b, bool internalCallbacks);

        /// <summary>Advances a stand-alone tween by one frame's time.</summary>
        internal void Update(float dt)
        {
            if (!active || !isPlaying || isSequenced)
            {
                return;
            }
            if (TargetDestroyed())
            {
                Despawn(false);
                return;
            }
            dt *= timeScale;
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                {
                    return;
                }
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            Goto(fullPosition + dt, true);
        }

        internal bool TargetDestroyed()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        /// <summary>Moves to a position (clamped to the full duration) and fires the callbacks on the way.</summary>
        internal void Goto(float to, bool updateMode)
        {
            if (!active)
            {
                return;
            }
            if (TargetDestroyed())
            {
                Despawn(false);
                return;
            }
            float total = FullDuration;
            if (to > total) to = total;
            if (to < 0f) to = 0f;
            if (startupDone && playedOnce && to == fullPosition)
            {
                return;
            }
            if (!startupDone)
            {
                startupDone = true;
                if (!Safe(Startup))
                {
                    return;
                }
            }
            if (!playedOnce)
            {
                playedOnce = true;
                if (!Fire(onStart)) return;
            }
            bool wasComplete = isComplete;
            float from = fullPosition;
            int steps = 0;
            if (duration <= 0f)
            {
                if (!Safe(() => Render(0, 0f, 0f, updateMode))) return;
                steps = loops < 0 ? 1 : loops - completedLoops;
                completedLoops = loops < 0 ? completedLoops + 1 : loops;
                to = 0f;
            }
            else if (to < from)
            {
                int li = LoopOf(to);
                float local = to - li * duration;
                if (!Safe(() => RenderLoop(li, LocalOf(from, li), local, updateMode))) return;
                completedLoops = li;
            }
            else
            {
                int li = LoopOf(from);
                float local = from - li * duration;
                while (active)
                {
                    float loopEnd = (li + 1) * duration;
                    if (to >= loopEnd)
                    {
                        int l = li;
                        float a = local;
                        if (!Safe(() => RenderLoop(l, a, duration, updateMode))) return;
                        steps++;
                        li++;
                        local = 0f;
                        if (loops >= 0 && li >= loops)
                        {
                            break;
                        }
                        if (steps > 1000)
                        {
                            li = (int)(to / duration);
                        }
                        continue;
                    }
                    int lf = li;
                    float af = local;
                    if (!Safe(() => RenderLoop(lf, af, to - lf * duration, updateMode))) return;
                    break;
                }
                if (!active) return;
                completedLoops = Math.Min(li, loops < 0 ? int.MaxValue : loops);
            }
            fullPosition = to;
            isComplete = loops >= 0 && to >= total;
            if (!Fire(onUpdate)) return;
            if (isComplete && !wasComplete)
            {
                if (!Fire(onComplete)) return;
                if (!isSequenced)
                {
                    if (autoKill)
                    {
                        Despawn(true);
                    }
                    else
                    {
                        isPlaying = false;
                    }
                }
            }
        }

        private int LoopOf(float pos)
        {
            if (duration <= 0f) return 0;
            if (loops >= 0 && pos >= FullDuration) return loops - 1;
            return (int)(pos / duration);
        }

        private float LocalOf(float pos, int li)
        {
            return Mathf.Clamp(pos - li * duration, 0f, duration);
        }

        /// <summary>
        /// Incremental is drawn here exactly like Restart, since only Yoyo changes the rendering
        /// and ValueTweener ignores the loop index; in DOTween an Incremental loop instead carries
        /// the value on, adding the start-to-end change once per completed loop.
        /// </summary>
        private void RenderLoop(int li, float a, float b, bool internalCallbacks)
        {
            if (loopType == LoopType.Yoyo && (li & 1) == 1)
            {
                Render(li, duration - a, duration - b, internalCallbacks);
            }
            else
            {
                Render(li, a, b, internalCallbacks);
            }
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || isSequenced || loops < 0 || isComplete)
            {
                return;
            }
            delayComplete = true;
            Goto(FullDuration, withCallbacks);
        }

        /// <summary>Stops the tween for good: OnKill fires (also for the tweens nested in a sequence).</summary>
        internal virtual void Despawn(bool fireOnKill)
        {
            if (!active)
            {
                return;
            }
            active = false;
            isPlaying = false;
            if (fireOnKill)
            {
                Fire(onKill);
            }
        }

        /// <summary>Safe mode: an exception in a callback is logged and the tween goes on.</summary>
        internal bool Fire(TweenCallback callback)
        {
            if (callback != null)
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
                }
            }
            return active;
        }

        /// <summary>Safe mode: a getter/setter failing (destroyed target) kills the tween without callbacks.</summary>
        private bool Safe(Action action)
        {
            // Safe mode is always on in this stub, with no DOTween.useSafeMode switch: an
            // exception in Startup or Render is caught, logged and kills the tween, while DOTween
            // with safe mode off lets it propagate to the caller.
            try
            {
                action();
                return active;
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: target or field is missing/null, the tween was killed: " + e.Message);
                Despawn(false);
                return false;
            }
        }
    }

    /// <summary>
    /// Empty here, so a Tweener adds nothing to Tween; DOTween's Tweener carries ChangeStartValue,
    /// ChangeEndValue and ChangeValues, none of which exist in this stub.
    /// </summary>
    public abstract class Tweener : Tween
    {
    }

    /// <summary>A tweener on a value reached through a startup and an apply function (eased progress 0..1).</summary>
    internal sealed class ValueTweener : Tweener
    {
        private readonly Action _startup;
        private readonly Action<float> _apply;

        internal ValueTweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            _startup = startup;
            _apply = apply;
        }

        internal override void Startup()
        {
            _startup();
        }

        internal override void Render(int loop, float a, float b, bool internalCallbacks)
        {
            float e = b >= duration ? 1f : EaseManager.Evaluate(easeType, b, duration, easeOvershootOrAmplitude, easePeriod);
            _apply(e);
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            internal Tween tween;
            internal TweenCallback callback;
            internal float position;
        }

        private readonly List<Item> _items = new List<Item>();
        internal float lastInsert;
        private int _zeroFiredLoop = -1;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal bool CanAdd(Tween t)
        {
            return active && !creationLocked && t != null && t.active && !t.isSequenced && t != this;
        }

        internal void DoInsert(float atPosition, Tween t)
        {
            atPosition += t.delay;
            lastInsert = atPosition;
            t.isSequenced = t.creationLocked = true;
            t.sequenceParent = this;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            t.autoKill = false;
            t.delay = t.elapsedDelay = 0f;
            t.delayComplete = true;
            _items.Add(new Item { tween = t, position = atPosition });
            float end = atPosition + t.FullDuration;
            if (end > duration)
            {
                duration = end;
            }
        }

        internal void DoInsertCallback(float atPosition, TweenCallback callback)
        {
            _items.Add(new Item { callback = callback, position = atPosition });
            if (atPosition > duration)
            {
                duration = atPosition;
            }
        }

        internal override void Startup()
        {
            creationLocked = true;
        }

        internal override void Render(int loop, float a, float b, bool internalCallbacks)
        {
            if (duration > 0f && easeType != Ease.Linear)
            {
                a = Mathf.Clamp(EaseManager.Evaluate(easeType, a, duration, easeOvershootOrAmplitude, easePeriod) * duration, 0f, duration);
                b = b >= duration ? duration : Mathf.Clamp(EaseManager.Evaluate(easeType, b, duration, easeOvershootOrAmplitude, easePeriod) * duration, 0f, duration);
            }
            if (b < a)
            {
                for (int i = _items.Count - 1; i >= 0 && active; i--)
                {
                    Item item = _items[i];
                    if (item.tween != null)
                    {
                        if (item.tween.startupDone && item.tween.fullPosition > 0f)
                        {
                            item.tween.Goto(Mathf.Clamp(b - item.position, 0f, item.tween.FullDuration), internalCallbacks);
                        }
                    }
                    else if (internalCallbacks && item.position >= b && item.position < a)
                    {
                        Fire(item.callback);
                    }
                }
                return;
            }
            if (a <= 0f)
            {
                // Start of a loop: children played in an earlier loop go back to their start.
                for (int i = _items.Count - 1; i >= 0; i--)
                {
                    Tween t = _items[i].tween;
                    if (t != null && t.startupDone && t.fullPosition > 0f)
                    {
                        t.Goto(0f, false);
                    }
                }
            }
            for (int i = 0; i < _items.Count && active; i++)
            {
                Item item = _items[i];
                if (item.tween != null)
                {
                    if (b >= item.position && !(item.tween.isComplete && item.tween.startupDone))
                    {
                        item.tween.Goto(Mathf.Min(b - item.position, item.tween.FullDuration), internalCallbacks);
                    }
                }
                else if (internalCallbacks && item.position <= b && (item.position > a || (a <= 0f && _zeroFiredLoop != loop)))
                {
                    Fire(item.callback);
                }
            }
            if (a <= 0f)
            {
                _zeroFiredLoop = loop;
            }
        }

        internal override void Despawn(bool fireOnKill)
        {
            if (!active)
            {
                return;
            }
            base.Despawn(fireOnKill);
            foreach (Item item in _items)
            {
                if (item.tween != null)
                {
                    item.tween.Despawn(fireOnKill);
                }
            }
        }
    }

    /// <summary>DOTween's statics. Update runs once per engine frame.</summary>
    public static class DOTween
    {
        public static Ease defaultEaseType = Ease.OutQuad;
        public static float defaultEaseOvershootOrAmplitude = 1.70158f;
        public static float defaultEasePeriod = 0f;
        public static bool defaultAutoKill = true;
        public static float timeScale = 1f;

        private static readonly List<Tween> _tweens = new List<Tween>();

        static DOTween()
        {
            // Every tween advances on Time.deltaTime from this single frame hook; nothing here
            // models DOTween's Late, Fixed or Manual update types or time-scale-independent
            // updates, so all tweens behave as DOTween's default update type with Unity's time
            // scale applied.
            FrameHooks.Register(() => Update(Time.deltaTime));
        }

        /// <summary>Advances every playing stand-alone tween; tweens created meanwhile start next frame.</summary>
        public static void Update(float deltaTime)
        {
            Tween[] snapshot = _tweens.ToArray();
            foreach (Tween t in snapshot)
            {
                if (t.active)
                {
                    t.Update(deltaTime * timeScale);
                }
            }
            _tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        internal static T Add<T>(T t) where T : Tween
        {
            _tweens.Add(t);
            return t;
        }

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return ShortcutExtensions.Alpha(null, () => getter(), c => setter(c), endValue, duration);
        }

        private static int Filtered(object targetOrId, Action<Tween> action)
        {
            int count = 0;
            foreach (Tween t in _tweens.ToArray())
            {
                if (t.active && !t.isSequenced && (targetOrId == null || Equals(t.target, targetOrId) || Equals(t.id, targetOrId)))
                {
                    action(t);
                    count++;
                }
            }
            return count;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            return Filtered(targetOrId, t => t.Kill(complete));
        }
    }

    /// <summary>Robert Penner's easing equations as DOTween uses them (normalized time).</summary>
    internal static class EaseManager
    {
        private const float HalfPi = Mathf.PI * 0.5f;
        private const float TwoPi = Mathf.PI * 2f;

        internal static float Evaluate(Ease ease, float time, float duration, float overshootOrAmplitude, float period)
        {
            if (duration <= 0f) return 1f;
            float t = time / duration;
            float s = overshootOrAmplitude;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * HalfPi);
                case Ease.OutSine: return Mathf.Sin(t * HalfPi);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * Pow(1f - t, 3);
                case Ease.InQuart: return Pow(t, 4);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - 8f * Pow(1f - t, 4);
                case Ease.InQuint: return Pow(t, 5);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5) : 1f - 16f * Pow(1f - t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc: return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    s *= 1.525f;
                    t *= 2f;
                    if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
                    t -= 2f;
                    return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
                case Ease.InElastic: return 1f - Elastic(1f - t, s, period == 0f ? 0.3f : period);
                case Ease.OutElastic: return Elastic(t, s, period == 0f ? 0.3f : period);
                case Ease.InOutElastic:
                    return t < 0.5f
                        ? 0.5f * (1f - Elastic(1f - 2f * t, s, period == 0f ? 0.45f : period))
                        : 0.5f * (1f + Elastic(2f * t - 1f, s, period == 0f ? 0.45f : period));
                case Ease.InBounce: return 1f - Bounce(1f - t);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InOutBounce: return t < 0.5f ? 0.5f * (1f - Bounce(1f - 2f * t)) : 0.5f * Bounce(2f * t - 1f) + 0.5f;
                default: return -t * (t - 2f); // OutQuad
            }
        }

        private static float Pow(float x, int n)
        {
            float r = 1f;
            for (int i = 0; i < n; i++) r *= x;
            return r;
        }

        private static float Elastic(float t, float amplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TwoPi * (float)Math.Asin(1f / amplitude);
            }
            return amplitude * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * TwoPi / period) + 1f;
        }

        private static float Bounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
