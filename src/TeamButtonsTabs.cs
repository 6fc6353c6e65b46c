/*
 * A tab button with one child object for each state, swapped on Enable and Disable. currentState
 * skips repeat calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class TeamButtonsTabs : SliderButton
{
    public RectTransform activeState;
    public RectTransform unactiveState;

    public override void Reset()
    {
        // State NONE lets the next Enable or Disable act, since neither matches it.
        currentState = SliderState.NONE;
        activeState.gameObject.SetActive(false);
        unactiveState.gameObject.SetActive(true);
    }

    public override void Enable()
    {
        // Does nothing if the tab is already enabled.
        if (currentState != SliderState.ENABLED)
        {
            activeState.gameObject.SetActive(true);
            unactiveState.gameObject.SetActive(false);

            currentState = SliderState.ENABLED;
        }
    }

    public override void Disable()
    {
        // This uses the same guard as Enable, so disabling an already disabled tab changes
        // nothing.
        if (currentState != SliderState.DISABLED)
        {
            activeState.gameObject.SetActive(false);
            unactiveState.gameObject.SetActive(true);

            currentState = SliderState.DISABLED;
        }
    }
}
