// Stand-in for DOTween (DG.Tweening): tweens, sequences, eases and loops that run on the stand-in
// engine's frame clock. Not DOTween's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, OutCubic, OutBack, OutElastic }
    public enum LoopType { Restart, Yoyo }

    public class Tween
    {
        internal float duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal Object target, link;
        internal Action<float> apply;
        internal Action onComplete;
        internal bool killed, nested;

        internal Tween(float duration, Object target, Action<float> apply)
        {
            (this.duration, this.target, this.apply) = (duration, target, apply);
            DOTween.active.Add(this);
        }

        /// <summary>
        /// With SetLoops(-1), which DOTween treats as endless looping, this total is negative, so
        /// here the tween finishes on its first tick.
        /// </summary>
        internal float Total => duration * loops;

        internal virtual void Goto(float time)
        {
            int loop = duration > 0 ? Math.Min((int)(time / duration), loops - 1) : loops - 1;
            float p = duration > 0 ? Math.Clamp(time / duration - loop, 0, 1) : 1;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1 - p;
            float q = p - 1;
            apply(ease switch
            {
                Ease.Linear => p,
                Ease.OutCubic => 1 + q * q * q,
                Ease.OutBack => 1 + 2.70158f * q * q * q + 1.70158f * q * q,
                Ease.OutElastic => p <= 0 || p >= 1 ? p : MathF.Pow(2, -10 * p) * MathF.Sin((p * 10 - 0.75f) * 2.0944f) + 1,
                _ => 1 - q * q,
            });
        }
    }

    /// <summary>A tween between two vectors; From replaces its start.</summary>
    public class Tweener : Tween
    {
        Vector3 start, end;
        readonly Action<Vector3> set;

        internal Tweener(Object target, Vector3 start, Vector3 end, float duration, Action<Vector3> set) : base(duration, target, null)
        {
            (this.start, this.end, this.set) = (start, end, set);
            apply = p => set(this.start + (this.end - this.start) * p);
        }

        public Tweener From(Vector3 from, bool setImmediately = true, bool isRelative = false)
        {
            start = isRelative ? end + from : from;
            if (setImmediately) set(start);
            return this;
        }
        public Tweener From(float from, bool setImmediately = true, bool isRelative = false) => From(Vector3.one * from, setImmediately, isRelative);
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new();
        float lastStart;

        internal Sequence() : base(0, null, null) => ease = Ease.Linear;

        public Sequence Join(Tween t)
        {
            t.nested = true;
            items.Add((lastStart, t));
            duration = Math.Max(duration, lastStart + t.Total);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            lastStart = duration;
            duration += interval;
            return this;
        }

        internal override void Goto(float time)
        {
            foreach (var (at, t) in items)
                if (time >= at) t.Goto(Math.Min(time - at, t.Total));
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new();

        public static Sequence Sequence() => new();

        /// <summary>A tween dies when killed, nested in a sequence, or when its target or link is destroyed.</summary>
        internal static void Tick(float dt)
        {
            foreach (var t in active.ToArray())
            {
                if (t.killed || t.nested || Dead(t.target) || Dead(t.link))
                {
                    active.Remove(t);
                    continue;
                }
                t.elapsed += dt;
                t.Goto(Math.Min(t.elapsed, t.Total));
                if (t.elapsed < t.Total) continue;
                active.Remove(t);
                t.killed = true;
                t.onComplete?.Invoke();
            }
        }

        static bool Dead(Object o) => o is not null && o == null;
    }

    public static class TweenExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { (t.loops, t.loopType) = (loops, loopType); return t; }
        public static T OnComplete<T>(this T t, Action action) where T : Tween { t.onComplete = action; return t; }
        /// <summary>Takes a tween not yet made.</summary>
        public static void Kill(this Tween t) { if (t != null) t.killed = true; }

        public static Tweener DOScale(this Transform t, Vector3 to, float duration) => new(t, t.localScale, to, duration, v => t.localScale = v);
        public static Tweener DOScale(this Transform t, float to, float duration) => t.DOScale(Vector3.one * to, duration);
        public static Tweener DOMove(this Transform t, Vector3 to, float duration) => new(t, t.position, to, duration, v => t.position = v);
        public static Tweener DOMoveY(this Transform t, float to, float duration) =>
            new(t, t.position, new Vector3(0, to, 0), duration, v => t.position = new Vector3(t.position.x, v.y, t.position.z));
        public static Tweener DOLocalMove(this Transform t, Vector3 to, float duration) => new(t, t.localPosition, to, duration, v => t.localPosition = v);
        /// <summary>
        /// Interpolates Euler angles component by component from the current ones, while DOTween's
        /// default rotate mode takes the shortest way.
        /// </summary>
        public static Tweener DORotate(this Transform t, Vector3 to, float duration) => new(t, t.rotation.eulerAngles, to, duration, v => t.rotation = Quaternion.Euler(v));

        public static Tween DOLocalRotateQuaternion(this Transform t, Quaternion to, float duration)
        {
            var from = t.localRotation;
            return new Tween(duration, t, p => t.localRotation = Quaternion.LerpUnclamped(from, to, p));
        }

        /// <summary>Shakes around the start position, dying down to it.</summary>
        public static Tween DOShakePosition(this Transform t, float duration, float strength)
        {
            var from = t.position;
            // Follows a fixed, repeatable path in x and y only, while DOTween's shake is random.
            return new Tween(duration, t, p => t.position = from + new Vector3(MathF.Sin(p * 71), MathF.Sin(p * 53 + 1), 0) * strength * (1 - p));
        }
    }
}
