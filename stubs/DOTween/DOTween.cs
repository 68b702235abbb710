// Small working replacement for the DOTween tweening library (DG.Tweening): tweens on getter/setter pairs,
// sequences, loops and the ease curves the game names, advanced by the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, OutBounce }
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal bool killed;

        /// <summary>Moves the tween on by dt; true once it has ended (its OnComplete is then called).</summary>
        internal abstract bool Advance(float dt);

        internal void Complete()
        {
            if (!killed) onComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        private readonly System.Action setup;
        private readonly Action<float> apply;
        private bool started;
        internal Ease ease = Ease.OutQuad;
        private bool IsDone => loops >= 0 && elapsed >= duration * loops;

        internal Tweener(float duration, System.Action setup, Action<float> apply)
        {
            this.duration = duration;
            this.setup = setup;
            this.apply = apply;
        }

        internal override bool Advance(float dt)
        {
            if (killed) return true;
            if (!started) { started = true; setup?.Invoke(); }
            elapsed += dt;
            if (IsDone)
            {
                apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1);
                Complete();
                return true;
            }
            var cycle = duration > 0 ? (int)(elapsed / duration) : 0;
            var t = duration > 0 ? (elapsed - cycle * duration) / duration : 1;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) t = 1 - t;
            apply(Evaluate(ease, t));
            return false;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                default:
                    const float n = 7.5625f, d = 2.75f;
                    if (t < 1 / d) return n * t * t;
                    if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
                    if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
                    t -= 2.625f / d;
                    return n * t * t + 0.984375f;
            }
        }
    }

    /// <summary>Runs its tweens one after the other.</summary>
    public class Sequence : Tween
    {
        internal readonly List<Tween> items = new List<Tween>();
        private int index;

        /// <summary>
        /// A Sequence's own SetLoops is ignored here: it runs its items once, whereas DOTween
        /// repeats a looped Sequence.
        /// </summary>
        internal override bool Advance(float dt)
        {
            if (killed) return true;
            while (index < items.Count)
            {
                var child = items[index];
                if (!child.Advance(dt)) return false;
                dt = Math.Max(0, child.elapsed - child.duration * Math.Max(1, child.loops));
                index++;
            }
            Complete();
            return true;
        }
    }

    public static class DOTween
    {
        private static List<Tween> active;

        private static List<Tween> Active
        {
            get
            {
                if (active != null) return active;
                active = new List<Tween>();
                Time.AddFrameHandler(Update);
                return active;
            }
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            int start = 0;
            return Play(new Tweener(duration, () => start = getter(), t => setter((int)Math.Round(start + (endValue - start) * t))));
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0;
            return Play(new Tweener(duration, () => start = getter(), t => setter(start + (endValue - start) * t)));
        }

        public static Sequence Sequence() => Play(new Sequence());

        /// <summary>A tween over 0..1 with its own start capture, for the other stand-ins.</summary>
        internal static Tweener Custom(float duration, System.Action setup, Action<float> apply, Ease ease)
        {
            var t = Play(new Tweener(duration, setup, apply));
            t.ease = ease;
            return t;
        }

        internal static T Play<T>(T tween) where T : Tween
        {
            Active.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => Active.Remove(tween);

        private static void Update()
        {
            foreach (var t in active.ToArray())
                if (!active.Contains(t) || t.Advance(Time.deltaTime)) active.Remove(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            DOTween.Remove(t);
            s.items.Add(t);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Harmless on null, as the callers rely on before their first Sequence exists.</summary>
        public static void Kill(this Tween t)
        {
            if (t == null) return;
            t.killed = true;
            DOTween.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// snapping is ignored here; with snapping true, DOTween rounds the moved values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            var start = target.localPosition;
            return DOTween.Play(new Tweener(duration, () => start = target.localPosition, t => target.localPosition = Vector3.Lerp(start, endValue, t)));
        }
    }
}
