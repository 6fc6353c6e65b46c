/*
 * Slides mainContainer between its starting place and an off-screen offset with DOTween,
 * optionally fading a background CanvasGroup alongside. Build must run first: it records the
 * container's starting local position and finds or adds the background group. TransitionIn snaps
 * back to that position and animates in from the entry offset. TransitionOut moves to the exit
 * offset and disables the target when that tween completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PositionTransition : MonoBehaviour, UIManager.ITransition {

    // Tipos de transiciones posibles
    public enum TransitionType { TOP, RIGHT, DOWN, LEFT, RANDOM};

    // Transiciones
    public TransitionType entry;
    public TransitionType exit;

    // Referencias
    private CanvasGroup renderer;
    public CanvasRenderer background;
    public CanvasRenderer mainContainer;
    private CanvasGroup backgroundGroup;
    private InteractiveElement target;

    // Posicion inicial
    private Vector3 initialPosition;

    // Parametros
    public float transitionInTime = 0.5f;
    public float transitionOutTime = 0.5f;


    public void Build(InteractiveElement target)
    {
        this.target = target;
        
        if(background != null)
        {
            backgroundGroup = background.GetComponent<CanvasGroup>();
            if (backgroundGroup == null)
            {
                backgroundGroup = background.gameObject.AddComponent<CanvasGroup>();
            }
        }


        // Recorded once, so each TransitionIn can return here after an exit left the container
        // off-screen.
        initialPosition = mainContainer.transform.localPosition;
        

    }
    public void TransitionIn()
    {
        target.Enable();
        target.getContainer().enabled = true;

        mainContainer.transform.localPosition = initialPosition;

        mainContainer.transform.DOLocalMove(getCoords(entry), transitionInTime).From();

        if(backgroundGroup != null)
        {
            // Reset to 1 because From() fades from 0 up to the current alpha, which an earlier
            // exit left at 0.
            backgroundGroup.alpha = 1;
            backgroundGroup.DOFade(0, transitionInTime).From();
        }
    }

    public void TransitionOut()
    {

        Vector2 coords = getCoords(exit);

        mainContainer.transform.DOLocalMove(coords, transitionOutTime).OnComplete(endTransitionOut);

        if (backgroundGroup != null)
        {
            backgroundGroup.DOFade(0, transitionOutTime);
        }

    }

    private void endTransitionOut()
    {
        target.Disable();
    }

    private Vector2 getCoords(TransitionType type)
    {

        // Obtenemos el canvas para calcular el scale factor
        Canvas canvas = mainContainer.GetComponentInParent<Canvas>();
        // Stays 1 when the container has no parent Canvas, leaving the pixel offsets undivided.
        float scaleFactor = 1;

        // Calcular scaleFactor
        if (canvas != null)
            scaleFactor = canvas.scaleFactor;

        RectTransform rectTransform = mainContainer.GetComponent<RectTransform>();


        // Calcular dependiendo de la posición
        Vector2 newPosition = new Vector2();


        if (type == TransitionType.TOP)
        {            
            newPosition.y = Screen.height;
        }
        else if (type == TransitionType.DOWN)
        {
            newPosition.y = -Screen.height;
        }
        else if (type == TransitionType.LEFT)
        {
            newPosition.x = -Screen.width;
        }
        else if (type == TransitionType.RIGHT)
        {
            newPosition.x = Screen.width;
        }
        else
        {
            // The int overload excludes the upper bound, so this yields 1 to 4, one per direction.
            int random = Random.Range(1, 5);

            if (random == 1)
                return getCoords(TransitionType.TOP);
            else if (random == 2)
                return getCoords(TransitionType.DOWN);
            else if (random == 3)
                return getCoords(TransitionType.LEFT);
            else
                return getCoords(TransitionType.RIGHT);
        }
        

        // Screen sizes are pixels but local positions are canvas units; with scale factor 2 and a
        // 1080-pixel-high screen, TOP yields y = 540.
        newPosition.x /= scaleFactor;
        newPosition.y /= scaleFactor;

        return newPosition;
    }
}
