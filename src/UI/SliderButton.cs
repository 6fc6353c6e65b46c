using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On/off switch (options toggles, page dots, tab buttons). Reset puts it in no state; Enable
/// and Disable switch it on and off, and subclasses change their visuals with it.
/// </summary>
public class SliderButton : MonoBehaviour
{
    public Button button;

    /// <summary>
    /// Icon that some switches load at run time (e.g. the ranking filters).
    /// </summary>
    public Image icoWhite;

    public SliderState currentState = SliderState.NONE;

    public virtual void Reset()
    {
        currentState = SliderState.NONE;
    }

    public virtual void Enable()
    {
        currentState = SliderState.ENABLED;
    }

    public virtual void Disable()
    {
        currentState = SliderState.DISABLED;
    }
}
