/*
 * Runs the leagues tutorial as a list of step GameObjects rather than the base animator steps.
 * Each tap drives the leagues screen at certain steps and then advances one step.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialLeaguesScreenController : TutorialMainScreenController
{

    [SerializeField]
    List<GameObject> tutorialSteps;

    void Start()
    {

    }

    /// <summary>
    /// CurrentStep is read before Next increments it: at 1 it refreshes and switches to the leagues
    /// screen, and at 2 and 4 it focuses panels 1 and 2.
    /// </summary>
    public void Tapped()
    {
        if( CurrentStep == 1 )
        {
            ( ( ScreenManager.Instance as FENVALINScreenManager ).LeaguesScreen as LeaguesScreen ).Refresh();
            ScreenManager.Instance.Change( ( ScreenManager.Instance as FENVALINScreenManager ).LeaguesScreen );
        }
        else if( CurrentStep == 2 )
        {
            ( ( ScreenManager.Instance as FENVALINScreenManager ).LeaguesScreen as LeaguesScreen ).FocusOnScreen( 1 );
        }
        else if( CurrentStep == 4 )
        {
            ( ( ScreenManager.Instance as FENVALINScreenManager ).LeaguesScreen as LeaguesScreen ).FocusOnScreen( 2 );
        }
        Next();
    }

    /// <summary>
    /// Each call shows the object at CurrentStep, hides the one before and increments. With 3
    /// objects, calls one to three show objects 0 to 2, and the fourth hides object 2, reaches 4 =
    /// 3 + 1 and finishes.
    /// </summary>
    public override void Next()
    {

        if( finished ) { return; }

        if( tutorialSteps.Count > CurrentStep )
            tutorialSteps[CurrentStep].SetActive( true );

        if( CurrentStep - 1 >= 0 )
            tutorialSteps[CurrentStep - 1].SetActive( false );


        CurrentStep++;
        if( CurrentStep == tutorialSteps.Count + 1 )
        {
            finished = true;
            // Reports completion so the controller clears the leagues flag, then hides this
            // overlay.
            if( TutorialController != null ) { TutorialController.Remove( this ); }
            DeactiveTutorial();
        }
    }
}
