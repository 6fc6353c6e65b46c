// Stand-in for DOTween (DG.Tweening, outside library; not rebuilt): the tween types, their chain settings
// (SetEase, SetDelay, OnComplete, From, SetUpdate), Sequence and the Ease curves the game names.
// Tweens advance with the engine stand-in's game time each frame (see TweenManager).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>The curves the game names, plus Linear and OutQuad (DOTween's default).</summary>
    public enum Ease
    {
        Unset,
        Linear,
        OutQuad,
        InBack,
        OutBack,
        OutElastic
    }

    public enum RotateMode
    {
        Fast
    }

    /// <summary>
    /// A timed change. Its position is the time since it began, delay included; Goto moves it there,
    /// applies the eased value and, on reaching the end, marks it complete and calls OnComplete.
    /// </summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float position;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaledTime;
        internal TweenCallback onComplete;
        internal bool completed;
        internal bool killed;
        internal Sequence parent;

        internal float FullDuration { get { return delay + duration; } }

        internal bool IsDone { get { return completed || killed; } }

        internal abstract void Goto(float newPosition);

        /// <summary>Jumps to the end: the end value is applied and OnComplete is called.</summary>
        internal void Complete()
        {
            if (!IsDone)
            {
                Goto(Math.Max(position, FullDuration));
            }
        }

        internal void FireComplete()
        {
            completed = true;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InBack:
                    return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutElastic:
                    if (t <= 0f) return 0f;
                    if (t >= 1f) return 1f;
                    const float p = 0.3f;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - p / 4f) * (2 * Math.PI) / p) + 1);
                default:
                    return -t * (t - 2f);
            }
        }
    }

    /// <summary>A tween of one value (the type the shortcut methods and DOTween.To return).</summary>
    public abstract class Tweener : Tween
    {
        /// <summary>Turns the tween around: the value jumps to the given end at once and tweens back to where it was.</summary>
        internal abstract void MakeFrom();
    }

    /// <summary>Reads the value at the start, then writes start-to-end eased by the tween's position.</summary>
    internal sealed class TweenerCore<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private T startValue;
        private T endValue;
        private bool started;

        internal TweenerCore(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            if (duration <= 0f)
            {
                // A zero duration applies the end value at once; the tween completes (OnComplete) on the next update.
                setter(endValue);
            }
        }

        internal override void MakeFrom()
        {
            if (started || IsDone)
            {
                return;
            }
            T current = getter();
            startValue = endValue;
            endValue = current;
            started = true;
            setter(startValue);
        }

        internal override void Goto(float newPosition)
        {
            if (IsDone)
            {
                return;
            }
            position = newPosition;
            if (newPosition < delay)
            {
                return;
            }
            if (!started)
            {
                started = true;
                startValue = getter();
            }
            float t = duration <= 0f ? 1f : Math.Min(1f, (newPosition - delay) / duration);
            setter(t >= 1f ? endValue : lerp(startValue, endValue, Evaluate(ease, t)));
            if (t >= 1f)
            {
                FireComplete();
            }
        }
    }

    /// <summary>Tweens placed on one timeline (Append at its end, Insert at a time); it drives them itself.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.Detach(t);
            t.parent = this;
            items.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        /// <summary>Sequences play on creation (as DOTween's do by default); Play only returns it.</summary>
        public Sequence Play()
        {
            return this;
        }

        internal override void Goto(float newPosition)
        {
            if (IsDone)
            {
                return;
            }
            position = newPosition;
            if (newPosition < delay)
            {
                return;
            }
            float local = newPosition - delay;
            foreach (KeyValuePair<float, Tween> item in items.ToArray())
            {
                if (local >= item.Key && !item.Value.IsDone)
                {
                    item.Value.Goto(local - item.Key);
                }
            }
            if (local >= duration)
            {
                FireComplete();
            }
        }

        internal IEnumerable<Tween> Children()
        {
            foreach (KeyValuePair<float, Tween> item in items)
            {
                yield return item.Value;
            }
        }
    }

    /// <summary>The chain settings, typed so that a chain keeps the type it started with.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>true: the tween runs on unscaled time (Time.unscaledDeltaTime), so it runs while the game is paused.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaledTime = isIndependentUpdate;
            return t;
        }

        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }
    }
}
