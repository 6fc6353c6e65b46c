/*
 * Drives the morale tutorial as a sequence of step panels, where each tap performs the game action
 * for the current step and then advances. Update keeps one of two blocker buttons active depending
 * on whether the tutorial is on step 5. On that step it advances by itself once the morale
 * controller reports a selected cyclist. Next shows the panel at index CurrentStep and hides the
 * one before it, so while CurrentStep is n the visible panel is n - 1.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TutorialMoraleScreenController : TutorialMainScreenController {

    [SerializeField]
    private List<GameObject> tutorialSteps;

    [SerializeField]
    private Button blockerButton;
    [SerializeField]
    private Button blockerButtonSelectCyclistVersion;

    // Use this for initialization
    void Start () {

    }

    void Update()
    {
        blockerButton.gameObject.SetActive(CurrentStep != 5);
        blockerButtonSelectCyclistVersion.gameObject.SetActive(CurrentStep == 5);

        // Tapped calls Next, so CurrentStep moves past 5 in the same frame and this auto-advance
        // fires once.
        if (CurrentStep == 5 && ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).moraleController.IsCyclistSelected())
        {
            Tapped();
        }
    }
    public void Tapped()
    {

        if (CurrentStep == 1)
        {
            (ScreenManager.Instance as FENVALINScreenManager).ToTeam((int)TeamManagmentScreen.Tabs.MORALE);
            // Queues two press conference items and one sponsor item before asking the
            // received-items modal to set itself up for them.
            MoraleItemsReceivedModal.MoraleItemsToGive.Add(MoraleItemType.PRESS_CONFERENCE);
            MoraleItemsReceivedModal.MoraleItemsToGive.Add(MoraleItemType.PRESS_CONFERENCE);
            MoraleItemsReceivedModal.MoraleItemsToGive.Add(MoraleItemType.SPONSOR);

            ScreenManager.Instance.MoraleItemsReceivedModal.SetupIfNeeded();

        }
        else if (CurrentStep == 2)
        {
            ScreenManager.Instance.MoraleItemsReceivedModal.CustomConfirm();
        }
        else if (CurrentStep == 4)
        {
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).moraleController.ReplaceCardThatIsBeingBoosted();
        }
        else if (CurrentStep == 7)
        {
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).moraleController.SimulateMoraleCardClicked();

        }
        else if (CurrentStep == 9)
        {
            ((ScreenManager.Instance as FENVALINScreenManager).TeamManagment as TeamManagmentScreen).moraleController.CyclistCardClicked();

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
        // With three panels, calls at CurrentStep 0 to 2 show panels 0, 1 and 2 in turn; the call
        // at 3 only hides panel 2 and raises CurrentStep to 4, which ends the tutorial.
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
