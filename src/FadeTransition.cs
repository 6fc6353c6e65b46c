/*
 * Fades an InteractiveElement in and out through its CanvasGroup using DOTween. Build must run
 * first to find the group or add one. TransitionIn enables the element and fades to opaque.
 * TransitionOut fades to transparent and disables the element only after that tween completes.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class FadeTransition : MonoBehaviour, UIManager.ITransition {

    // Referencias
    private CanvasGroup renderer;
    private InteractiveElement target;

    // Parametros
    public float transitionOutFadeTime = 0.5f;
    public float transitionInFadeTime = 0.5f;

    public void Build(InteractiveElement target)
    {
        this.target = target;
        renderer = target.GetComponent<CanvasGroup>();

        if(renderer == null)
        {
            renderer = target.gameObject.AddComponent<CanvasGroup>();
            // Starting transparent lets the first TransitionIn fade up from invisible.
            renderer.alpha = 0;
        }
    }

    public void TransitionIn()
    {
        target.Enable();
        renderer.DOFade(1, transitionInFadeTime);
        target.getContainer().enabled = true;
    }

    public void TransitionOut()
    {
        CanvasGroup renderer = target.GetComponent<CanvasGroup>();
        renderer.DOFade(0, transitionOutFadeTime).OnComplete(endTransitionOut);
    }

    private void endTransitionOut()
    {
        target.Disable();
    }

}
