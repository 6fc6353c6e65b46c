/*
 * Walks the player through the team jersey and flag screens, with each tap running the navigation
 * for the current step and then advancing the step panels. Steps 1 to 4 open team management on
 * the team page, open the jersey shop, return from it to the team page, and open flag selection.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialTeamJerseyAndFlagScreenController : TutorialMainScreenController {

    [SerializeField]
    private List<GameObject> tutorialSteps;

	// Use this for initialization
	void Start ()
    {

	
	}

    public void Tapped()
    {
        if (CurrentStep == 1)
        {
            // The screen is changed first so team management is active before its team page is
            // selected.
            ScreenManager.Instance.Change((ScreenManager.Instance as FENVALINScreenManager).TeamManagment);
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).ToTeamManagment();
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).TeamPageView.GoTo((int)TeamManagmentScreen.TeamPageType.TEAM);


        }
        else if (CurrentStep == 2)
        {
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).teamController.ToJerseyShop();
        }

        else if (CurrentStep == 3)
        {
            (ScreenManager.Instance as FENVALINScreenManager).CustomPrevScreen();

            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).ToTeamManagment();
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).TeamPageView.GoTo((int)TeamManagmentScreen.TeamPageType.TEAM);
        }
        else if (CurrentStep == 4)
        {
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).teamController.ToFlagSelection();
        }

        Next();
    }

    public override void Next()
    {
        if (this.finished)
        {
            return;
        }
        
        if (tutorialSteps.Count > this.CurrentStep)
        {
            tutorialSteps[this.CurrentStep].SetActive(true);
        }

        if (this.CurrentStep - 1 >= 0)
        {
            tutorialSteps[this.CurrentStep - 1].SetActive(false);

        }   

        this.CurrentStep++;
        // The tutorial ends on the call after the last panel was shown, when CurrentStep reaches
        // the panel count plus one; later calls return at once.
        if (this.CurrentStep == tutorialSteps.Count + 1)
        {
            this.finished = true;

            if (this.TutorialController != null)
            {
                this.TutorialController.Remove(this);
            }

            this.DeactiveTutorial();
        }
    }
}
