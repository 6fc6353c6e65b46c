/*
 * Fills the post-race result view and a simple result popup. ResultController.Build reads the
 * running GameplayController: it shows current objectives in career mode or hides them in
 * multiplayer, lists each player cyclist from the last gate's ranking in DetailResultController
 * rows with the points gained, sets the title from the event or etape name, and recolours the
 * mountain-points pin by competition type. ResultPopup fills its labels and opens itself, and on
 * transition out it only disables itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine.UI;
using FenvaLin.Localization;


/// <summary>
/// One row of the result detail list; Build copies four preformatted strings into its labels.
/// </summary>
public class DetailResultController : MonoBehaviour
{
    public TextMeshProUGUI label;
    public TextMeshProUGUI pos;
    public TextMeshProUGUI sprintPoints;
    public TextMeshProUGUI mountainPoints;

    public void Build(string _label, string _pos, string _sprint, string _mountain)
    {
        label.text = _label;
        pos.text = _pos;
        sprintPoints.text = _sprint;
        mountainPoints.text = _mountain;
    }
}

public class ResultController : MonoBehaviour
{
    public List<DetailResultController> DetailList;
    public List<SingleObjectiveController> ObjectivesList;

    public TextMeshProUGUI LabelTitle;

    public Image ImageMountainPointsPin;

    public GameObject ObjectivesTopParent;

    internal void Build()
    {
        if (GameplayController.Instance != null)
        {
            foreach (SingleObjectiveController controller in ObjectivesList)
            {
                controller.gameObject.SetActive(false);
            }
            CompetitionStateData competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
            if (!GameplayController.Instance.IsMultiplayer)
            {
                List<CompetitionObjectivesSingleData> objectivesList = competitionStateData.Objectives.GetCurrentObjectives();
                // Bounded by both counts, so extra objectives are dropped and unused slots stay
                // hidden by the loop above.
                for (int i = 0; i < objectivesList.Count && i < ObjectivesList.Count; i++)
                {
                    ObjectivesList[i].gameObject.SetActive(true);
                    ObjectivesList[i].drawObjective(objectivesList[i], competitionStateData.StaticData.Type);
                }
            }
            else
            {
                ObjectivesTopParent.SetActive(false);
            }

            // j counts player cyclists only, so DetailList needs at least as many rows as there
            // are player cyclists in the ranking.
            int j = 0;
            for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
            {
                int cyclistAssignedId = GameplayController.Instance.Map.LastGateData.Ranking[i];
                // Ranking holds assigned ids in finishing order, so the shown position is the
                // index plus one; ids with no matching cyclist are skipped.
                Cyclist cyclist = GameplayController.Instance.Cyclists.Find((Cyclist c) => { return c.AssignedId == cyclistAssignedId; });
                if (cyclist != null && cyclist.IsPlayerCyclist)
                {
                    // Gained points are the virtual totals minus the stored totals; for example 14
                    // virtual and 10 stored mountain points shows 4.
                    int mountain = cyclist.VirtualMountainPoints - cyclist.Data.MountainPoints;
                    int sprint = cyclist.VirtualSprintPoints - cyclist.Data.SprintPoints;
                    int currentRank = i + 1;
                    string cyclistlabel = cyclist.Data.Name;
                    DetailList[j++].Build(cyclistlabel, currentRank.ToString(), sprint.ToString(), mountain.ToString());
                }
            }
            if (GameplayController.Instance.IsMultiplayer)
            {
                // Daily challenges use the challenge name and other multiplayer events use the
                // event name; either is passed to localization as a key.
                LabelTitle.text = LocalizationManager.Instance.GetLocalizedString(Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge ? Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData.ChallengeName : Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.EventName);
            }
            else
            {
                LabelTitle.text = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().GetSelectedEtapeData().StaticData.Name;
            }


            

            CompetitionType competitionType = competitionStateData.StaticData.Type;
            if (GameplayController.Instance.IsMultiplayer)
            {
                // Daily challenges are treated as Vuelta-rules competitions, so they also get the
                // blue mountain pin below.
                competitionType = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge ? CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION : Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.Type;
            }


            // Vuelta-rules races load the white pin sprite and tint it blue; any other type only
            // resets the tint to white and keeps the current sprite.
            if (ImageMountainPointsPin != null && competitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION)
            {
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(ImageMountainPointsPin, "small-icons-gfx", "pin_white", false);
                ImageMountainPointsPin.color = new Color(0.1f, 0.3f, 0.65f);
            }
            else if (ImageMountainPointsPin != null)
            {
                ImageMountainPointsPin.color = Color.white;
            }
        }
        else
        {
            UnityEngine.Debug.Log("GameplayController not instantiated");
        }
    }
}

public class ResultPopup : AbstractModalController
{
    [SerializeField]
    private TextMeshProUGUI titleLabel;

    [SerializeField]
    private TextMeshProUGUI descriptionLabel;

    [SerializeField]
    private TextMeshProUGUI rewardLabel;

    [SerializeField]
    private Image rewardIcon;

    [SerializeField]
    private TextMeshProUGUI buttonLabel;

    [SerializeField]
    private RankingController rankingController;


    public void Setup()
    {
        titleLabel.text = "To be done";
        descriptionLabel.text = "To be done";
        rewardLabel.text = "2500";
        buttonLabel.text = "To be done";
        Open();
    }

    public void CustomClose()
    {
        Close();
    }

    /// <summary>
    /// Leaving this popup only disables it instead of running a transition.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null)
    {
        Disable();
    }
}
