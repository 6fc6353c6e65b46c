/*
 * Builds one competition card for the events screen. buildCard loads the logo and map sprites,
 * fills the season and name labels, works out a CompetitionStateType from the player's season and
 * level-2 progress, shows the accepted league badges and then calls updateState. updateState hides
 * all four nested state panels, then shows and builds one of them: the locked panel for LOCKED,
 * the new-competition panel for any other state. The build methods colour the recommended bike and
 * team values, spawn six stage-type thumbnails and fill performance stars. They also wire the
 * confirm button to select the career page and competition before redirecting through
 * EventsScreen. Skipping passes a rebuild callback to CompetitionStateData.
 */
#region Usings

using System;
using System.Collections.Generic;
using DG.Tweening;
using Models;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

#endregion

public class CompetitionCardView : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Difficulty colours, indexed 0, 1 or 2 by the bike and rider checks in the build methods. The
    /// list must hold at least three entries, and index 2 marks the widest bike gap or the highest
    /// team rating.
    /// </summary>
    public List<Color> ColorList;

    public Image competitionLogo;
    public Image competitionMap;

    public TextMeshProUGUI SeasonLabel;

    public TextMeshProUGUI labelCompetitionName;

    public GameObject LetsGoParent;

    /// <summary>
    /// buildCard writes this from progress data, replacing competitionModel.state, and updateState
    /// reads it to pick the visible panel.
    /// </summary>
    public CompetitionStateType competitionState;


    public Image LockImage;

    /// <summary>
    /// Each buildNew or buildCompleted call replaces this with a new list of six thumbnails.
    /// Indexes 0 to 5 follow the fixed stage-type order used in those methods.
    /// </summary>
    public List<CompetitionThumbView> thumbs;

    public LockedView lockedCompetitionView;
    public NewCompetitionView newCompetitionView;
    public InProgressCompetitionView inProgressCompetitionView;
    public CompletedCompetitionView completeCompetitionView;

    public CompetitionModel competitionModel;

    /// <summary>
    /// Holds the panel that updateState made visible last; only the locked or new panel is ever
    /// assigned here.
    /// </summary>
    public CompetitionStateView currentStateView;

    public EventsScreen eventScreen;

    /// <summary>
    /// buildInProgress tweens its anchorMax.x to the completed-stage fraction, so 0 is an empty bar
    /// and 1 a full one.
    /// </summary>
    public RectTransform RectFillBar;
    #endregion

    #region Methods
    /// <summary>
    /// League badges toggled by setAccepteds; more than one can be active at once.
    /// </summary>
    public GameObject gold;
    public GameObject silver;
    public GameObject bronze;

    /// <summary>
    /// Drops the two image references when the card is destroyed.
    /// </summary>
    void OnDestroy()
    {
        competitionLogo = null;
        competitionMap = null;
    }

    /// <summary>
    /// All four panels are hidden before one is shown, so a card rebuilt with a different state
    /// never shows two panels at once.
    /// </summary>
    public void updateState()
    {
        newCompetitionView.Hide();
        inProgressCompetitionView.Hide();
        completeCompetitionView.Hide();
        lockedCompetitionView.Hide();

        switch (competitionState)
        {
            // Every state other than LOCKED lands here, including IN_PROGRESS and COMPLETED, and
            // shows the new-competition panel with its Let's Go element.
            default:
                newCompetitionView.Show();
                buildNew();
                currentStateView = newCompetitionView;
                LetsGoParent.SetActive(true);
                break;
            case CompetitionStateType.LOCKED:
                lockedCompetitionView.Show();
                // The argument has no effect, because buildLocked sets its parameter to false
                // itself.
                buildLocked(false);
                currentStateView = lockedCompetitionView;
                LetsGoParent.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Builds the completed panel: difficulty colours, recommended values, stars from level-1
    /// progress, six stage thumbnails, and a confirm button that also sends an analytics event.
    /// </summary>
    void buildCompleted()
    {
        int bikeLevel = 0;

        // Picks the colour index from the gap between the recommended bike level and the player's
        // bike level. With a player level of 10, a recommendation of 19 exceeds 18 and gives 2, 15
        // exceeds 14 and gives 1, and 14 or less gives 0.
        if (competitionModel.staticData.RecommendedBikeLevel >
            Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(
                Singleton<GameDataManager>.Instance.PlayerStateData.BikeData) + 8)
        {
            bikeLevel = 2;
        }
        else if (competitionModel.staticData.RecommendedBikeLevel >
                 Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(
                     Singleton<GameDataManager>.Instance.PlayerStateData.BikeData) + 4)
        {
            bikeLevel = 1;
        }

        completeCompetitionView.bikeLevelRecomended.color = ColorList[bikeLevel];

        int rider = 0;
        // Team rating thresholds are strict: above 80 gives 2, 67 to 80 gives 1, and 66 or less
        // gives 0.
        if (competitionModel.staticData.RecommendedTeamRating > 80)
        {
            rider = 2;
        }
        else if (competitionModel.staticData.RecommendedTeamRating > 66)
        {
            rider = 1;
        }

        completeCompetitionView.cyclistLevelRecomended.color = ColorList[rider];

        completeCompetitionView.bikeLevelRecomended.text = competitionModel.staticData.RecommendedBikeLevel.ToString();

        completeCompetitionView.cyclistLevelRecomended.text =
            competitionModel.staticData.RecommendedTeamRating.ToString();

        int numberOfStars = 0;
        int competitionId = competitionModel.staticData.CompetitionId;
        // Stars come from the level-1 performance table. A competition with no entry keeps zero
        // stars instead of throwing on the missing key.
        if (FenvaLin.Player.PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData().PerformanceInCompetitions
            .ContainsKey(competitionId))
        {
            numberOfStars =
                FenvaLin.Player.PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData()
                    .PerformanceInCompetitions[competitionId];
        }

        // Each slot is set explicitly, so stars left filled by an earlier build are cleared. With
        // 3 stars and five slots, slots 0 to 2 fill and slots 3 and 4 unfill.
        for (int i = 0; i < completeCompetitionView.performanceStarsList.Count; i++)
        {
            if (i < numberOfStars)
            {
                completeCompetitionView.performanceStarsList[i].fill();
            }
            else
            {
                completeCompetitionView.performanceStarsList[i].unfill();
            }
        }

        // populate competitionThumb
        thumbs = new List<CompetitionThumbView>();
        // Spawns six thumbnails, one per stage type set below; the indexing of thumbs 0 to 5
        // relies on this count.
        for (int i = 0; i < 6; i++)
        {
            GameObject thumb = Instantiate(completeCompetitionView.competitionThumbPrefab, Vector2.zero,
                Quaternion.identity) as GameObject;
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position under the container.
            thumb.transform.SetParent(completeCompetitionView.stagesContainer.transform, false);
            thumbs.Add(thumb.GetComponent<CompetitionThumbView>());
        }

        thumbs[0].SetNumberOfEtapes(EtapeSubType.TIME_TRIAL, competitionModel.staticData.NumberOfSoloTimeTrials);
        thumbs[1].SetNumberOfEtapes(EtapeSubType.TEAM_TIME_TRIAL, competitionModel.staticData.NumberOfTeamTimeTrials);
        thumbs[2].SetNumberOfEtapes(EtapeSubType.NORMAL_FLAT, competitionModel.staticData.NumberOfFlatStages);
        thumbs[3].SetNumberOfEtapes(EtapeSubType.CLOBBERSTONE, competitionModel.staticData.NumberOfClobberstoneStages);
        thumbs[4].SetNumberOfEtapes(EtapeSubType.NORMAL_BUMPY,
            competitionModel.staticData.NumberOfAccidentalStages);
        thumbs[5].SetNumberOfEtapes(EtapeSubType.NORMAL_MOUNTAIN,
            competitionModel.staticData.NumberOfMountainStages);

        // populate elements
        completeCompetitionView.numberOfEtapes.text = competitionModel.staticData.NumberOfEtapes.ToString();

        // The career step id is read now, when the card is built. The competition fields inside
        // the listener are read from competitionModel only when the button is clicked.
        var capturedCareerStepId =
            competitionModel.stateData.PageReference.CareerStepReference.StaticData.CareerStepId;

        completeCompetitionView.confirmButton.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            // The page is set first, and the competition is then set on whatever GetSelectedPage
            // returns, so it lands on this card's page.
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep()
                .SetSelectedPage(competitionModel.staticData.CareerStepPageId);
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage()
                .SetSelectedCompetition(competitionModel.staticData.CompetitionId);
            eventScreen.RedirectStage();
            // The design event string joins the captured career step id with the competition's
            // localization id.
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("CareerStep_" + capturedCareerStepId.ToString() + ":Competition_"+ competitionModel.staticData.NameLocalizationId);
        });
    }

    /// <summary>
    /// Badges are reset first, then each category in the list turns on its badge. ANY and unknown
    /// values turn nothing on, duplicates are harmless, an empty list leaves all three hidden, and
    /// a null list throws in the foreach.
    /// </summary>
    public void setAccepteds(List<LeagueCategory> list)
    {
        bronze.SetActive(false);
        silver.SetActive(false);
        gold.SetActive(false);
        foreach (var lC in list)
        {
            switch (lC)
            {
                case LeagueCategory.ANY:
                    break;
                case LeagueCategory.BRONZE:
                    bronze.SetActive(true);
                    break;
                case LeagueCategory.SILVER:
                    silver.SetActive(true);
                    break;
                case LeagueCategory.GOLD:
                    gold.SetActive(true);
                    break;
                default:
                    break;
            }
        }
    }

    void buildLocked(bool toBuy)
    {
        // The parameter is overwritten, so the buy-to-unlock panel is hidden whatever the caller
        // passes.
        toBuy = false;
        lockedCompetitionView.BuyToUnlockPanel.SetActive(toBuy);

        var prevcomp = Singleton<GameDataManager>.Instance.CareerStateData.FindPreviousCompetition(
            competitionModel.staticData.CompetitionId);
        
        // A passed competition gets the finished text and no padlock. Otherwise the to-unlock text
        // is used and the padlock is shown.
        var completed = Singleton<GameDataManager>.Instance.CareerStateData.IsPassed(competitionModel.staticData.CompetitionId);
        
        // The previous competition's StaticData.Name fills the {0} placeholder of the chosen
        // localized format string.
        lockedCompetitionView.description.text = string.Format(
            Singleton<LocalizationManager>.Instance.GetLocalizedString(
                completed
                    ? "ID_COMPETITION_FINISHED"
                    : "ID_COMPETITION_TO_UNLOCK"), prevcomp.StaticData.Name);

        LockImage.gameObject.SetActive(!completed);


// Locked cards still get stars, but they are written into the in-progress panel's star list.
FillStars();
    }


    /// <summary>
    /// Reads stars from the level-2 progress of the currently selected career step, whereas
    /// buildCompleted reads level-1 progress.
    /// </summary>
    void FillStars()
    {
        var competitionId = competitionModel.staticData.CompetitionId;

        LVL2ProgressData lvl2ProgressData =
            PlayerProfile.Instance.PlayerProgress.GetLVL2ProgressData(
                Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().StaticData.CareerStepId);

        int numberOfStars = lvl2ProgressData.GetPerformanceInCompetition(competitionId);

        for (int i = 0; i < inProgressCompetitionView.performanceStarsList.Count; i++)
        {
            if (i < numberOfStars)
            {
                inProgressCompetitionView.performanceStarsList[i].fill();
            }
            else
            {
                inProgressCompetitionView.performanceStarsList[i].unfill();
            }
        }
    }

    /// <summary>
    /// Builds the in-progress panel: stars, an "x of y" stage count, a confirm button and an
    /// animated fill bar.
    /// </summary>
    void buildInProgress()
    {
        // -player progress
        var competitionId = competitionModel.staticData.CompetitionId;

        LVL2ProgressData lvl2ProgressData =
            PlayerProfile.Instance.PlayerProgress.GetLVL2ProgressData(
                Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().StaticData.CareerStepId);

        FillStars();
        
        int etapesCompleted = 0;
        // A missing entry means no stage has been finished yet, so the count stays 0.
        if (lvl2ProgressData.StagesCompletedInCompetitions.ContainsKey(competitionId))
        {
            etapesCompleted = lvl2ProgressData.StagesCompletedInCompetitions[competitionId];
        }

        // The parts are joined without spaces, so any spacing must come from the ID_OF string.
        // With 3 of 5 stages done, the text is 3, then the ID_OF text, then 5.
        inProgressCompetitionView.descriptionLabel.text = etapesCompleted +
                                                          Singleton<LocalizationManager>.Instance.GetLocalizedString(
                                                              "ID_OF") +
                                                          competitionModel.staticData.NumberOfEtapes.ToString();

        // The listener captures the local competitionId, so it selects this card's competition
        // even if competitionModel is replaced later.
        inProgressCompetitionView.confirmButton.onClick.AddListener(() =>
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep()
                .SetSelectedPage(competitionModel.staticData.CareerStepPageId);

            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage()
                .SetSelectedCompetition(competitionId);

            eventScreen.RedirectStage();
        });

        // Casting to float avoids integer division: 3 of 5 gives 0.6 rather than 0. With zero
        // stages, the float division gives NaN or infinity instead of throwing.
        float v = (float) etapesCompleted / (float) competitionModel.staticData.NumberOfEtapes;

        // Tweens only anchorMax.x to that fraction over half a second, keeping the current y.
        DOTween.To(() => RectFillBar.anchorMax, x => RectFillBar.anchorMax = x, new Vector2(v, RectFillBar.anchorMax.y),
            0.5f);
    }


    /// <summary>
    /// Uses the same colouring, labels and thumbnails as buildCompleted, but its confirm button
    /// plays no sound and sends no analytics event.
    /// </summary>
    void buildNew()
    {
        int bikeLevel = 0;

        if (competitionModel.staticData.RecommendedBikeLevel >
            Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(
                Singleton<GameDataManager>.Instance.PlayerStateData.BikeData) + 8)
        {
            bikeLevel = 2;
        }
        else if (competitionModel.staticData.RecommendedBikeLevel >
                 Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(
                     Singleton<GameDataManager>.Instance.PlayerStateData.BikeData) + 4)
        {
            bikeLevel = 1;
        }

        newCompetitionView.bikeLevelRecomended.color = ColorList[bikeLevel];

        int rider = 0;
        if (competitionModel.staticData.RecommendedTeamRating > 80)
        {
            rider = 2;
        }
        else if (competitionModel.staticData.RecommendedTeamRating > 66)
        {
            rider = 1;
        }

        newCompetitionView.cyclistLevelRecomended.color = ColorList[rider];

        newCompetitionView.bikeLevelRecomended.text = competitionModel.staticData.RecommendedBikeLevel.ToString();

        newCompetitionView.cyclistLevelRecomended.text =
            competitionModel.staticData.RecommendedTeamRating.ToString();

        // populate competitionThumb
        thumbs = new List<CompetitionThumbView>();
        for (int i = 0; i < 6; i++)
        {
            GameObject thumb = (GameObject) Instantiate(newCompetitionView.competitionThumbPrefab, Vector2.zero,
                Quaternion.identity);
            thumb.transform.SetParent(newCompetitionView.stagesContainer.transform, false);
            thumbs.Add(thumb.GetComponent<CompetitionThumbView>());
        }

        // As in buildCompleted, the page is set before the competition is set on the page returned
        // by GetSelectedPage.
        newCompetitionView.confirmButton.onClick.AddListener(() =>
        {
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep()
                .SetSelectedPage(competitionModel.staticData.CareerStepPageId);
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage()
                .SetSelectedCompetition(competitionModel.staticData.CompetitionId);
            eventScreen.RedirectStage();
        });

        thumbs[0].SetNumberOfEtapes(EtapeSubType.TIME_TRIAL, competitionModel.staticData.NumberOfSoloTimeTrials);
        thumbs[1].SetNumberOfEtapes(EtapeSubType.TEAM_TIME_TRIAL, competitionModel.staticData.NumberOfTeamTimeTrials);
        thumbs[2].SetNumberOfEtapes(EtapeSubType.NORMAL_FLAT, competitionModel.staticData.NumberOfFlatStages);
        thumbs[3].SetNumberOfEtapes(EtapeSubType.CLOBBERSTONE, competitionModel.staticData.NumberOfClobberstoneStages);
        thumbs[4].SetNumberOfEtapes(EtapeSubType.NORMAL_BUMPY,
            competitionModel.staticData.NumberOfAccidentalStages);
        thumbs[5].SetNumberOfEtapes(EtapeSubType.NORMAL_MOUNTAIN,
            competitionModel.staticData.NumberOfMountainStages);

        // populate elements
        newCompetitionView.numberOfEtapes.text = competitionModel.staticData.NumberOfEtapes.ToString();
    }

    /// <summary>
    /// Sets up the card from a model and ends with updateState, so every build method it reaches
    /// sees the stored competitionModel.
    /// </summary>
    internal void buildCard(CompetitionModel _competitionModel)
    {
        LVL2ProgressData lvl2ProgressData =
            PlayerProfile.Instance.PlayerProgress.GetLVL2ProgressData(
                Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().StaticData.CareerStepId);
        // The sprites load before the model is stored, so they read the argument rather than the
        // field.
        SpriteLoader.LoadSprite(competitionLogo, _competitionModel.staticData.LogoImageAssetBundle,
            _competitionModel.staticData.LogoImageName);
        SpriteLoader.LoadSprite(competitionMap, _competitionModel.staticData.ImageBundleName,
            _competitionModel.staticData.ImageName);

        competitionModel = _competitionModel;

        // The season number replaces a literal {0} in the localized text through Replace, not
        // string.Format.
        SeasonLabel.text = Singleton<LocalizationManager>.Instance
            .GetLocalizedString("ID_CAREER_SEASON")
            .Replace("{0}", PlayerProfile.Instance.GetSeasonNumber().ToString());

        labelCompetitionName.text = competitionModel.name;
        competitionState = competitionModel.state;

        // True whenever this competition is not the season's current one; such cards become LOCKED
        // before any progress is checked.
        bool currentCompetition =
            competitionModel.staticData.CompetitionId !=
            PlayerProfile.Instance.GetSeasonCurrentCompetitionId();

        bool inProgress =
            lvl2ProgressData.IsCompetitionInProgress(competitionModel.staticData.CompetitionId);
        bool competitionSelected = lvl2ProgressData.IsCompetitionCompleted(competitionModel.staticData.CompetitionId);

        // The checks run in priority order: LOCKED, then in progress, then completed, otherwise
        // NEW. A non-current competition is therefore locked even if progress marks it completed.
        if (currentCompetition)
        {
            competitionState = CompetitionStateType.LOCKED;
        }
        else if (inProgress)
        {
            competitionState = CompetitionStateType.IN_PROGRESS;
        }
        else if (competitionSelected)
        {
            competitionState = CompetitionStateType.COMPLETED;
        }
        else
        {
            competitionState = CompetitionStateType.NEW;
        }
// The badges come from the allowed riders of the page this competition belongs to.
setAccepteds(competitionModel.stateData.PageReference.StaticData.AllowedRiders);
        updateState();  
    }

    #region Business logic

    /// <summary>
    /// Asks CompetitionStateData to skip with the argument 2. When the callback runs, all cards are
    /// rebuilt through eventScreen.
    /// </summary>
    public void SkipClicked()
    {
        CompetitionStateData.SkipToNextCompetition(2, SkipConfirmedRefreshNeeded);
    }

    void SkipConfirmedRefreshNeeded()
    {
        eventScreen.RebuildAllCards();
    }

    #endregion

    #endregion

    #region Views

    //- Local aux classes

    public class CompetitionStateView
    {
        /// <summary>
        /// Show copies this into labelTitle. It defaults to empty, so Show clears the label unless
        /// a title is assigned.
        /// </summary>
        public string title = String.Empty;

        public RectTransform container;
        public TextMeshProUGUI labelTitle;

        public Button confirmButton;

        /// <summary>
        /// Hide and Show only toggle the container's GameObject, so container must be assigned.
        /// </summary>
        public void Hide()
        {
            container.gameObject.SetActive(false);
        }

        public void Show()
        {
            // labelTitle is optional; panels without one skip the text update.
            if (labelTitle != null)
            {
                labelTitle.text = title;
            }

            container.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Marked Serializable so the card can hold and save this panel's references as inspector
    /// fields.
    /// </summary>
    [Serializable]
    public class LockedView : CompetitionStateView
    {
        public GameObject BuyToUnlockPanel;
        public TextMeshProUGUI buttonLabel;
        public TextMeshProUGUI description;
    }

    [Serializable]
    public class NewCompetitionView : CompetitionStateView
    {
        public TextMeshProUGUI buttonLabel;

        public TextMeshProUGUI numberOfEtapes;

        public TextMeshProUGUI bikeLevelRecomended;
        public TextMeshProUGUI cyclistLevelRecomended;
        public List<LeagueCategory> aceptedRiders;

        public RectTransform stagesContainer;

        public GameObject competitionThumbPrefab;
        public RectTransform competitionThumbContainer;
    }

    [Serializable]
    public class InProgressCompetitionView : CompetitionStateView
    {
        public TextMeshProUGUI buttonLabel;
        public TextMeshProUGUI descriptionLabel;
        public RectTransform backgroundCompletionBar;
        public RectTransform fillCompletionBar;
        public List<StarView> performanceStarsList;
    }

    [Serializable]
    public class CompletedCompetitionView : CompetitionStateView
    {
        public TextMeshProUGUI buttonLabel;
        public TextMeshProUGUI descriptionLabel;
        public List<StarView> performanceStarsList;

        public TextMeshProUGUI numberOfEtapes;

        public TextMeshProUGUI bikeLevelRecomended;
        public TextMeshProUGUI cyclistLevelRecomended;

        public RectTransform stagesContainer;

        public GameObject competitionThumbPrefab;
        public RectTransform competitionThumbContainer;
    }

    #endregion
}
