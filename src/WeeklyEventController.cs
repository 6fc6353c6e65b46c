/*
 * Switches a weekly event's first-level view between a start screen and a claim-rewards screen,
 * and runs the two actions that leave it: entering the second level and claiming the finished
 * event's rewards. Setup stores the tournament type, the two callbacks and configures both
 * screens. Start then picks the visible screen from that stored type, and falls back to the enum's
 * default if Setup has not run. Both actions go through the shared MultiplayerStateData and show a
 * waiting popup until an asynchronous leaderboard fetch or claim calls back.
 */
using UnityEngine;
using TMPro;
using System;

public class WeeklyEventController : MonoBehaviour {

    [SerializeField] public WeeklyEventStartScreen StartScreen_LVL1;
    [SerializeField] public WeeklyEventClaimRewardScreen ClaimRewards_LVL1;

    public TournamentType TournamentType { get; private set; }

    Action<TournamentType> openLVL2Delegate;
    Action refreshTopUIDelegate;

    private void Start()
    {
        // The claim screen shows only when the event is outdated and its entry has static data.
        // The && short-circuit means the dictionary is indexed only for an outdated event.
        var autoSubmitLongTerm = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated(TournamentType) && Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiEventsData[TournamentType].StaticData != null;
        ClaimRewards_LVL1.gameObject.SetActive(autoSubmitLongTerm);
        StartScreen_LVL1.gameObject.SetActive(!autoSubmitLongTerm);
    }

    public void Setup(TournamentType type, Action<TournamentType> openLVL2, Action refreshTopUI)
    {
        TournamentType = type;
        openLVL2Delegate = openLVL2;
        refreshTopUIDelegate = refreshTopUI;
        StartScreen_LVL1.Setup(type);
        ClaimRewards_LVL1.Setup(type);
    }

    /// <summary>
    /// Blocks repeated GoToLVL2 calls while a fetch is pending. It is cleared only in the fetch
    /// callback or on the outdated branch.
    /// </summary>
    bool waiting = false;
    public void GoToLVL2()
    {
        if (waiting) return;
        waiting = true;
        MultiplayerStateData multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        // When the player's event is outdated, nothing happens here and the waiting flag is
        // cleared.
        if (!multiplayerData.IsPlayerEventOutdated(TournamentType))
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

            Singleton<GameDataManager>.Instance.CareerStateData.InitInside();

            // Starts the event when its entry is missing, null or not started, before the fetch
            // below reads that entry.
            if (!multiplayerData.MultiEventsData.ContainsKey(TournamentType) || multiplayerData.MultiEventsData[TournamentType] == null || !multiplayerData.MultiEventsData[TournamentType].IsStarted)
                multiplayerData.StartEvent(TournamentType);

            Helpers.ShowWaitingPopup(true);
            multiplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(() =>
            {
                // A negative score on any of the three boards leads to zero scores being submitted
                // before level 2 opens.
                if (multiplayerData.MultiEventsData[TournamentType].YellowScore < 0 ||
                    multiplayerData.MultiEventsData[TournamentType].GreenScore < 0 ||
                    multiplayerData.MultiEventsData[TournamentType].PolkaScore < 0)
                {
                    multiplayerData.MultiEventsData[TournamentType].SubmitZeroScores();
                }
                Helpers.ShowWaitingPopup(false);
                // The flag is cleared before the level-2 callback runs, so that callback may call
                // GoToLVL2 again.
                waiting = false;
                if (openLVL2Delegate != null) openLVL2Delegate(TournamentType);
            }, null);
        }
        else
            waiting = false;
    }

    public void ClaimEventReward()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

        Singleton<GameDataManager>.Instance.CareerStateData.InitInside();

        MultiplayerStateData multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        Helpers.ShowWaitingPopup(true);

        // The callback runs the same steps whatever success holds. The screen swap below does not
        // wait for it.
        multiplayerData.ClaimRewardsAndFinish(TournamentType, (success) =>
        {
            Singleton<SoundManager>.Instance.PlaySound("CLAIM_REWARD", false);
            multiplayerData.UpdatePlayerEventData(TournamentType);
            // Clears the event's entry and saves, refreshes the top UI, closes the popup and
            // submits chances. It returns to the main menu when the tournament is no longer
            // ongoing.
            Action onFetchScore = () =>
            {
                multiplayerData.MultiEventsData[TournamentType] = null;
                multiplayerData.Save();

                if (refreshTopUIDelegate != null) refreshTopUIDelegate();
                Helpers.ShowWaitingPopup(false);
                MultiEventData.SubmitCurrentChancesToLeaderboards();
                if (!multiplayerData.TournamentIsOngoing(TournamentType))
                {
                    SceneRedirector.LoadScene("MainMenu", "menu-scene");
                }
            };
            // When the entry is already null, no fetch is made and the cleanup runs at once.
            if (multiplayerData.MultiEventsData[TournamentType] != null)
            {
                multiplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(onFetchScore, null);
            }
            else
                onFetchScore();
        });

        // Runs straight after the claim request, before its callback.
        ClaimRewards_LVL1.gameObject.SetActive(false);
        StartScreen_LVL1.gameObject.SetActive(true);
        multiplayerData.UpdatePlayerEventData(TournamentType);
    }

    public void ChangeToRewardScreen()
    {
        ClaimRewards_LVL1.gameObject.SetActive(true);
        StartScreen_LVL1.gameObject.SetActive(false);
        // Marks that the reward screen was reached from the start screen rather than chosen in
        // Start.
        ClaimRewards_LVL1.FromStartScreen = true;
    }
}
