using UnityEngine;

/// <summary>
/// Common base of screens and modals: something that is shown with TransitionIn and hidden with
/// TransitionOut. When the object carries an ITransition component (FadeTransition,
/// PositionTransition) that component animates it; without one the element is just switched on
/// or off.
/// </summary>
public abstract class InteractiveElement : MonoBehaviour, UIManager.IInteractiveElement
{
    /// <summary>
    /// The canvas the element draws on; transitions switch it on when they show the element.
    /// </summary>
    [SerializeField]
    private Canvas container;

    private UIManager.ITransition transition;
    private bool transitionBuilt;

    /// <summary>
    /// True from TransitionIn until TransitionOut, so an element shown before its Start ran is
    /// not hidden again by it.
    /// </summary>
    protected bool shown;

    /// <summary>
    /// The transition component of this object, built on first use; null when there is none.
    /// </summary>
    protected UIManager.ITransition Transition
    {
        get
        {
            if (!transitionBuilt)
            {
                transitionBuilt = true;
                transition = GetComponent<UIManager.ITransition>();
                if (transition != null)
                {
                    transition.Build(this);
                }
            }
            return transition;
        }
    }

    public virtual void Start()
    {
        // Builds the transition now, so a FadeTransition hides the panel before it is first shown.
        UIManager.ITransition t = Transition;
    }

    public Canvas getContainer()
    {
        if (container == null)
        {
            container = GetComponent<Canvas>();
        }
        return container;
    }

    /// <summary>
    /// Shows the element: its object is activated and its canvas switched on.
    /// </summary>
    public void Enable()
    {
        gameObject.SetActive(true);
        if (getContainer() != null)
        {
            getContainer().enabled = true;
        }
    }

    /// <summary>
    /// Hides the element by deactivating its object.
    /// </summary>
    public void Disable()
    {
        gameObject.SetActive(false);
    }

    public virtual void TransitionIn()
    {
        shown = true;
        if (Transition != null)
        {
            Transition.TransitionIn();
        }
        else
        {
            Enable();
        }
    }

    /// <summary>
    /// Hides the element; next is what the caller shows once this one has gone (screens use it).
    /// </summary>
    public virtual void TransitionOut(UIManager.IInteractiveElement next = null)
    {
        shown = false;
        if (Transition != null)
        {
            Transition.TransitionOut();
        }
        else
        {
            Disable();
        }
    }
}
