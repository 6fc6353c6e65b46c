// Stand-in for DOTween (DG.Tweening, outside library; not rebuilt): the shortcut methods the game calls on
// transforms, rect transforms, canvas groups and images (DOMove*, DOLocalMove*, DOScale, DOLocalRotate,
// DOSizeDelta, DOAnchorPos, DOFade, DOFillAmount) and DOKill. Each tween's target is the object it was called on.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static Tweener Run<T>(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            return TweenManager.Start(new TweenerCore<T>(target, getter, setter, endValue, duration, lerp));
        }

        private static Tweener Run(object target, Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            return Run<float>(target, getter, setter, endValue, duration, TweenManager.Lerp);
        }

        private static Tweener Run(object target, Func<Vector2> getter, Action<Vector2> setter, Vector2 endValue, float duration)
        {
            return Run<Vector2>(target, getter, setter, endValue, duration, TweenManager.Lerp);
        }

        private static Tweener Run(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return Run<Vector3>(target, getter, setter, endValue, duration, TweenManager.Lerp);
        }

        // ---- Transform (and RectTransform, which is one) ----

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's DOMove has an extra snapping argument (false by default), and so do
            // DOMoveX/Y, DOLocalMove(X/Y), DOSizeDelta and DOAnchorPos. This stub's versions take
            // none and always write the interpolated value unrounded.
            return Run(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            return Run(target, () => target.position.x, v => { Vector3 p = target.position; p.x = v; target.position = p; }, endValue, duration);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Run(target, () => target.position.y, v => { Vector3 p = target.position; p.y = v; target.position = p; }, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Run(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Run(target, () => target.localPosition.x, v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Run(target, () => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration);
        }

        /// <summary>Scales all three axes to endValue.</summary>
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Run(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Turns the local Euler angles to endValue the short way round (RotateMode.Fast).</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // The mode argument is ignored in this stub, which defines only RotateMode.Fast. Each
            // axis goes the shorter way round, as DOTween's Fast mode does, so the angles written
            // can leave 0..360: from 350 to 10 the tween runs toward 370.
            return Run<Vector3>(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration,
                (a, b, t) => TweenManager.Lerp(a, new Vector3(a.x + Shortest(a.x, b.x), a.y + Shortest(a.y, b.y), a.z + Shortest(a.z, b.z)), t));
        }

        private static float Shortest(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        // ---- RectTransform ----

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return Run(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Run(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        // ---- UI ----

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Run(target, () => target.alpha, v => target.alpha = v, endValue, duration);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return Run(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration);
        }

        // ---- Kill ----

        /// <summary>Kills the tweens whose target is this component; complete = true first brings them to their end.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillTarget(target, complete);
        }
    }
}
