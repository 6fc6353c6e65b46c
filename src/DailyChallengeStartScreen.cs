/*
 * Fills the daily challenge start panel every frame from the multiplayer state: the countdown, the
 * three reward tiers with their soft and hard currency amounts, the challenge name and the
 * player's participation count. Until server time is synced, only a loading text appears. Once the
 * time left goes negative, the rewards screen event fires in place of the countdown update.
 */
using System;
using System.Collections.Generic;
using FenvaLin.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class DailyChallengeStartScreen : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI eventNameLabel = null;
    [SerializeField]
    private TextMeshProUGUI eventDescriptionLabel = null;
    [SerializeField]
    private TextMeshProUGUI timeLeftLabel = null;
    [SerializeField]
    private TextMeshProUGUI participationsLabel = null;
    
    [SerializeField]
    private List<TextMeshProUGUI> rewardsRanks = null;
    [SerializeField]
    private List<TextMeshProUGUI> rewardsQuantitySoft = null;
    [SerializeField]
    private List<TextMeshProUGUI> rewardsQuantityHard = null;

    [SerializeField]
    private UnityEvent changeToRewardsScreenDelegate;

    /// <summary>
    /// Cleared only in Start, so the name and participation count are written once per component
    /// lifetime and are not refreshed afterward.
    /// </summary>
    bool nameInitialized = false;
    /// <summary>
    /// ID of the challenge whose reward rows were last written, so the rows are rewritten only when
    /// the current challenge changes.
    /// </summary>
    string rewardsInitializedForEventId = "0";

    private void Start()
    {
        nameInitialized = false;
    }

    void Update()
    {
        MultiplayerStateData multiplayerStateData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        if (ServerTime.IsUpdated)
        {
            TimeSpan timeLeft = multiplayerStateData.DailyChallengeTimeLeft();
            if (timeLeft >= TimeSpan.Zero)
            {
                timeLeftLabel.text = Helpers.GetTimeLeftString(timeLeft);

                DailyChallengeStaticData currentDailyChallengeData = multiplayerStateData.GetCurrentDailyChallenge();
                // Needs at least three entries in Rewards, rewardsRanks, rewardsQuantitySoft and
                // rewardsQuantityHard.
                if (currentDailyChallengeData != null && !rewardsInitializedForEventId.Equals(currentDailyChallengeData.ChallengeID))
                {
                    rewardsRanks[0].text = WeeklyEventMyRanksScreen.GetRanksString(currentDailyChallengeData.Rewards[0].HighThreshold, currentDailyChallengeData.Rewards[0].LowThreshold);
                    rewardsRanks[1].text = WeeklyEventMyRanksScreen.GetRanksString(currentDailyChallengeData.Rewards[1].HighThreshold, currentDailyChallengeData.Rewards[1].LowThreshold);
                    rewardsRanks[2].text = WeeklyEventMyRanksScreen.GetRanksString(currentDailyChallengeData.Rewards[2].HighThreshold, currentDailyChallengeData.Rewards[2].LowThreshold);

                    for (int i = 0; i < 3; ++i)
                    {
                        int soft = (int)MultiEventData.GetMyJerseyCurrencyReward(currentDailyChallengeData.Rewards[i].reward, "C_SOFT");
                        int hard = (int)MultiEventData.GetMyJerseyCurrencyReward(currentDailyChallengeData.Rewards[i].reward, "C_HARD");
                        rewardsQuantitySoft[i].text = soft.ToString();
                        rewardsQuantityHard[i].text = hard.ToString();
                    }

                    rewardsInitializedForEventId = currentDailyChallengeData.ChallengeID;
                }
            }
            else if (changeToRewardsScreenDelegate != null)
            {
                // Fires on every frame while the time left stays negative, not just once.
                changeToRewardsScreenDelegate.Invoke();
            }

            if (!nameInitialized && multiplayerStateData.CurrentDailyChallengeData != null)
            {
                nameInitialized = true;
                eventNameLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(multiplayerStateData.CurrentDailyChallengeData.StaticData.ChallengeName);
                participationsLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_YOUR_PARTICIPATION") + ": " + multiplayerStateData.CurrentDailyChallengeData.Participations + "/" + multiplayerStateData.CurrentDailyChallengeData.StaticData.MaxParticipations;
            }

        }
        else
        {
            // Replaces the countdown while server time is not yet synced.
            timeLeftLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LOADING");
        }
        

        
    }

    public void Setup()
    {

    }

}
