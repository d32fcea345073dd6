// Stand-in for DOTween's extension methods (DG.Tweening): settings, callbacks, control, sequence building,
// and the DO* shortcuts src/ calls (DOTween not shipped). As in DOTween, a null or dead tween is ignored.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        private static bool Editable(Tween t)
        {
            return t != null && t.active && !t.creationLocked;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
            t.easePeriod = DOTween.defaultEasePeriod;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.easeType = ease;
            t.easeOvershootOrAmplitude = overshoot;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!Editable(t)) return t;
            t.delay = delay;
            t.delayComplete = delay <= 0f;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (!Editable(t)) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (!Editable(t)) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t == null || !t.active) return t;
            t.target = target;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active) t.onKill = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null || !s.CanAdd(t)) return s;
            s.DoInsert(s.duration, t);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s == null || !s.CanAdd(t)) return s;
            s.DoInsert(atPosition, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (Editable(s)) s.duration += interval;
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            if (Editable(s) && callback != null) s.DoInsertCallback(atPosition, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        private static bool Controllable(Tween t)
        {
            return t != null && t.active && !t.isSequenced;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (!Controllable(t)) return;
            if (complete)
            {
                t.DoComplete(false);
                if (!t.active) return;
            }
            t.Despawn(true);
        }

        public static void Complete(this Tween t)
        {
            Complete(t, false);
        }

        public static void Complete(this Tween t, bool withCallbacks)
        {
            if (Controllable(t)) t.DoComplete(withCallbacks);
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (Controllable(t) && !t.isPlaying && !t.isComplete)
            {
                t.isPlaying = true;
            }
            return t;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }
    }

    /// <summary>The DO* shortcuts. Each records its receiver as the target, so DOKill finds it.</summary>
    public static class ShortcutExtensions
    {
        private static Tweener Float(object target, Func<float> get, Action<float> set, float endValue, float duration)
        {
            float start = 0f;
            return DOTween.Add(new ValueTweener(target, duration,
                () => start = get(),
                e => set(start + (endValue - start) * e)));
        }

        private static Tweener Vector(object target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return DOTween.Add(new ValueTweener(target, duration,
                () => start = get(),
                e => set(e >= 1f ? endValue : Vector3.LerpUnclamped(start, endValue, e))));
        }

        private static Tweener Vector2D(object target, Func<Vector2> get, Action<Vector2> set, Vector2 endValue, float duration)
        {
            Vector2 start = Vector2.zero;
            return DOTween.Add(new ValueTweener(target, duration,
                () => start = get(),
                e => set(e >= 1f ? endValue : Vector2.LerpUnclamped(start, endValue, e))));
        }

        internal static Tweener Alpha(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
        {
            float start = 0f;
            return DOTween.Add(new ValueTweener(target, duration,
                () => start = get().a,
                e => { Color c = get(); c.a = start + (endValue - start) * e; set(c); }));
        }

        /// <summary>Euler tween; Fast takes the shortest way per axis and lands exactly on the end angles.</summary>
        private static Tweener Rotation(object target, Func<Vector3> get, Action<Vector3> set, Func<Vector3> end, float duration, RotateMode mode)
        {
            Vector3 start = Vector3.zero, to = Vector3.zero;
            return DOTween.Add(new ValueTweener(target, duration,
                () =>
                {
                    start = get();
                    Vector3 endValue = end();
                    // The axis-add modes simply add the end value to the start Euler angles;
                    // DOTween applies them as a rotation about world or local axes, so the results
                    // differ once more than one axis turns.
                    to = mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd ? start + endValue : endValue;
                    if (mode == RotateMode.Fast)
                    {
                        to = new Vector3(start.x + Mathf.DeltaAngle(start.x, to.x), start.y + Mathf.DeltaAngle(start.y, to.y), start.z + Mathf.DeltaAngle(start.z, to.z));
                    }
                },
                e => set(Vector3.LerpUnclamped(start, to, e))));
        }

        private static Sequence Jump(object target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, Vector3 up, int numJumps, float duration)
        {
            if (numJumps < 1) numJumps = 1;
            Vector3 start = Vector3.zero;
            Tweener move = new ValueTweener(target, duration,
                () => start = get(),
                e =>
                {
                    float f = e * numJumps;
                    f -= Mathf.Floor(f);
                    Vector3 pos = e >= 1f ? endValue : Vector3.LerpUnclamped(start, endValue, e) + up * (4f * f * (1f - f));
                    set(pos);
                }).SetEase(Ease.Linear);
            Sequence s = DOTween.Sequence().SetTarget(target);
            s.Append(move);
            return s;
        }

        /// <summary>Punch and shake: oscillations that fade out and end on the start value.</summary>
        private static Tweener Oscillate(object target, Func<Vector3> get, Action<Vector3> set, Vector3 strength, int vibrato, bool random, float duration)
        {
            Vector3 start = Vector3.zero;
            return DOTween.Add(new ValueTweener(target, duration,
                () => start = get(),
                e =>
                {
                    if (e >= 1f)
                    {
                        set(start);
                        return;
                    }
                    float fade = 1f - e;
                    float w = e * Mathf.Max(1, vibrato) * Mathf.PI;
                    Vector3 o = random
                        ? new Vector3(strength.x * Mathf.Sin(w * 2f), strength.y * Mathf.Sin(w * 2f + 2.1f), strength.z * Mathf.Sin(w * 2f + 4.2f))
                        : strength * Mathf.Sin(w);
                    set(start + o * fade);
                })).SetEase(Ease.Linear);
        }

        // Transform

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.x, x => { Vector3 v = target.localScale; v.x = x; target.localScale = v; }, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localScale.y, y => { Vector3 v = target.localScale; v.y = y; target.localScale = v; }, endValue, duration);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // snapping is ignored here and in every other shortcut below that takes it, except
            // DOValue; in DOTween, true rounds the tweened values to whole numbers.
            return Vector(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.x, x => { Vector3 v = target.position; v.x = x; target.position = v; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.position.y, y => { Vector3 v = target.position; v.y = y; target.position = v; }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.x, x => { Vector3 v = target.localPosition; v.x = x; target.localPosition = v; }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.localPosition.y, y => { Vector3 v = target.localPosition; v.y = y; target.localPosition = v; }, endValue, duration);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotation(target, () => target.eulerAngles, v => target.eulerAngles = v, () => endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotation(target, () => target.localEulerAngles, v => target.localEulerAngles = v, () => endValue, duration, mode);
        }

        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            return Rotation(target, () => target.eulerAngles, v => target.eulerAngles = v, () =>
            {
                Vector3 dir = towards - target.position;
                if (axisConstraint == AxisConstraint.X) dir.x = 0f;
                else if (axisConstraint == AxisConstraint.Y) dir.y = 0f;
                else if (axisConstraint == AxisConstraint.Z) dir.z = 0f;
                return dir == Vector3.zero ? target.eulerAngles : Quaternion.LookRotation(dir, up ?? Vector3.up).eulerAngles;
            }, duration, RotateMode.Fast);
        }

        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            // The jump is one linear tween: a straight-line move plus a parabolic hop of jumpPower
            // height per jump. DOTween builds it from separate axis tweens with eased rises and
            // falls, so the positions in between differ.
            return Jump(target, () => target.position, v => target.position = v, endValue, new Vector3(0f, jumpPower, 0f), numJumps, duration);
        }

        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            // randomness and fadeOut are ignored here. The shake always fades out to the start
            // value and follows fixed sine waves with per-axis phase offsets. DOTween picks random
            // directions within randomness degrees and fades only when fadeOut is true.
            return Oscillate(target, () => target.localScale, v => target.localScale = v, new Vector3(strength, strength, strength), vibrato, true, duration);
        }

        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            // As with DOShakeScale, randomness and fadeOut have no effect here.
            return Oscillate(target, () => target.localEulerAngles, v => target.localEulerAngles = v, new Vector3(strength, strength, strength), vibrato, true, duration);
        }

        // RectTransform

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector2D(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.x, x => { Vector2 v = target.anchoredPosition; v.x = x; target.anchoredPosition = v; }, endValue, duration);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.anchoredPosition.y, y => { Vector2 v = target.anchoredPosition; v.y = y; target.anchoredPosition = v; }, endValue, duration);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector2D(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        }

        public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            // elasticity is ignored here, while DOTween uses it to set how far the punch swings
            // back past the start. The punch is a sine wave on the punch vector, faded linearly to
            // the start value.
            return Oscillate(target, () => target.anchoredPosition, v => target.anchoredPosition = v, punch, vibrato, false, duration);
        }

        public static Sequence DOJumpAnchorPos(this RectTransform target, Vector2 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            return Jump(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, new Vector3(0f, jumpPower, 0f), numJumps, duration);
        }

        // Fades, fills, values

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return Float(target, () => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Float(target, () => target.value, v => target.value = snapping ? Mathf.Round(v) : v, endValue, duration);
        }

        public static Tweener DOMinSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Vector2D(target, () => new Vector2(target.minWidth, target.minHeight), v => { target.minWidth = v.x; target.minHeight = v.y; }, endValue, duration);
        }

        // Kill / complete by target

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
