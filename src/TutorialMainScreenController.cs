/*
 * Base tutorial overlay that plays a sequence of steps, where each step is a list of animators
 * shown one at a time. Next advances within the current step and moves to the following step when
 * one is exhausted. At the end it hides the main animator, marks the tutorial finished, reports to
 * TutorialController.Remove and deactivates itself. Once finished, ActiveTutorial and Next do
 * nothing, so a completed tutorial cannot be shown again.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using FenvaLin;
using UnityEngine;

public class TutorialMainScreenController : MonoBehaviour
{
    [Serializable]
    public class TutorialStep
    {
        public bool trigger;

        public string MainAnimationTrigger;

        public List<Animator> ListAnimatorSteps;

        public int CurrentAnimatorStep = 0;


        /// <summary>
        /// Triggers Hide on the previous animator, then shows and triggers the current one and
        /// increments. It returns true only for a step's first animator, and HasNext must be true
        /// first or the index runs past the list.
        /// </summary>
        public bool Play()
        {
            if( CurrentAnimatorStep > 0 )
            {
                HidePrevious();
            }
            ListAnimatorSteps[CurrentAnimatorStep].gameObject.SetActive( true );
            ListAnimatorSteps[CurrentAnimatorStep].SetTrigger( "Show" );
            CurrentAnimatorStep = CurrentAnimatorStep + 1;
            // The first-animator result lets Next fire the step's callback and main trigger once
            // per step.
            return CurrentAnimatorStep == 1;
        }

        public void HidePrevious()
        {
            if( CurrentAnimatorStep - 1 >= 0 )
                ListAnimatorSteps[CurrentAnimatorStep - 1].SetTrigger( "Hide" );
        }

        public bool HasNext()
        {
            return CurrentAnimatorStep < ListAnimatorSteps.Count;
        }

        public void HideCurrent()
        {
            ListAnimatorSteps[CurrentAnimatorStep].SetTrigger( "Hide" );
        }
    }

    public bool TutorialActive { get; private set; }

    public Action TriggerCallback;

    public List<TutorialStep> ListTutorialSteps;

    public int CurrentStep;

    public Animator MainAnimator;

    protected bool finished = false;

    public string Label;

    public AbstractScreen Screen;

    public TutorialController TutorialController;

    public bool ForceInit;

    /// <summary>
    /// TutorialActive starts false, so the overlay is hidden at Start unless ActiveTutorial ran
    /// earlier.
    /// </summary>
    void Start()
    {
        gameObject.SetActive( TutorialActive );
    }

    public virtual void ActiveTutorial()
    {
        if( finished ) { return; }
        TutorialActive = true;
        gameObject.SetActive( TutorialActive );
    }

    public virtual void DeactiveTutorial()
    {
        TutorialActive = false;
        gameObject.SetActive( TutorialActive );
    }

    /// <summary>
    /// ListTutorialSteps must have an element at CurrentStep. A step with no animators is skipped
    /// at once, because HasNext is false and the recursion moves on.
    /// </summary>
    public virtual void Next()
    {
        if( finished ) { return; }

        if( ListTutorialSteps[CurrentStep].HasNext() )
        {
            if( ListTutorialSteps[CurrentStep].Play() )
            {
                CallAction();
                MainAnimator.SetTrigger(ListTutorialSteps[CurrentStep].MainAnimationTrigger);
            }
        }
        else
        {
            // Hides the last animator of the exhausted step, then recurses to show the first
            // animator of the next step in the same call.
            if( CurrentStep < ListTutorialSteps.Count - 1 )
            {
                ListTutorialSteps[CurrentStep].HidePrevious();
                CurrentStep++;
                Next();
            }
            else
            {
                ListTutorialSteps[CurrentStep].HidePrevious();
                MainAnimator.SetTrigger( "Hide" );
                finished = true;
                if( TutorialController != null ) { TutorialController.Remove( this ); }
                DeactiveTutorial();
            }
        }
    }

    /// <summary>
    /// The callback runs only for steps whose trigger flag is set, and only if one is assigned.
    /// </summary>
    public virtual void CallAction()
    {
        if( ListTutorialSteps[CurrentStep].trigger )
        {
            if( TriggerCallback != null ) { TriggerCallback(); }
        }
    }

    public virtual void DestroyTutorial()
    {
        gameObject.SetActive( false );
    }
}
