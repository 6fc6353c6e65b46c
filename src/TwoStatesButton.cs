/*
 * Base class for a button with an on or off state held in active. Subclasses override the virtual
 * members. Toggle calls Enable or Disable through virtual dispatch, so any overrides run.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoStatesButton : MonoBehaviour
{
    public Button button;
    public bool active;

    public virtual void Enable()
    {
        active = true;
    }

    public virtual void Disable()
    {
        active = false;
    }

    public virtual void Toggle()
    {
        if (active)
        {
            Disable();
        }
        else
        {
            Enable();
        }
    }

    public virtual void OnTouch()
    {
    }
    public virtual void OnPress()
    {
    }

    public virtual void Reset()
    {
        // Reset leaves the button active.
        active = true;
    }

    public virtual void ActiveTab()
    {
        active = true;
    }

    /// <summary>
    /// InactiveTab does not change active, unlike DeactiveTab.
    /// </summary>
    public virtual void InactiveTab()
    {
    }

    public virtual void DeactiveTab()
    {
        active = false;
    }
}
