/*
 * Drives a competition's objectives panel. setStateData stores the competition state and calls
 * updateState, which either shows the all-done view with performance stars, or draws the current
 * objectives, both star rows, the next-level rewards and a claim button. A claim passes
 * updateState as its callback, so the panel redraws itself afterwards, and a flag ignores clicks
 * until that happens. A separate tutorial path (TutorialModeFirst, then TutorialMode) draws three
 * built-in tutorial objectives and first-level rewards and grants XP, with afterClaim advancing
 * the tutorial. Each path ends with SetContinueButton, which reads the claim button's state, so it
 * has to run after that button is set.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using FenvaLin.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class ObjectivesController : MonoBehaviour
{
    public StagesScreen stagesScreen;
    public Button clainButton;
    /// <summary>
    /// Assigned only in setStateData and read by almost every other method, so setStateData must
    /// run before updateState, the tutorial methods or ContinueToNextCompetitionClicked.
    /// </summary>
    private CompetitionStateData currentCompetitionModel;

    public List<SingleObjectiveController> singleObjectiveList;
    public TextMeshProUGUI hardCurrency;
    public TextMeshProUGUI softCurrency;
    public TextMeshProUGUI xp;
    public TextMeshProUGUI title;
    public GameObject hardCurrencyContainer;
    public GameObject softCurrencyContainer;
    public GameObject xpContainer;
    public GameObject allDoneContainer;
    public GameObject standardContainer;
    /// <summary>
    /// Indexed with the same loop variable as starsPerformance in updateState, so it needs at least
    /// as many entries; Performance and CurrentStarToAchieve must not exceed the list lengths.
    /// </summary>
    public List<StarView> starsToAchieve;
    public List<StarView> starsPerformance;
    public TutorialMainScreenController ClaimTutorial;
    /// <summary>
    /// Set true when a claim starts and cleared by updateState (run as Claim's callback) or
    /// afterClaim; while true, claim clicks are ignored.
    /// </summary>
    private bool blockClaimOnTutorial = false;
    public GameObject ContinueToNextCompetitionButton;
    /// <summary>
    /// While true the continue button stays hidden.
    /// </summary>
    public bool TutorialEnabled;

    internal void setStateData(CompetitionStateData _currentCompetitionModel)
    {

        currentCompetitionModel = _currentCompetitionModel;
        clainButton.gameObject.SetActive(false);

        updateState();
    }
    public void LeaveCompetition()
    {
        CompetitionStateData.SkipToNextCompetition(3, null);
    }
    public void ContinueToNextCompetitionClicked()
    {
        ScreenManager.Instance.FocusOnCurrentCareerStep = true;
        // Compares the career step of the shown competition with the step of the season's current
        // competition, and picks the UI level to go to from whether they differ.
        var comp = GameDataManager.Instance.CareerStateData.FindCompetition(PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
        if (currentCompetitionModel.PageReference.CareerStepReference.StaticData.CareerStepId!= comp.PageReference.CareerStepReference.StaticData.CareerStepId)
        {
            ScreenManager.Instance.GoToUILevel(3, 1);
        }
        else
        {
            ScreenManager.Instance.GoToUILevel(3, 2);
        }
    }
    void LateUpdate()
    {   
        // Cleared right after Setup, so the popup opens once each time the flag is raised.
        if(PlayerProfile.Instance.ShowSeasonEndPopup==true)
        {
            ScreenManager.Instance.SeasonOverModal.Setup(); // Shows Season Over Popup
            PlayerProfile.Instance.ShowSeasonEndPopup=false;
        }
    }

    private void updateState()
    {
        title.text = currentCompetitionModel.StaticData.Name;
        // The all-done branch returns early, so objective rows, starsToAchieve and reward
        // containers are left as they were, and performance stars are only filled, never cleared.
        if (currentCompetitionModel.Objectives.AllDone)
        {
            allDoneContainer.SetActive(true);
            standardContainer.SetActive(false);
            for (int i = 0; i < currentCompetitionModel.Objectives.Performance; i++)
            {
                starsPerformance[i].fill();
            }
            // stars
            clainButton.gameObject.SetActive(false);
            ((FENVALINScreenManager)stagesScreen.screenManager).updateUI();
            SetContinueButton();
            return;
        }
        allDoneContainer.SetActive(false);
        standardContainer.SetActive(true);
        // Every row is hidden first so that leftover rows stay hidden; with four rows and two
        // objectives, rows 2 and 3 end up hidden.
        foreach (var item in singleObjectiveList)
        {
            item.gameObject.SetActive(false);
        }
        List<CompetitionObjectivesSingleData> currentObjectives = currentCompetitionModel.Objectives.GetCurrentObjectives();
        // Bounded by both counts, so objectives beyond the number of rows are not drawn.
        for (int i = 0; i < currentObjectives.Count && i < singleObjectiveList.Count; i++)
        {
            singleObjectiveList[i].gameObject.SetActive(true);
            singleObjectiveList[i].drawObjective(currentObjectives[i],currentCompetitionModel.StaticData.Type);
        }

        // All stars are cleared and then the first Performance and CurrentStarToAchieve stars are
        // filled; with Performance 2 and three stars, stars 0 and 1 are filled and star 2 is
        // empty.
        for (int i = 0; i < starsPerformance.Count; i++)
        {
            starsPerformance[i].unfill();
            starsToAchieve[i].unfill();
        }
        for( int i = 0; i < currentCompetitionModel.Objectives.Performance;i++)
        {
            starsPerformance[i].fill();
        }
        for (int i = 0; i < currentCompetitionModel.Objectives.CurrentStarToAchieve; i++)
        {
            starsToAchieve[i].fill();
        }
        // Each reward container stays hidden unless its next-level reward is above zero.
        hardCurrencyContainer.SetActive(false);
        softCurrencyContainer.SetActive(false);
        xpContainer.SetActive(false);

        if (currentCompetitionModel.Objectives.GetNextLevelRewardExperience() > 0)
        {
            xpContainer.SetActive(true);
            xp.text = currentCompetitionModel.Objectives.GetNextLevelRewardExperience().ToString();
        }
        if (currentCompetitionModel.Objectives.GetNextLevelRewardSoftCurrency() > 0)
        {
            softCurrencyContainer.SetActive(true);
            softCurrency.text = currentCompetitionModel.Objectives.GetNextLevelRewardSoftCurrency().ToString();
        }
        if (currentCompetitionModel.Objectives.GetNextLevelRewardHardCurrency() > 0)
        {
            hardCurrencyContainer.SetActive(true);
            hardCurrency.text = currentCompetitionModel.Objectives.GetNextLevelRewardHardCurrency().ToString();
        }
        // Reset on every redraw, including the one Claim triggers, which lets the player claim
        // again.
        blockClaimOnTutorial = false;
        if (currentCompetitionModel.Objectives.IsThereAnythingToClaim())
        {
            // Clearing listeners first keeps repeated redraws from stacking handlers, which would
            // run one claim per stacked handler on a single click.
            clainButton.onClick.RemoveAllListeners();
            clainButton.gameObject.SetActive(true);
            clainButton.onClick.AddListener(() =>
            {
                if (blockClaimOnTutorial)
                {
                    return;
                }
                SoundManager.Instance.PlaySound("CLAIM_REWARD");
                // The click re-checks whether anything can be claimed, because the state may have
                // changed since the listener was attached.
                if (currentCompetitionModel.Objectives.IsThereAnythingToClaim())
                {
                    // The flag is set before Claim so that clicks arriving before the callback are
                    // dropped; updateState then redraws and clears the flag.
                    blockClaimOnTutorial = true;
                    currentCompetitionModel.Objectives.Claim(updateState);
                }
                // The button hides at once on click; if more remains to claim, the redraw shows it
                // again.
                clainButton.gameObject.SetActive(false);
            });
        }
        else
        {
            clainButton.gameObject.SetActive(false);
        }
        var screen = ((FENVALINScreenManager)stagesScreen.screenManager);
        screen.updateUI();
        SetContinueButton();
    }

    private void SetContinueButton()
    {
        var comp = GameDataManager.Instance.CareerStateData.FindCompetition(PlayerProfile.Instance.GetSeasonCurrentCompetitionId());
        // Shown only when the tutorial is off, the claim button is hidden, and the shown
        // competition is not the season's current competition.
        ContinueToNextCompetitionButton.SetActive(!TutorialEnabled && !clainButton.gameObject.activeSelf && !(currentCompetitionModel.StaticData.CompetitionId==comp.StaticData.CompetitionId));
    }

    /// <summary>
    /// Reads the level-0 reward table for the soft and hard currency entries; a missing key leaves
    /// 0. The containers are shown by the competition's own next-level rewards, but their text
    /// comes from the level-0 table, and the XP text is a fixed value.
    /// </summary>
    internal void TutorialRewards()
    {
        uint softCurrency = 0;
        uint hardCurrency = 0;
        foreach (var item in 
            GameDataManager.Instance.LevelStaticData.RewardsForLevels[0])
        {
            if (item.Key == "C_SOFT")
            {
                softCurrency = item.Value;
            }
            if(item.Key == "C_HARD")
            {
                hardCurrency = item.Value;
            }
        }
        
        {
            if (currentCompetitionModel.Objectives.GetNextLevelRewardExperience() > 0)
            {
                xpContainer.SetActive(true);
                xp.text = "20";
            }
            if (currentCompetitionModel.Objectives.GetNextLevelRewardSoftCurrency() > 0)
            {
                softCurrencyContainer.SetActive(true);
                this.softCurrency.text = softCurrency.ToString();
            }
            if (currentCompetitionModel.Objectives.GetNextLevelRewardHardCurrency() > 0)
            {
                hardCurrencyContainer.SetActive(true);
                this.hardCurrency.text = hardCurrency.ToString();
            }
            // Fills only the first star in each row.
            for( int i =0;i < 1;i++)
            {
                starsPerformance[i].fill();
                starsToAchieve[i].fill();
            }
        }
    }

    /// <summary>
    /// Draws the three completed tutorial objectives and wires the claim button to the tutorial
    /// grant. Unlike updateState, the handler neither checks nor hides the button; TutorialClaim's
    /// own flag prevents a second grant.
    /// </summary>
    internal void TutorialMode()
    {
        List < CompetitionObjectivesSingleData > currentObjectives = getTutorialCompleteObjectives();
        for (int i = 0; i < currentObjectives.Count && i < singleObjectiveList.Count; i++)
        {
            singleObjectiveList[i].gameObject.SetActive(true);
            singleObjectiveList[i].drawObjective(currentObjectives[i] ,currentCompetitionModel.StaticData.Type);
        }

        
        {

            clainButton.onClick.RemoveAllListeners();
            clainButton.gameObject.SetActive(true);
            clainButton.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlaySound("CLAIM_REWARD");

                var screen = ((FENVALINScreenManager)stagesScreen.screenManager);

                // Runs before updateUI and openTutorialLevelUp, though the XP grant finishes only
                // when afterClaim is called back.
                TutorialClaim();
                
                screen.updateUI();
                screen.openTutorialLevelUp();
            });
            TutorialRewards();
        }

        SetContinueButton();
    }

    /// <summary>
    /// Draws the three tutorial objectives in their unstarted state, before the player has done any
    /// of them.
    /// </summary>
    internal void TutorialModeFirst()
    {
        List<CompetitionObjectivesSingleData> currentObjectives = getTutorialObjectives();
        for (int i = 0; i < currentObjectives.Count && i < singleObjectiveList.Count; i++)
        {
            singleObjectiveList[i].gameObject.SetActive(true);
            singleObjectiveList[i].drawObjective(currentObjectives[i], currentCompetitionModel.StaticData.Type);
        }


        {
            for (int i = 0; i < 0; i++)
            {
                starsPerformance[i].unfill();
                starsToAchieve[i].unfill();
            }
        }
        SetContinueButton();
    }

    /// <summary>
    /// Called back by GrantXP; it advances the claim tutorial if one is set and re-enables claims.
    /// </summary>
    internal void afterClaim()
    {
        if (ClaimTutorial != null)
        {

            ClaimTutorial.Next();
        }
        blockClaimOnTutorial = false;
    }

    internal void TutorialClaim()
    {
        if (blockClaimOnTutorial)
        {
            return;
        }
        blockClaimOnTutorial = true;
        // The XP granted is the first entry of the required-XP-per-level table.
        GameDataManager.Instance.PlayerStateData.GrantXP(GameDataManager.Instance.LevelStaticData.ExpRequiredForNextLevel[0], afterClaim);

    }

    /// <summary>
    /// Builds three objectives in order TUTORIAL_1 to TUTORIAL_3, which fill rows 0 to 2, each at 0
    /// of 1.
    /// </summary>
    private List<CompetitionObjectivesSingleData> getTutorialObjectives()
    {
        List<CompetitionObjectivesSingleData> list = new List<CompetitionObjectivesSingleData>();
        CompetitionObjectivesSingleData data = new CompetitionObjectivesSingleData();
        data.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1;
        data.CurrentValue = 0;
        data.TargetValue = 1;
        CompetitionObjectivesSingleData data2 = new CompetitionObjectivesSingleData();
        data2.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2;
        data2.CurrentValue = 0;
        data2.TargetValue = 1;
        CompetitionObjectivesSingleData data3 = new CompetitionObjectivesSingleData();
        data3.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3;
        data3.CurrentValue = 0;
        data3.TargetValue = 1;

        list.Add(data);
        list.Add(data2);
        list.Add(data3);
        return list;
    }
    /// <summary>
    /// Same three objectives as getTutorialObjectives but each at 1 of 1, so all show as complete.
    /// </summary>
    private List<CompetitionObjectivesSingleData> getTutorialCompleteObjectives()
    {
        List<CompetitionObjectivesSingleData> list = new List<CompetitionObjectivesSingleData>();
        CompetitionObjectivesSingleData data = new CompetitionObjectivesSingleData();
        data.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_1;
       
        data.CurrentValue = 1;
        data.TargetValue = 1;
        CompetitionObjectivesSingleData data2 = new CompetitionObjectivesSingleData();
        data2.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_2;
        data2.CurrentValue = 1;
        data2.TargetValue = 1;
        CompetitionObjectivesSingleData data3 = new CompetitionObjectivesSingleData();
        data3.Type = CareerObjectiveType.OBJECTIVE_TUTORIAL_3;
        data3.CurrentValue = 1;
        data3.TargetValue = 1;

        list.Add(data);
        list.Add(data2);
        list.Add(data3);
        return list;
    }


}
