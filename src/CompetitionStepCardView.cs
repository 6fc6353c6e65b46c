/*
 * Fills a career-step card from a CareerStepModel and keeps the card's panels in step with that
 * model. buildCard stores the model, starts loading the logo and box images, then calls
 * RefreshState. OnEnable also calls RefreshState, so a card shown again later picks up changes in
 * lock state, progress and season. RefreshState picks one of three layouts (coming soon, locked or
 * playable), sets the league badges, and fills the progress, season and name labels. Until
 * buildCard has run, model is null and RefreshState does nothing.
 */
using System;
using Common.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionStepCardView : MonoBehaviour
{
    public TextMeshProUGUI careerLabel;
    public TextMeshProUGUI competitionStepLabel;
    public TextMeshProUGUI warningLabel;
    public TextMeshProUGUI progressionLabel;
    public TextMeshProUGUI finishToUnlockLabel;

    public Button mainButton;
    public GameObject warningContainer;
    public GameObject lockPanel;
    public GameObject commingSoonPanel;
    public GameObject LetsGoParent;

    public GameObject bronzeAccepted;
    public GameObject silverAccepted;
    public GameObject goldAccepted;

    public UnityEngine.UI.Image Logo1;
    public UnityEngine.UI.Image Logo2;
    public UnityEngine.UI.Image ImageCompetition;
    public UnityEngine.UI.Image LockImage;

    /// <summary>
    /// Set only by buildCard. Every refresh reads from it, so nothing that depends on state is
    /// shown until the card is built.
    /// </summary>
    Models.CareerStepModel model;

    private void Init()
    {
        warningContainer.SetActive(false);
        commingSoonPanel.SetActive(false);
    }

    void OnEnable()
    {
        RefreshState();
    }

    void OnDestroy()
    {
        // Drops the references to the two logos and the box image when the card is destroyed.
        // LockImage and the other references are left as they are.
        this.Logo1 = null;
        this.Logo2 = null;
        this.ImageCompetition = null;
    }

    public void buildCard(Models.CareerStepModel careerStepModel)
    {
        this.model = careerStepModel;

        // A null image name hides the logo instead of loading it, and the second logo below
        // follows the same rule. The box image has no such check and is always loaded from the
        // careersteps-gfx bundle.
        string logo1Name = careerStepModel.staticStepStateData.StaticData.Logo1ImageName;
        if (logo1Name != null)
        {
            Logo1.gameObject.SetActive(true);
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(Logo1, careerStepModel.staticStepStateData.StaticData.Logo1ImageBundleName, logo1Name);
        }
        else
        {
            Logo1.gameObject.SetActive(false);
        }

        string logo2Name = careerStepModel.staticStepStateData.StaticData.Logo2ImageName;
        if (logo2Name != null)
        {
            Logo2.gameObject.SetActive(true);
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(Logo2, careerStepModel.staticStepStateData.StaticData.Logo2ImageBundleName, logo2Name);
        }
        else
        {
            Logo2.gameObject.SetActive(false);
        }

        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(ImageCompetition, "careersteps-gfx", careerStepModel.staticStepStateData.StaticData.BoxImageName);
        // Refreshes right away because OnEnable may already have run while the model was null and
        // returned early.
        RefreshState();
    }

    private void RefreshState ()
    {
        if(model == null)
        {
            return;
        }

        // An inactive step shows only the coming-soon panel, whatever its lock state.
        if (model.staticStepStateData.StaticData.IsActive)
        {
            commingSoonPanel.SetActive(false);
            if (model.staticStepStateData.IsLocked())
            {
                // Finds the step of the competition the player's season is currently on, to tell
                // steps already passed from steps still ahead.
                var season1CompetitionCareerStep = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetitionCareerStepStaticData(FenvaLin.Player.PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
                // Example: the current step has Order 5 and this card has Order 3, so the result
                // is true, the card uses the past-season message and the padlock is hidden. If
                // this card has Order 7, or the same Order 5, the result is false and the padlock
                // shows.
                bool step1Finished = season1CompetitionCareerStep.Order > model.staticStepStateData.StaticData.Order;
                finishToUnlockLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString( step1Finished ? "ID_CAREER_STEP_LOCKED_BECAUSE_OF_SEASONS_PAST" : "ID_CAREER_STEP_LOCKED_BECAUSE_OF_SEASONS" );
                LockImage.gameObject.SetActive(!step1Finished);
                warningContainer.SetActive(false);
                lockPanel.SetActive(true);
                LetsGoParent.SetActive(false);
            }
            else
            {
                lockPanel.SetActive(false);
                LetsGoParent.SetActive(true);
            }

            // The container is hidden in every branch, so this method never shows the warning.
            warningContainer.SetActive(false);
        }
        else
        {
            commingSoonPanel.SetActive(true);
            LetsGoParent.SetActive(false);
            lockPanel.SetActive(false);
            warningContainer.SetActive(false);
        }

        // The badges are cleared first and then switched on for each listed category. An empty
        // list therefore leaves all three hidden, and repeated entries do no harm.
        var acceptedRiders = model.staticStepStateData.GetAcceptedRiders();
        bronzeAccepted.SetActive(false);
        silverAccepted.SetActive(false);
        goldAccepted.SetActive(false);

        for (int i = 0; i < acceptedRiders.Count; i++)
        {
            switch (acceptedRiders[i])
            {
                // ANY lights all three badges, as does any value not matched by the cases below.
                case LeagueCategory.ANY:
                    bronzeAccepted.SetActive(true);
                    silverAccepted.SetActive(true);
                    goldAccepted.SetActive(true);
                    break;
                case LeagueCategory.BRONZE:
                    bronzeAccepted.SetActive(true);
                    break;
                case LeagueCategory.SILVER:
                    silverAccepted.SetActive(true);
                    break;
                case LeagueCategory.GOLD:
                    goldAccepted.SetActive(true);
                    break;
                default:
                    bronzeAccepted.SetActive(true);
                    silverAccepted.SetActive(true);
                    goldAccepted.SetActive(true);
                    break;
            }
        }

        // The int cast truncates: a Progress of 0.999 shows 99% and 0.456 shows 45%.
        progressionLabel.text = ((int)(model.staticStepStateData.Progress * 100)) + "%";

        // The localized season text has {0} replaced by the player's season number and is then
        // upper-cased.
        careerLabel.text = FenvaLin.Localization.LocalizationManager.Instance.GetLocalizedString("ID_SEASON").Replace("{0}", FenvaLin.Player.PlayerProfile.Instance.GetSeasonNumber().ToString()).ToUpper();
        competitionStepLabel.text = model.staticStepStateData.StaticData.Name;
    }
}
