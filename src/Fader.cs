/*
 * Static helpers that activate a CanvasGroup, snap its alpha to a start value and tween it to an
 * end value after an optional delay.
 */
using DG.Tweening;
using UnityEngine;

public class Fader : MonoBehaviour
{
    public static Tweener Fade(CanvasGroup canvasGroup, float startValue, float endValue, float time = 0.5f, float delay = 0)
    {
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.alpha = startValue;

        return canvasGroup.DOFade(endValue, time).SetDelay(delay);
    }

    public static Tweener AutoFade(CanvasGroup canvasGroup, float startValue, float endValue, float time = 0.5f, float delay = 0)
    {
        canvasGroup.gameObject.SetActive(true);
        canvasGroup.alpha = startValue;

        // Unlike Fade, this deactivates the object once a tween ending at zero or below completes.
        return canvasGroup.DOFade(endValue, time).OnComplete(delegate
        {
            if (endValue <= 0.0f)
            {
                canvasGroup.gameObject.SetActive(false);
            }
        }).SetDelay(delay);        
    }
}
