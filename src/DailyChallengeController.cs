/*
 * Switches between the daily challenge start screen and its reward screen, and drives entering and
 * finishing the challenge. Start shows the reward screen only for an outdated challenge that still
 * has static data. GoToLVL2 starts the challenge if needed and fetches leaderboards and ranks
 * behind a waiting popup. It then calls the openLVL2 callback passed to Setup, with a waiting flag
 * blocking repeat calls meanwhile. ClaimEventReward claims the rewards and swaps back to the start
 * screen at once. When the reply arrives it clears and saves the challenge, refreshes the top UI,
 * and loads the main menu if no challenge is ongoing.
 */
using UnityEngine;
using System;

public class DailyChallengeController : MonoBehaviour
{
    #region ui-elements
    
    [SerializeField]
    private DailyChallengeStartScreen StartScreen_LVL1;

    [SerializeField]
    private DailyChallengeClaimRewardScreen ClaimRewards_LVL1;

    #endregion
    
    #region callbacks
    
    /// <summary>
    /// Both are stored by Setup and may be null; each is checked before it is called.
    /// </summary>
    private Action openLVL2Delegate;
    private Action refreshTopUIDelegate;

    #endregion
    
    #region blockers
    
    /// <summary>
    /// Blocks repeat GoToLVL2 calls; it is cleared only in the fetch callback or on the outdated
    /// branch.
    /// </summary>
    private bool waiting;
    
    #endregion
    
    #region setup
    
    private void Start() {
        // For example, an outdated challenge whose StaticData is null still opens the start
        // screen.
        var showReward = GameDataManager.Instance.MultiplayerStateData.IsDailyChallengeOutdated() &&
                         GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData != null &&
                         GameDataManager.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData != null;

        ClaimRewards_LVL1.gameObject.SetActive(showReward);
        StartScreen_LVL1.gameObject.SetActive(!showReward);
    }
    
    public void Setup(Action openLVL2, Action refreshTopUI) {
        this.openLVL2Delegate = openLVL2;
        this.refreshTopUIDelegate = refreshTopUI;

        this.StartScreen_LVL1.Setup();
        this.ClaimRewards_LVL1.Setup();
    }
    
    #endregion
    
    #region goto-lvl2

    public void GoToLVL2() {
        if(waiting) {
            return;
		}
        waiting = true;

        var multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        // For an outdated challenge nothing happens, and waiting is cleared.
        if(!multiplayerData.IsDailyChallengeOutdated()) {
            SoundManager.Instance.PlaySound("MENU_SELECT");
            GameDataManager.Instance.CareerStateData.InitInside();

            // Starts a challenge when none exists or it hasn't started; the fetch below then reads
            // CurrentDailyChallengeData.
            if (multiplayerData.CurrentDailyChallengeData == null || !multiplayerData.CurrentDailyChallengeData.IsStarted) {
                multiplayerData.StartDailyChallenge();
            }
            Helpers.ShowWaitingPopup(true);
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(() => {
                // A negative score is replaced by submitting zero scores before the level opens.
                if (multiplayerData.CurrentDailyChallengeData.Score < 0) {
                    multiplayerData.CurrentDailyChallengeData.SubmitZeroScores();
                }

                Helpers.ShowWaitingPopup(false);
                waiting = false;

                if (openLVL2Delegate != null) {
                    openLVL2Delegate();
                }
            });
        } else {
            waiting = false;
        }

    }
    
    #endregion
    
    #region claim-rewards

    public void ClaimEventReward() {
        SoundManager.Instance.PlaySound("MENU_SELECT");
        GameDataManager.Instance.CareerStateData.InitInside();
        
        var multiplayerData = GameDataManager.Instance.MultiplayerStateData;
        
        Helpers.ShowWaitingPopup(true);
        // The reply handler runs the same steps whatever success holds.
        multiplayerData.ClaimDailyChallengeRewardsAndFinish((success) => {
            SoundManager.Instance.PlaySound("CLAIM_REWARD");
            
            // If a current challenge remains after this update, its leaderboards and ranks are
            // fetched before the callback runs; otherwise the callback runs at once.
            multiplayerData.UpdateDailyChallengeData();
            System.Action callback = () => {
                multiplayerData.CurrentDailyChallengeData = null;
                multiplayerData.Save();

                if(refreshTopUIDelegate != null)
                {
                    refreshTopUIDelegate();
                }

                Helpers.ShowWaitingPopup(false);

                if (!multiplayerData.DailyChallengeIsOngoing()) {
                    SceneRedirector.LoadScene("MainMenu","menu-scene");
                }
            };
            if (multiplayerData.CurrentDailyChallengeData != null) {
                multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(callback);
            } else {
                callback();
            }
        });

        // The screens swap and the challenge data updates right away, before the claim reply
        // arrives.
        ClaimRewards_LVL1.gameObject.SetActive(false);
        StartScreen_LVL1.gameObject.SetActive(true);

        multiplayerData.UpdateDailyChallengeData();
    }
    
    /// <summary>
    /// FromStartScreen is set after SetActive(true), because the reward screen's OnEnable resets it
    /// to false.
    /// </summary>
    public void ChangeToRewardScreen() {
        ClaimRewards_LVL1.gameObject.SetActive(true);
        StartScreen_LVL1.gameObject.SetActive(false);
        ClaimRewards_LVL1.FromStartScreen = true;

    }
    
    #endregion
}
