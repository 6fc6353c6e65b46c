/*
 * Shows the player's final rank and currency reward for a finished daily challenge, and enables
 * the claim button once that data has been fetched. Each time the object is enabled, it resets the
 * retry timer and shows a loading label on a disabled button. Update first starts a jersey sprite
 * load once. When the retry timer reaches zero it fetches leaderboard ranks, first fetching
 * leaderboards from static data unless FromStartScreen is set. A failed static-data fetch
 * schedules a retry three seconds later. RefreshScreen, the fetch callback, fills the labels, or
 * with rank zero invokes the serialized event instead.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;

public class DailyChallengeClaimRewardScreen : MonoBehaviour
{
    #region ui-components
    
    public TextMeshProUGUI Rank;
    public TextMeshProUGUI Reward;
    public Image Icon;
    public Image JerseyImage;

    /// <summary>
    /// Set when the jersey sprite load starts, so later frames don't start it again; nothing here
    /// clears it, so it stays set across re-enables.
    /// </summary>
    private bool jerseySpritesLoadInitialized = false;

    public TextMeshProUGUI TotalRewardLabel;
    public TextMeshProUGUI ClaimButtonText;
    
    public Sprite softCurrencyIcon;
    public Sprite hardCurrencyIcon;
    
    #endregion
    
    #region state
    
    /// <summary>
    /// Invoked instead of showing rewards when the fetched rank is 0.
    /// </summary>
    [SerializeField]
    private UnityEngine.Events.UnityEvent claimRewardsDeledate;
    
    /// <summary>
    /// True while Update should try to fetch; cleared when a fetch starts and set again only by the
    /// failure handler.
    /// </summary>
    private bool toRefresh;
    /// <summary>
    /// OnEnable resets this to false, so a caller must set it after SetActive(true) for it to take
    /// effect.
    /// </summary>
    public bool FromStartScreen;
    /// <summary>
    /// Seconds left before the next fetch attempt; 0 lets the next frame with challenge data start
    /// a fetch.
    /// </summary>
    private float refreshTimeLeft;
    private MultiplayerStateData multiplayerData;
    
    #endregion
    
    #region setup-callbacks

    private void OnEnable() {
        multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        refreshTimeLeft = 0;
        toRefresh = true;
        FromStartScreen = false;

        ClaimButtonText.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
        // The button stays non-interactable until RefreshScreen finds a nonzero rank.
        ClaimButtonText.transform.parent.GetComponent<Button>().interactable = false;
    }

    #endregion

    private void Update() {
        if (toRefresh) {
            // jersey-sprites-loader
            if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null && !jerseySpritesLoadInitialized) {
                jerseySpritesLoadInitialized = true;
                var dynamicSpriteAtlasName = "weekly-event-jerseys-fenvalin-gfx";
                if (JerseyImage != null) {
                    SpriteLoader.LoadSprite(JerseyImage, dynamicSpriteAtlasName, Helpers.GetMultiJerseyImageName(multiplayerData.CurrentDailyChallengeData.StaticData.JerseyType));
                }
            }
            // state
            refreshTimeLeft -= Time.deltaTime;
            // Clamped so the exact comparison with 0 below can match: a timer of 3 lowered by
            // 0.016 per frame ends slightly below zero, then becomes 0.
            if(refreshTimeLeft < 0){
                refreshTimeLeft = 0;
            }
            // toRefresh is cleared before the asynchronous fetch starts, so later frames don't
            // start a second fetch while it is pending.
            if(refreshTimeLeft == 0 && multiplayerData.CurrentDailyChallengeData != null) {
                toRefresh = false;

                // Coming from the start screen, only ranks are fetched; otherwise leaderboards
                // from static data are fetched first, then ranks.
                if (FromStartScreen) {
                    multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsRanks(RefreshScreen);
                } else {
                    multiplayerData.CurrentDailyChallengeData.FetchLeaderboardsFromStaticData(() => {
                            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsRanks(RefreshScreen);
                        },
                        ex => {
                             // Retry: the timer counts down 3 seconds in Update, then the fetch
                             // runs again.
                             refreshTimeLeft = 3;
                             toRefresh = true;
                         }
                     );
                }
            }
        }
    }

    public void Setup() {
    }

    private void RefreshScreen() {
        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null) {
            var myRank = multiplayerData.CurrentDailyChallengeData.Rank;
            var myRankReward = multiplayerData.CurrentDailyChallengeData.GetMyCurrencyReward("C_SOFT");
            
            // With no rank, the labels and the disabled loading button are left as they are and
            // the event is invoked.
            if (myRank == 0) {
                // no rank -> skip claim
                if (claimRewardsDeledate != null)
                {
                    claimRewardsDeledate.Invoke();
                }
                return;
            }

            // Soft currency takes priority; hard currency is read only when the soft reward is 0.
            // For example, soft 0 and hard 5 shows 5 with the hard icon.
            if (myRankReward > 0) {
                SetJerseyLabels(Rank, Reward, Icon, myRank, myRankReward, true);
            } else {
                myRankReward = multiplayerData.CurrentDailyChallengeData.GetMyCurrencyReward("C_HARD");
                SetJerseyLabels(Rank, Reward, Icon, myRank, myRankReward, false);
            }
            // If both rewards are 0, the button shows the OK text instead of the claim text, and
            // the total shows 0.
            ClaimButtonText.transform.parent.GetComponent<Button>().interactable = true;

            // claim-button
            ClaimButtonText.text = LocalizationManager.Instance.GetLocalizedString(myRankReward > 0 ? "ID_CLAIM" : "ID_LOGIN_OK_BTN");

            // total rewards
            TotalRewardLabel.text = myRankReward.ToString();
        }
    }

    /// <summary>
    /// Writes the rank followed by its suffix from Helpers.GetRankSuffix, smaller and in gold
    /// through TextMeshPro rich text, then the reward amount and the matching currency icon.
    /// </summary>
    private void SetJerseyLabels(TextMeshProUGUI rankLabel, TextMeshProUGUI rewardLabel, Image rewardIcon, int rank, uint reward, bool isSoft){
        var suffix = Helpers.GetRankSuffix(rank);
        var format = "{0}<size=60><color=#EAB625FF>{1}</color></size>";
        rankLabel.text = string.Format(format, rank, suffix);
        rewardLabel.text = reward.ToString();
        rewardIcon.sprite = isSoft ? softCurrencyIcon : hardCurrencyIcon;
    }
}
