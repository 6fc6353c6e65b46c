/*
 * Runs the seasons tutorial. On start it writes the season number into a localized text and may
 * mirror some competition labels. Each tap then performs the action for the current step and shows
 * the next panel. Next hides the previous panel and finishes once CurrentStep passes the panel
 * count.
 */
using UnityEngine;
using System.Collections.Generic;

using FenvaLin.Player;
using FenvaLin.Localization;

using TMPro;



using System;



public class TutorialSeasonsScreenController : TutorialMainScreenController {

    public List<GameObject> TutorialSteps;
    public TextMeshProUGUI SeasonsCustomTextLabel;
    public List <GameObject> CompetitionTextsToPutOnOneOrOtherSide;
    public CareersCardsList CareersCardsListReference;

    // Use this for initialization
    void Start()
    {
        // The {1} placeholder in the localized string is replaced with the current season number.
        SeasonsCustomTextLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_TUTORIAL_SEASONS_2").Replace("{1}", PlayerProfile.Instance.GetSeasonNumber().ToString());

        CompetitionStaticData upcomingCareerStepData = GameDataManager.Instance.CareerStateData.FindCompetitionStaticData(PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
        // Labels are mirrored for team time trials and for even competition ids; an odd id of any
        // other variant keeps the layout as placed in the scene.
        bool invert = upcomingCareerStepData.Variant == CompetitionVariant.TEAM_TIME_TRIAL || (upcomingCareerStepData.CompetitionId % 2 == 0);

        if (invert)
        {
            for (int tempNum = 0; tempNum < CompetitionTextsToPutOnOneOrOtherSide.Count; tempNum++)
            {
                // Only x is negated, so a label at x 120 moves to x -120 with y and z kept.
                CompetitionTextsToPutOnOneOrOtherSide[tempNum].transform.localPosition = new Vector3(-CompetitionTextsToPutOnOneOrOtherSide[tempNum].transform.localPosition.x, CompetitionTextsToPutOnOneOrOtherSide[tempNum].transform.localPosition.y, CompetitionTextsToPutOnOneOrOtherSide[tempNum].transform.localPosition.z);
            }
        }
    }

    public void Tapped()
    {
        if (CurrentStep == 1)
        {
            ((ScreenManager.Instance as FENVALINScreenManager).MainScreen as MainScreen).GoToCurrentCareerStep ();
        }
        else if (CurrentStep == 4)
        {            
            // The career step's Order is passed minus one, so Order 3 redirects the card list to
            // 2.
            CareersCardsListReference.Redirect(GameDataManager.Instance.CareerStateData.FindCompetitionCareerStepStaticData(PlayerProfile.Instance.GetSeasonCurrentCompetitionId()).Order - 1 );
        }

        Next();
    }
    public override void Next()
    {
        if (this.finished)
        {
            return;
        }

        if (TutorialSteps.Count > this.CurrentStep)
        {
            TutorialSteps[this.CurrentStep].SetActive(true);
        }

        if (this.CurrentStep - 1 >= 0)
        {
            TutorialSteps[this.CurrentStep - 1].SetActive(false);

        }

        this.CurrentStep++;
        // With two panels, the third call only hides panel 1 and sets CurrentStep to 3, which
        // marks the tutorial finished and removes it from the controller.
        if (this.CurrentStep == TutorialSteps.Count + 1)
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
