/*
 * A bike management screen: loading just activates it, entering shows it at full opacity and
 * resets its controller, and leaving fades it out.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class BikeScreen : AbstractScreen
{
	
	public BikeManagementController bikeManagementController;
	public CanvasGroup parentCanvasGroup;
	public TutorialMainScreenController Tutorial = null;

    public override void startLoad(Action callback)
    {
		gameObject.SetActive(true);
		
		callback();
    }

    public override void TransitionIn()
    {
        parentCanvasGroup.alpha = 1f;
		base.TransitionIn();
		
        // The controller is reset before it receives its back-reference to this screen, on every
        // entry.
        bikeManagementController.Reset();
        bikeManagementController.BikeScreen = this;
    }
    

    public override void endTransitionOut()
    {
        base.endTransitionOut();
    }
    
    public override void TransitionOut(UIManager.IInteractiveElement nextScreen = null)
    {
        // The 0.3-second fade is not awaited, so the base transition proceeds while the panel
        // still fades.
        parentCanvasGroup.DOFade(0, 0.3f);
        base.TransitionOut(nextScreen);
    }
}
