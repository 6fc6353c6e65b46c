using System;
using UnityEngine;

/// <summary>
/// A full screen of the menu (or of the race results). The ScreenManager loads it with startLoad,
/// builds it once, then shows it with TransitionIn after the screen before it has ended its
/// TransitionOut. Screens outside a ScreenManager (results, podium, loader) are driven directly.
/// </summary>
public abstract class AbstractScreen : InteractiveElement
{
    /// <summary>
    /// Length of the screen transitions, the default length of FadeTransition and
    /// PositionTransition; endTransitionIn and endTransitionOut run after it.
    /// </summary>
    private const float TRANSITION_TIME = 0.5f;

    /// <summary>
    /// Set by Build and cleared by Destroy; the ScreenManager builds a screen that is not built.
    /// </summary>
    public bool built;

    /// <summary>
    /// Shown when this screen has finished leaving.
    /// </summary>
    private UIManager.IInteractiveElement nextElement;

    /// <summary>
    /// The manager of the menu scene; null in scenes without one.
    /// </summary>
    public ScreenManager screenManager
    {
        get { return ScreenManager.Instance; }
    }

    public virtual void Build()
    {
        built = true;
    }

    /// <summary>
    /// Drops what Build made, so the next visit builds the screen again.
    /// </summary>
    public virtual void Destroy()
    {
        built = false;
    }

    /// <summary>
    /// Gets the screen ready and calls back when it can be shown. By default the screen is only
    /// activated and is ready at once.
    /// </summary>
    public virtual void startLoad(Action callback)
    {
        gameObject.SetActive(true);
        callback();
    }

    public override void TransitionIn()
    {
        base.TransitionIn();

        // The manager updates what surrounds the screen (HUD, tutorial) as the screen comes in.
        if (screenManager != null && screenManager.currentScreen == this)
        {
            screenManager.startTransitionIn();
        }

        Invoke("endTransitionIn", TRANSITION_TIME);
    }

    public virtual void endTransitionIn()
    {
    }

    public override void TransitionOut(UIManager.IInteractiveElement next = null)
    {
        nextElement = next;
        base.TransitionOut(next);
        Invoke("endTransitionOut", TRANSITION_TIME);
    }

    /// <summary>
    /// Runs once the screen has left; the element passed to TransitionOut is shown now.
    /// </summary>
    public virtual void endTransitionOut()
    {
        UIManager.IInteractiveElement next = nextElement;
        nextElement = null;
        if (next != null)
        {
            next.TransitionIn();
        }
    }

    /// <summary>
    /// The screen that the back key leads to. Screens return themselves when back only closes
    /// something inside them; null means there is nowhere to go back to.
    /// </summary>
    public virtual AbstractScreen CustomPrevScreen()
    {
        return screenManager != null ? screenManager.GetPrevScreen() : null;
    }
}
