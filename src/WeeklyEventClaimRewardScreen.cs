/*
 * Shows the player's final ranks and rewards in the three weekly event jersey rankings for one
 * tournament type, and unlocks the claim button once they are known. OnEnable resets the screen to
 * a loading state. Update then loads the jersey artwork once, waits out any retry delay and
 * fetches the leaderboard ranks. Depending on FromStartScreen, it fetches them directly or after
 * first fetching the leaderboards from static data. RefreshScreen fills each ranking's rank,
 * currency reward and cyclist reward from the fetched data, and Setup must choose the tournament
 * type before the fetch runs, since every lookup is keyed by it.
 */
using FenvaLin;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class WeeklyEventClaimRewardScreen : MonoBehaviour
{
    MultiplayerStateData multiplayerData;
    public TMPro.TextMeshProUGUI GreenJerseyRank;
    public TMPro.TextMeshProUGUI GreenJerseyReward;
    public Image GreenRewardIcon;
    public TMPro.TextMeshProUGUI GreenJerseyCyclistRewardLabel;
    public Image GreenRewardCyclistIcon;
    public Image SprintRankingRewardJerseyImage;

    public TMPro.TextMeshProUGUI YellowJerseyRank;
    public TMPro.TextMeshProUGUI YellowJerseyReward;
    public Image YellowRewardIcon;
    public TMPro.TextMeshProUGUI YellowJerseyCyclistRewardLabel;
    public Image YellowRewardCyclistIcon;
    public Image TimeRankingRewardJerseyImage;

    public TMPro.TextMeshProUGUI PolkaJerseyRank;
    public TMPro.TextMeshProUGUI PolkaJerseyReward;
    public Image PolkaRewardIcon;
    public TMPro.TextMeshProUGUI PolkaJerseyCyclistRewardLabel;
    public Image PolkaRewardCyclistIcon;
    public Image MountainRankingRewardJerseyImage;
    /// <summary>
    /// Set once the jersey sprites are requested and never cleared, so they load only on the first
    /// enable where the event data is ready.
    /// </summary>
    bool jerseySpritesLoadInitialized;

    public TMPro.TextMeshProUGUI TotalRewardLabel, ClaimButtonText;

    public Sprite softCurrencyIcon, hardCurrencyIcon;

    public Sprite timeRankingCyclistIcon, sprintRankingCyclistIcon, mountainRankingCyclistIcon;

    /// <summary>
    /// Invoked instead of showing rewards when any of the three ranks is 0.
    /// </summary>
    [SerializeField]
    private UnityEvent claimRewardsDeledate;

    /// <summary>
    /// Keeps Update polling until a fetch is started; a failed fetch sets it again.
    /// </summary>
    bool toRefresh;
    /// <summary>
    /// Cleared by OnEnable, so a caller must set it after enabling and before the fetch starts for
    /// it to take effect.
    /// </summary>
    public bool FromStartScreen;
    /// <summary>
    /// Delay before the next fetch attempt; 0 on enable and 3 seconds after a failure.
    /// </summary>
    float refreshTimeLeft;

    TournamentType tournamentType;

    private void OnEnable()
    {
        multiplayerData = GameDataManager.Instance.MultiplayerStateData;

        refreshTimeLeft = 0f;

        toRefresh = true;
        FromStartScreen = false;

        ClaimButtonText.text = LocalizationManager.Instance.GetLocalizedString("ID_LOADING");
        // The claim button stays locked until RefreshScreen has rewards to show.
        ClaimButtonText.transform.parent.GetComponent<Button>().interactable = false;
    }

    private void Update()
    {
        if (toRefresh)
        {
            if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(tournamentType) && multiplayerData.MultiEventsData[tournamentType] != null && multiplayerData.MultiEventsData[tournamentType].StaticData != null && !jerseySpritesLoadInitialized)
            {
                jerseySpritesLoadInitialized = true;
                // The sprite atlas depends on the competition type. Each image field is optional,
                // and a null one skips its sprite.
                string icon = multiplayerData.MultiEventsData[tournamentType].StaticData.Type == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION ? "weekly-event-jerseys-fenvalin-gfx" : "weekly-event-jerseys-lv-gfx";
                if (TimeRankingRewardJerseyImage != null)
                    SpriteLoader.LoadSprite(TimeRankingRewardJerseyImage, icon, "yellowRanks");
                if (MountainRankingRewardJerseyImage != null)
                    SpriteLoader.LoadSprite(MountainRankingRewardJerseyImage, icon, "polkaRanks");
                if (SprintRankingRewardJerseyImage != null)
                    SpriteLoader.LoadSprite(SprintRankingRewardJerseyImage, icon, "greenRanks");
            }
            // Counts down and clamps at zero, so the equality test below can fire.
            refreshTimeLeft -= Time.deltaTime;
            if (refreshTimeLeft < 0) refreshTimeLeft = 0f;
            if (refreshTimeLeft == 0f && multiplayerData.MultiEventsData.ContainsKey(tournamentType) && multiplayerData.MultiEventsData[tournamentType] != null)
            {
                // Cleared before the request, so only one fetch is started per refresh cycle.
                toRefresh = false;
                if (FromStartScreen)
                {
                    // From the start screen only the ranks are fetched. Otherwise the leaderboards
                    // from static data come first and the ranks after, both ending in
                    // RefreshScreen.
                    multiplayerData.MultiEventsData[tournamentType].FetchCurrentLeaderboardsRanks(RefreshScreen);
                }
                else
                {
                    multiplayerData.MultiEventsData[tournamentType].FetchLeaderboardsFromStaticData(() =>
                    {
                        multiplayerData.MultiEventsData[tournamentType].FetchCurrentLeaderboardsRanks(RefreshScreen);
                    }, (ex) =>
                    {
                        // On failure, schedules a retry 3 seconds later through the countdown
                        // above.
                        refreshTimeLeft = 3f;
                        toRefresh = true;
                    });
                }
            }
        }
    }

    /// <summary>
    /// Must be called before Update's first fetch, since every event lookup uses this key.
    /// </summary>
    public void Setup(TournamentType type)
    {
        this.tournamentType = type;
    }

    void RefreshScreen()
    {
        // Checks the event data again because this runs as a fetch callback.
        if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(tournamentType) && multiplayerData.MultiEventsData[tournamentType] != null)
        {
            int yellowJerseyRank = multiplayerData.MultiEventsData[tournamentType].YellowRank;
            uint yellowJerseyCurrencyReward = multiplayerData.MultiEventsData[tournamentType].GetMyYellowJerseyCurrencyReward("C_SOFT");
            uint yellowJerseyCyclistReward = multiplayerData.MultiEventsData[tournamentType].GetMyYellowJerseyChancesReward();
           
            int greenJerseyRank = multiplayerData.MultiEventsData[tournamentType].GreenRank;
            uint greenJerseyCurrencyReward = multiplayerData.MultiEventsData[tournamentType].GetMyGreenJerseyCurrencyReward("C_SOFT");
            uint greenJerseyCyclistReward = multiplayerData.MultiEventsData[tournamentType].GetMyGreenJerseyChancesReward();

            int polkaJerseyRank = multiplayerData.MultiEventsData[tournamentType].PolkaRank;
            uint polkaJerseyCurrencyReward = multiplayerData.MultiEventsData[tournamentType].GetMyPolkaJerseyCurrencyReward("C_SOFT");
            uint polkaJerseyCyclistReward = multiplayerData.MultiEventsData[tournamentType].GetMyPolkaJerseyChancesReward();

            // A rank of 0 on any ranking skips the reward view and hands off to
            // claimRewardsDeledate, and the claim button stays locked.
            if (yellowJerseyRank == 0 || greenJerseyRank == 0 || polkaJerseyRank == 0)
            {
                if (claimRewardsDeledate != null)
                {
                    claimRewardsDeledate.Invoke();
                }
                return;
            }

            /*** NORMAL TOOURNAMENT: Hard and Soft cyclist currency rewards ***/
            if (yellowJerseyCyclistReward > 0)
            {
                // A cyclist reward row is shown only when its count is above 0. Otherwise it is
                // hidden and reset to 0, keeping the same icon.
                YellowJerseyCyclistRewardLabel.transform.parent.gameObject.SetActive(true);
                YellowRewardCyclistIcon.transform.parent.gameObject.SetActive(true);

                YellowJerseyCyclistRewardLabel.text = yellowJerseyCyclistReward.ToString();
                YellowRewardCyclistIcon.sprite = timeRankingCyclistIcon;
            }
            else
            {
                YellowJerseyCyclistRewardLabel.transform.parent.gameObject.SetActive(false);
                YellowRewardCyclistIcon.transform.parent.gameObject.SetActive(false);
                YellowJerseyCyclistRewardLabel.text = $"{0}";
                YellowRewardCyclistIcon.sprite = timeRankingCyclistIcon;
            }

            if (greenJerseyCyclistReward > 0)
            {
                GreenJerseyCyclistRewardLabel.transform.parent.gameObject.SetActive(true);
                GreenRewardCyclistIcon.transform.parent.gameObject.SetActive(true);

                GreenJerseyCyclistRewardLabel.text = greenJerseyCyclistReward.ToString();
                GreenRewardCyclistIcon.sprite = sprintRankingCyclistIcon;
            }
            else
            {
                GreenJerseyCyclistRewardLabel.transform.parent.gameObject.SetActive(false);
                GreenRewardCyclistIcon.transform.parent.gameObject.SetActive(false);
                GreenJerseyCyclistRewardLabel.text = $"{0}";
                GreenRewardCyclistIcon.sprite = sprintRankingCyclistIcon;
            }

            if (polkaJerseyCyclistReward > 0)
            {
                PolkaJerseyCyclistRewardLabel.transform.parent.gameObject.SetActive(true);
                PolkaRewardCyclistIcon.transform.parent.gameObject.SetActive(true);

                PolkaJerseyCyclistRewardLabel.text = polkaJerseyCyclistReward.ToString();
                PolkaRewardCyclistIcon.sprite = mountainRankingCyclistIcon;
            }
            else
            {
                PolkaJerseyCyclistRewardLabel.transform.parent.gameObject.SetActive(false);
                PolkaRewardCyclistIcon.transform.parent.gameObject.SetActive(false);
                PolkaJerseyCyclistRewardLabel.text = $"{0}";
                PolkaRewardCyclistIcon.sprite = mountainRankingCyclistIcon;
            }

            /*** NORMAL TOOURNAMENT:  Previous rewards are Soft currency ***/
            if (yellowJerseyCurrencyReward > 0)
            {
                // Soft currency is tried first. If it is 0, the hard amount is read instead, and
                // if both are 0 the row shows 0 with the soft icon.
                SetJerseyLabels(YellowJerseyRank, YellowJerseyReward, YellowRewardIcon, yellowJerseyRank, yellowJerseyCurrencyReward, true);
            }
            else
            {
                /*** NORMAL TOOURNAMENT:  Previous rewards are Hard currency ***/
                yellowJerseyCurrencyReward = multiplayerData.MultiEventsData[tournamentType].GetMyYellowJerseyCurrencyReward("C_HARD");
                if (yellowJerseyCurrencyReward > 0)
                {
                    SetJerseyLabels(YellowJerseyRank, YellowJerseyReward, YellowRewardIcon, yellowJerseyRank, yellowJerseyCurrencyReward, false);
                }
                else SetJerseyLabels(YellowJerseyRank, YellowJerseyReward, YellowRewardIcon, yellowJerseyRank, yellowJerseyCurrencyReward, true);
            }

            /*** NORMAL TOOURNAMENT: Previous rewards are Soft currency ***/
            if (greenJerseyCurrencyReward > 0) SetJerseyLabels(GreenJerseyRank, GreenJerseyReward, GreenRewardIcon, greenJerseyRank, greenJerseyCurrencyReward, true);
            else
            {
                /*** NORMAL TOOURNAMENT:  Previous rewards are Hard currency ***/
                greenJerseyCurrencyReward = multiplayerData.MultiEventsData[tournamentType].GetMyGreenJerseyCurrencyReward("C_HARD");
                if (greenJerseyCurrencyReward > 0)
                {
                    SetJerseyLabels(GreenJerseyRank, GreenJerseyReward, GreenRewardIcon, greenJerseyRank, greenJerseyCurrencyReward, false);
                }
                else SetJerseyLabels(GreenJerseyRank, GreenJerseyReward, GreenRewardIcon, greenJerseyRank, greenJerseyCurrencyReward, true);
            }

            /*** NORMAL TOOURNAMENT: Previous rewards are Soft currency ***/
            if (polkaJerseyCurrencyReward > 0) SetJerseyLabels(PolkaJerseyRank, PolkaJerseyReward, PolkaRewardIcon, polkaJerseyRank, polkaJerseyCurrencyReward, true);
            else
            {
                /*** NORMAL TOOURNAMENT:  Previous rewards are Hard currency ***/
                polkaJerseyCurrencyReward = multiplayerData.MultiEventsData[tournamentType].GetMyPolkaJerseyCurrencyReward("C_HARD");
                if (polkaJerseyCurrencyReward > 0)
                {
                    SetJerseyLabels(PolkaJerseyRank, PolkaJerseyReward, PolkaRewardIcon, polkaJerseyRank, polkaJerseyCurrencyReward, false);
                }
                else SetJerseyLabels(PolkaJerseyRank, PolkaJerseyReward, PolkaRewardIcon, polkaJerseyRank, polkaJerseyCurrencyReward, true);
            }

            // The label is the plain OK text when all three amounts are 0, and the claim text
            // otherwise.
            ClaimButtonText.transform.parent.GetComponent<Button>().interactable = true;
            ClaimButtonText.text = LocalizationManager.Instance.GetLocalizedString((yellowJerseyCurrencyReward + greenJerseyCurrencyReward + polkaJerseyCurrencyReward) == 0 ? "ID_LOGIN_OK_BTN" : "ID_CLAIM");

            // The total adds whichever amounts were shown, soft or hard. For example, soft 100 on
            // one ranking, hard 5 on another and 0 on the third shows 105.
            TotalRewardLabel.text = $"{yellowJerseyCurrencyReward + greenJerseyCurrencyReward + polkaJerseyCurrencyReward}";
        }
    }

    /// <summary>
    /// Writes the rank followed by its suffix in a smaller colored span, then the reward amount,
    /// then the soft or hard currency icon chosen by isSoft.
    /// </summary>
    void SetJerseyLabels(TMPro.TextMeshProUGUI rankLabel, TMPro.TextMeshProUGUI rewardLabel, Image rewardIcon, int rank, uint reward, bool isSoft)
    {
        string rankSuffix = Helpers.GetRankSuffix(rank);

        var rankString = "{0}<size=60><color=#EAB625FF>{1}</color></size>";

        rankLabel.text = string.Format(rankString, rank, rankSuffix);
        rewardLabel.text = reward.ToString();
        rewardIcon.sprite = isSoft ? softCurrencyIcon : hardCurrencyIcon;
    }
}
