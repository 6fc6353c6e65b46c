// Stand-in for DOTween (DG.Tweening, outside library; not rebuilt): the static DOTween entry points
// (To, Kill, Sequence) and the manager that advances every running tween once a frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return TweenManager.Start(new TweenerCore<Vector2>(null, () => getter(), v => setter(v), endValue, duration, TweenManager.Lerp));
        }

        public static Sequence Sequence()
        {
            return TweenManager.Start(new Sequence());
        }

        /// <summary>Kills the tweens of the target; complete = true first brings them to their end (OnComplete runs). Returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return TweenManager.KillTarget(targetOrId, complete);
        }
    }

    /// <summary>
    /// The running tweens. A hidden object (HideInHierarchy, DontDestroyOnLoad) carrying <see cref="DOTweenComponent"/> is made
    /// with the first tween; its Update advances each tween by Time.deltaTime (or unscaledDeltaTime after
    /// SetUpdate(true)). A tween whose target object was destroyed is dropped without OnComplete.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> running = new List<Tween>();
        private static DOTweenComponent driver;

        internal static T Start<T>(T tween) where T : Tween
        {
            if (driver == null)
            {
                // The driver only goes with the whole world (EngineHost.Reset or Quit): the tweens of that world go too.
                running.Clear();
                GameObject go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenComponent>();
            }
            running.Add(tween);
            return tween;
        }

        /// <summary>A tween placed in a Sequence is driven by the Sequence from then on.</summary>
        internal static void Detach(Tween tween)
        {
            running.Remove(tween);
        }

        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in running.ToArray())
            {
                if (!t.IsDone && TargetDestroyed(t))
                {
                    t.killed = true;
                }
                if (!t.IsDone)
                {
                    t.Goto(t.position + (t.unscaledTime ? unscaledDeltaTime : deltaTime));
                }
                if (t.IsDone)
                {
                    running.Remove(t);
                }
            }
        }

        internal static int KillTarget(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in running.ToArray())
            {
                count += KillIn(t, target, complete);
            }
            return count;
        }

        private static int KillIn(Tween t, object target, bool complete)
        {
            if (t.IsDone)
            {
                return 0;
            }
            int count = 0;
            if (t is Sequence s)
            {
                foreach (Tween child in s.Children())
                {
                    count += KillIn(child, target, complete);
                }
            }
            if (t.target != null && ReferenceEquals(t.target, target))
            {
                if (complete)
                {
                    t.Complete();
                }
                t.killed = true;
                running.Remove(t);
                count++;
            }
            return count;
        }

        private static bool TargetDestroyed(Tween t)
        {
            // "is not null" tests the reference; "== null" is the engine's test for a destroyed object.
            UnityEngine.Object o = t.target as UnityEngine.Object;
            return o is not null && o == null;
        }

        internal static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    /// <summary>The hidden per-frame driver of the tweens.</summary>
    public sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }
}
