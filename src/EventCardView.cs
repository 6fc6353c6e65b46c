/*
 * Builds a compact event card for one competition. buildCard picks a logo image, clears and
 * refills the performance stars from level-1 progress, then shows either the lock panel or the
 * entry button with its Let's Go element. It also colours the recommended bike and team values.
 * show and hide change visibility only through the CanvasGroup alpha. The EventsScreen passed to
 * buildCard is kept, so a confirmed skip can ask it to rebuild all cards.
 */
#region Usings

using System;
using System.Collections.Generic;
using Models;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class EventCardView : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// buildCard switches these panels: the performance panel is always shown, and the lock panel
    /// only for a competition that is not the season's current one.
    /// </summary>
    public GameObject performancePanel, newEventPanel, lockPanel;
    public GameObject unlockButton;
    public TextMeshProUGUI unlockCost;
    public CompetitionModel competitionStaticData;
    public TextMeshProUGUI labelTitle;
    public TextMeshProUGUI unlockText;
    public string title = String.Empty;
    public RectTransform container;
    public CanvasGroup canvasGroup;
    public Button entryButton, purchaseButton;

    public TextMeshProUGUI bikeLevelRecomended, cyclistLevelRecomended;
    public Image competitionLogo;

    public List<StarView> performanceStarsList;

    /// <summary>
    /// Needs at least three colours, indexed 0 to 2 by the bike and team checks.
    /// </summary>
    public Color[] ColorList;

    public GameObject LetsGo;

    public Image LockImage;
    #endregion

    #region Methods

    void OnDestroy()
    {
        competitionLogo = null;
    }

    /// <summary>
    /// Must run before SkipClicked, because it stores the EventsScreen that the skip callback uses.
    /// </summary>
    internal void buildCard(CompetitionModel _competitionData, EventsScreen eventScreen)
    {
        competitionStaticData = _competitionData;
        eventScreenReference = eventScreen;
        LVL2ProgressData lvl2ProgressData =
            PlayerProfile.Instance.PlayerProgress.GetLVL2ProgressData(
                Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().StaticData.CareerStepId);

        // Variant 1 uses the competition's own image. Other variants use img_mountain or img_flat
        // from the same bundle, chosen by the first stage's type, which needs a non-empty stage
        // list.
        if (_competitionData.staticData.Variant == 1)
        {
            SpriteLoader.LoadSprite(competitionLogo, competitionStaticData.staticData.ImageBundleName,
                competitionStaticData.staticData.ImageName);
        }
        else if (_competitionData.staticData.EtapeStaticDataList[0].SubType == EtapeSubType.NORMAL_MOUNTAIN)
        {
            SpriteLoader.LoadSprite(competitionLogo, competitionStaticData.staticData.ImageBundleName,
                "img_mountain");
        }
        else
        {
            SpriteLoader.LoadSprite(competitionLogo, competitionStaticData.staticData.ImageBundleName, "img_flat");
        }


        // True whenever this competition differs from the season's current one; that case gets the
        // lock panel.
        bool currentCompetition =
            competitionStaticData.staticData.CompetitionId !=
            PlayerProfile.Instance.GetSeasonCurrentCompetitionId();

        bool competitionSelected =
            lvl2ProgressData.IsCompetitionCompleted(competitionStaticData.staticData.CompetitionId);

        // All stars are cleared first, because the fill loop below touches only the first
        // numberOfStars entries.
        foreach (StarView sV in performanceStarsList)
        {
            sV.unfill();
        }

        int numberOfStars = 0;
        int competitionId = competitionStaticData.staticData.CompetitionId;
        if (FenvaLin.Player.PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData().PerformanceInCompetitions
            .ContainsKey(competitionId))
        {
            numberOfStars =
                FenvaLin.Player.PlayerProfile.Instance.PlayerProgress.GetLVL1ProgressData()
                    .PerformanceInCompetitions[competitionId];
        }

        // The stored star count must not exceed performanceStarsList.Count, because the list is
        // indexed directly.
        for (int i = 0; i < numberOfStars; i++)
        {
            performanceStarsList[i].fill();
        }

        // Defaults are set before the branch, so a rebuilt card does not keep a panel from its
        // previous state.
        show();
        performancePanel.SetActive(true);
        newEventPanel.SetActive(false);
        lockPanel.SetActive(false);
        LetsGo.SetActive(false);
        if (currentCompetition)
        {          
            LetsGo.SetActive(false);
            lockPanel.SetActive(true);
            entryButton.gameObject.SetActive(false);
            unlockButton.gameObject.SetActive(false);

            var prevcomp = Singleton<GameDataManager>.Instance.CareerStateData.FindPreviousCompetition(
            competitionStaticData.staticData.CompetitionId);
            var completed = Singleton<GameDataManager>.Instance.CareerStateData.IsPassed(competitionStaticData.staticData.CompetitionId);
            unlockText.text = string.Format(
                Singleton<LocalizationManager>.Instance.GetLocalizedString(completed ? "ID_COMPETITION_FINISHED" : "ID_COMPETITION_TO_UNLOCK"), prevcomp.StaticData.Name);
            // The padlock shows only while the competition is not yet passed.
            LockImage.gameObject.SetActive(!completed);
        }
        else
        {
            entryButton.gameObject.SetActive(true);
            LetsGo.SetActive(true);
        }

        labelTitle.text = competitionStaticData.staticData.Name;

        int bikeLevel = 0;

        // Uses the same thresholds as the competition card. With a player bike level of 10, a
        // recommendation of 19 gives 2, 15 gives 1 and 14 gives 0.
        if (competitionStaticData.staticData.RecommendedBikeLevel >
            Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(
                Singleton<GameDataManager>.Instance.PlayerStateData.BikeData) + 8)
        {
            bikeLevel = 2;
        }
        else if (competitionStaticData.staticData.RecommendedBikeLevel >
                 Singleton<GameDataManager>.Instance.BikeStaticData.GetBikeLevel(
                     Singleton<GameDataManager>.Instance.PlayerStateData.BikeData) + 4)
        {
            bikeLevel = 1;
        }

        bikeLevelRecomended.color = ColorList[bikeLevel];

        int rider = 0;
        // Team rating above 80 gives 2, 67 to 80 gives 1, and anything lower gives 0.
        if (competitionStaticData.staticData.RecommendedTeamRating > 80)
        {
            rider = 2;
        }
        else if (competitionStaticData.staticData.RecommendedTeamRating > 66)
        {
            rider = 1;
        }

        cyclistLevelRecomended.color = ColorList[rider];


        bikeLevelRecomended.text = competitionStaticData.staticData.RecommendedBikeLevel.ToString();
        cyclistLevelRecomended.text =
            competitionStaticData.staticData.RecommendedTeamRating.ToString();
    }

    /// <summary>
    /// Only alpha changes; the CanvasGroup's interactable and blocksRaycasts flags are left as they
    /// are.
    /// </summary>
    internal void show()
    {
        canvasGroup.alpha = 1;
    }

    internal void hide()
    {
        canvasGroup.alpha = 0;
    }

    #region Business logic

    EventsScreen eventScreenReference;

    /// <summary>
    /// Sends the same skip request as the competition card, and refreshes through the reference
    /// stored by buildCard.
    /// </summary>
    public void SkipClicked()
    {
        CompetitionStateData.SkipToNextCompetition(2, SkipConfirmedRefreshNeeded);
    }

    void SkipConfirmedRefreshNeeded()
    {
        eventScreenReference.RebuildAllCards();
    }

    #endregion

    #endregion
}
