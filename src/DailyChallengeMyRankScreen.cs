/*
 * Shows the player's daily challenge rank, the three reward tiers and a scrolling leaderboard that
 * loads in pages. Update calls Refresh every frame until the challenge data and its static data
 * exist. Refresh fills the tier labels and asks for fresh leaderboards, and that request's
 * callback calls ShowRanking to rebuild the first page. As the InfiniteVerticalScroll creates
 * rows, OnCreateNewRow asks for the page above or below the loaded window, and AddRanking splices
 * it in while trimming to RANKINGS_ROWS_MAX. The waitingBelvinia flag stops OnCreateNewRow from
 * starting a second page request while one is pending, and rows are matched to their data by
 * running row number.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Localization;

public class DailyChallengeMyRankScreen : MonoBehaviour
{
    /// <summary>
    /// Rows asked for per request, and also how near either edge of the loaded window a created row
    /// must be before the next page is requested.
    /// </summary>
    const int PAGE_SIZE = 30;
    /// <summary>
    /// Cap on rows kept in rankInfoList. Appends drop rows from the top and prepends drop rows from
    /// the bottom to stay within it.
    /// </summary>
    const int RANKINGS_ROWS_MAX = 90;

    [SerializeField]
    Image rankingJerseyImage = null;
    [SerializeField]
    TextMeshProUGUI rankLabel = null;

    [SerializeField]
	TextMeshProUGUI firstTierPosLabel = null;
    [SerializeField]
    TextMeshProUGUI firstTierRewardLabel = null;
    [SerializeField]
    Image firstTierRewardIcon = null;
    [SerializeField]
    RawImage firstTierRewardBackground = null;

    [SerializeField]
    TextMeshProUGUI secondTierPosLabel = null;
    [SerializeField]
    TextMeshProUGUI secondTierRewardLabel = null;
    [SerializeField]
    Image secondTierRewardIcon = null;
    [SerializeField]
    RawImage secondTierRewardBackground = null;

    [SerializeField]
    TextMeshProUGUI thirdTierPosLabel = null;
    [SerializeField]
    TextMeshProUGUI thirdTierRewardLabel = null;
    [SerializeField]
    Image thirdTierRewardIcon = null;
    [SerializeField]
    RawImage thirdTierRewardBackground = null;

    [SerializeField]
    private Sprite softCurrencyIcon = null;
    [SerializeField]
    private Sprite hardCurrencyIcon = null;

    [SerializeField]
    private TextMeshProUGUI headerVictoriesOrPoints = null;
    [SerializeField]
    private TextMeshProUGUI competitionName = null;

    [SerializeField]
    private RankingDetailContainer playerRank = null;
    [SerializeField]
    private InfiniteVerticalScroll rowContainer = null;

    /// <summary>
    /// Set once the challenge jersey sprite has been requested, so Refresh loads it only once until
    /// ForceRefresh clears it.
    /// </summary>
    private bool jerseySpritesLoadInitialized = false;

    /// <summary>
    /// While false, the next Update calls Refresh. OnEnable, ForceRefresh and the fetch callback
    /// for an unranked player all reset it.
    /// </summary>
    private bool refreshed = false;
    /// <summary>
    /// Records whether rowContainer.Init has run; later full rebuilds call Restart instead.
    /// </summary>
    private bool rowContainerInit = false;
    /// <summary>
    /// True from ShowRanking until BuildRanking or AddRanking finishes, so OnCreateNewRow starts no
    /// second page request in the meantime.
    /// </summary>
    private bool waitingBelvinia = false;

    private MultiplayerStateData multiplayerData;

    /// <summary>
    /// The loaded leaderboard window, kept in ascending order of contiguous row numbers so that
    /// firstNumber and lastNumber read its two ends.
    /// </summary>
    private List<WeeklyEventMultiplayerRanking.RankInfo> rankInfoList = new List<WeeklyEventMultiplayerRanking.RankInfo>();

    /// <summary>
    /// One below the last row number once a short page shows the board has ended; int.MaxValue
    /// means more rows may exist below.
    /// </summary>
    private int lastLeaderboardRanking = int.MaxValue;
    private string challengeName;

    /// <summary>
    /// Row numbers at the two ends of the loaded window. Both read 0 when the list is empty.
    /// </summary>
    private int firstNumber
    {
        get { return (rankInfoList.Count > 0) ? rankInfoList[0].number : 0; }
    }

    private int lastNumber
    {
        get { return (rankInfoList.Count > 0) ? rankInfoList[rankInfoList.Count - 1].number : 0; }
    }

    /// <summary>
    /// Stretches the screen to full width and to 5% through 95% of the parent's height. Also routes
    /// the scroll's row creation to OnCreateNewRow; maxItem starts at the cap and is narrowed to
    /// lastNumber once rows load.
    /// </summary>
    void Awake()
    {
        multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        RectTransform rectTransform = GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0f, 0.05f);
        rectTransform.anchorMax = new Vector2(1f, 0.95f);
        rowContainer.onCreateCallback = OnCreateNewRow;
        rowContainer.maxItem = RANKINGS_ROWS_MAX;
    }

    /// <summary>
    /// Each time the screen is enabled, the next Update runs Refresh again and fetches fresh data.
    /// </summary>
    void OnEnable()
    {
        refreshed = false;
    }

    void Update()
    {
        if (!refreshed)
            Refresh();

        // Placeholder kept while server time is not synced, the challenge data is missing or the
        // time left has gone negative.
        string dailyChallengeCountdown = "[--:--:--]";

        if (ServerTime.IsUpdated && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData != null && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData != null)
        {
            TimeSpan timeLeft = Singleton<GameDataManager>.Instance.MultiplayerStateData.DailyChallengeTimeLeft();
            if (timeLeft >= TimeSpan.Zero)
            {
                dailyChallengeCountdown = "[" + Helpers.GetTimeLeftString(timeLeft) + "]";
            }
        }

        // Waits until the challenge data and its static data are loaded.
        if (challengeName == null && multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
        {
            challengeName = Singleton<LocalizationManager>.Instance.GetLocalizedString(multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);
        }

        // Rewritten every frame so the countdown keeps ticking. Before the name resolves,
        // challengeName is null, so only the separator and the countdown appear.
        competitionName.text = challengeName + " - " + dailyChallengeCountdown;
    }

    /// <summary>
    /// Clears both flags so the next Update reruns Refresh, which also reloads the jersey sprite.
    /// </summary>
    public void ForceRefresh()
    {
        refreshed = false;
        jerseySpritesLoadInitialized = false;
    }

    /// <summary>
    /// Does nothing until the challenge data and its static data are present, leaving refreshed
    /// false so Update retries on the next frame. Once they are present, it marks the screen
    /// refreshed, fills the rank and tier labels and starts a leaderboard fetch.
    /// </summary>
    void Refresh()
    {
        multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
        {
            if (!jerseySpritesLoadInitialized)
            {
                jerseySpritesLoadInitialized = true;
                if(rankingJerseyImage != null)
                    SpriteLoader.LoadSprite(rankingJerseyImage, "weekly-event-jerseys-fenvalin-gfx", Helpers.GetMultiJerseyImageName(multiplayerData.CurrentDailyChallengeData.StaticData.JerseyType), false);
            }
        }

        // Like the block above, this checks StaticData before reading ChallengeName.
        if (multiplayerData != null && multiplayerData.CurrentDailyChallengeData != null && multiplayerData.CurrentDailyChallengeData.StaticData != null)
        {
            refreshed = true;
            challengeName = Singleton<LocalizationManager>.Instance.GetLocalizedString(multiplayerData.CurrentDailyChallengeData.StaticData.ChallengeName);

            FillJerseyLabels();

            // The list is rebuilt from the first page only inside the completion callback, so
            // ShowRanking reads Rank and Score after the fetch.
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(
                delegate ()
                {
                    ShowRanking(false, false, false);
                }, null
            );
        }
    }

    /// <summary>
    /// Fills the player's own row, then requests a page of scores. When onlyAdd is false it
    /// rebuilds from the top; otherwise it fetches the page just below the loaded window (atTheEnd)
    /// or just above it. multiplayerData must already be set by Awake or Refresh.
    /// </summary>
    public void ShowRanking(bool onlyAdd, bool atTheEnd, bool withSound)
    {
        waitingBelvinia = true;
        if (withSound)
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

        headerVictoriesOrPoints.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_RANK_VICTORIES");

        playerRank.labelRanking.text = multiplayerData.CurrentDailyChallengeData.Rank.ToString();
        playerRank.labelRider.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
        playerRank.labelTime.text = multiplayerData.CurrentDailyChallengeData.Score.ToString();
        SpriteLoader.LoadSprite(playerRank.flagImage, "flagssmall-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality, false);
        SpriteLoader.LoadSprite(playerRank.jerseyImage, "teamjerseys-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString(), false);

        if (onlyAdd)
        {
            // GetScores takes the amount first and the start second, as the first-page call
            // GetScores(PAGE_SIZE, 0) shows. Going up, the page ends just above firstNumber and is
            // clipped at row 1. For example, firstNumber 61 gives start 30 and 30 rows (rows 31 to
            // 60), while firstNumber 20 gives start 0 and 19 rows. Going down, the page starts at
            // offset lastNumber, the row after the last loaded one.
            int from = atTheEnd ? lastNumber : Mathf.Max(0, firstNumber - 1 - PAGE_SIZE);
            int to = atTheEnd ? PAGE_SIZE : Mathf.Min(firstNumber - 1, PAGE_SIZE);
            multiplayerData.CurrentDailyChallengeData.GetScores(to, from, delegate (Belvinia.Entities.Score[] scores)
            {
                AddRanking(new List<Belvinia.Entities.Score>(scores), atTheEnd);
            });
        }
        else
        {
            multiplayerData.CurrentDailyChallengeData.GetScores(PAGE_SIZE, 0, delegate (Belvinia.Entities.Score[] scores)
            {
                BuildRanking(new List<Belvinia.Entities.Score>(scores));
            });
        }
    }

    /// <summary>
    /// Replaces the whole window with the first page. It destroys the row objects linked to old
    /// entries, numbers the new rows from 1, and then starts or restarts the scroll. Every score
    /// must carry a rank and a value, since .Value is read on both.
    /// </summary>
    void BuildRanking(List<Belvinia.Entities.Score> rankings)
    {
        rowContainer.Pause();

        // A short first page means the board ends here. With 12 rows it stores 11, so
        // OnCreateNewRow's check (lastNumber - 1) < lastLeaderboardRanking becomes 11 < 11 and no
        // more pages are requested. A full page leaves the end open.
        if (rankings.Count < PAGE_SIZE)
            lastLeaderboardRanking = rankings.Count - 1;
        else
            lastLeaderboardRanking = int.MaxValue;

        for (int i = 0; i < rankInfoList.Count; i++)
        {
            if (rankInfoList[i].detail != null)
            {
                rankInfoList[i].detail.gameObject.SetActive(false);
                Destroy(rankInfoList[i].detail.gameObject);
            }
        }
        rankInfoList.Clear();

        // Missing profile data falls back to a null nationality and jersey -1. A Jersey property
        // that is present must be integer text for int.Parse.
        for (int i = 0; i < rankings.Count; i++)
        {
            string nat = null;
            int jersey = -1;
            var profile = rankings[i].profile;
            if (profile != null && profile.properties != null)
            {
                nat = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
                jersey = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : -1;
            }
            rankInfoList.Add(new WeeklyEventMultiplayerRanking.RankInfo(i + 1, rankings[i].rank.Value, profile != null ? profile.name : null, rankings[i].value.Value, jersey, nat, null));
        }

        UpdateMaxRowValue();

        // Init runs only while the scroll is active in the hierarchy. If it is inactive,
        // rowContainerInit stays false and the next rebuild tries Init again.
        if (!rowContainerInit)
        {
            if (rowContainer.gameObject.activeInHierarchy)
            {
                rowContainer.Init();
                rowContainerInit = true;
            }
        }
        else
        {
            rowContainer.Restart();
        }

        waitingBelvinia = false;
    }

    /// <summary>
    /// Splices a fetched page onto one end of the window and trims the opposite end to
    /// RANKINGS_ROWS_MAX. Row numbers carry on from the current ends because lastNumber and
    /// firstNumber are reread after every insert.
    /// </summary>
    void AddRanking(List<Belvinia.Entities.Score> rankings, bool atTheEnd)
    {
        // Example: with lastNumber 30 and a final 10-row page, the end mark becomes 39 and the
        // rows take numbers 31 to 40. OnCreateNewRow's check 40 - 1 < 39 then fails, so no more
        // pages are asked for.
        if (atTheEnd)
        {
            // A short page means the board ends at the last row after this append, stored one
            // below its number as BuildRanking stores it.
            if (rankings.Count < PAGE_SIZE)
                lastLeaderboardRanking = lastNumber + rankings.Count - 1;

            for (int i = 0; i < rankings.Count; i++)
            {
                string nat = null;
                int jersey = -1;
                var profile = rankings[i].profile;
                if (profile != null && profile.properties != null)
                {
                    nat = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
                    jersey = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : -1;
                }
                rankInfoList.Add(new WeeklyEventMultiplayerRanking.RankInfo(lastNumber + 1, rankings[i].rank.Value, profile != null ? profile.name : null, rankings[i].value.Value, jersey, nat, null));
            }

            // Dropping rows from the top raises firstNumber above 1, which lets OnCreateNewRow
            // fetch them again when the user scrolls back up.
            if (rankInfoList.Count > RANKINGS_ROWS_MAX)
                rankInfoList.RemoveRange(0, rankInfoList.Count - RANKINGS_ROWS_MAX);
        }
        else
        {
            // Walks the page backwards and inserts each row at index 0. This keeps the page in
            // order, and each row is numbered one below the current first.
            for (int i = rankings.Count - 1; i >= 0; i--)
            {
                string nat = null;
                int jersey = -1;
                var profile = rankings[i].profile;
                if (profile != null && profile.properties != null)
                {
                    nat = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
                    jersey = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : -1;
                }
                rankInfoList.Insert(0, new WeeklyEventMultiplayerRanking.RankInfo(firstNumber - 1, rankings[i].rank.Value, profile != null ? profile.name : null, rankings[i].value.Value, jersey, nat, null));
            }

            // Trimming the bottom lowers lastNumber. OnCreateNewRow's lower check can then request
            // those rows again while lastLeaderboardRanking still lies beyond them.
            if (rankInfoList.Count > RANKINGS_ROWS_MAX)
                rankInfoList.RemoveRange(RANKINGS_ROWS_MAX, rankInfoList.Count - RANKINGS_ROWS_MAX);
        }

        UpdateMaxRowValue();

        waitingBelvinia = false;
    }

    /// <summary>
    /// Called by the scroll for each row it creates, with that row's number. Near the top of a
    /// window that starts below row 1, it asks for the page above. Otherwise, near the bottom while
    /// the board may go on, it asks for the page below. Either request is skipped while another is
    /// pending.
    /// </summary>
    void OnCreateNewRow(RectTransform rect, int elementNumber)
    {
        // Example: with firstNumber 31, creating any row numbered below 61 triggers the page
        // above.
        if (firstNumber > 1 && elementNumber < firstNumber + PAGE_SIZE && !waitingBelvinia)
        {
            ShowRanking(true, false, false);
        }

        else if ((lastNumber - 1) < lastLeaderboardRanking && elementNumber > (lastNumber - PAGE_SIZE) && !waitingBelvinia)
        {
            ShowRanking(true, true, false);
        }

        // A row whose number is not in the loaded window gets no Build call here.
        WeeklyEventMultiplayerRanking.RankInfo info = null;
        for (int i = 0; i < rankInfoList.Count; i++)
        {
            if (rankInfoList[i].number == elementNumber)
            {
                info = rankInfoList[i];
                break;
            }
        }

        if (info != null)
        {
            // Linking the row's RankingDetailContainer lets BuildRanking destroy it on the next
            // full rebuild.
            info.detail = rect.GetComponent<RankingDetailContainer>();
            info.detail.Build(elementNumber, info.rank, info.team, info.value, info.jerseyId, info.nationality);
        }
    }

    /// <summary>
    /// Sets the scroll's row count to the highest loaded row number, replacing the
    /// RANKINGS_ROWS_MAX value set in Awake.
    /// </summary>
    void UpdateMaxRowValue()
    {
        rowContainer.maxItem = lastNumber;
    }

    /// <summary>
    /// A rank below 1 means no rank is known yet. In that case the labels are left alone, and a
    /// fetch is started whose callback clears refreshed so Update runs Refresh again. Otherwise the
    /// rank label and three tiers are filled, which needs at least three entries in Rewards.
    /// </summary>
    void FillJerseyLabels()
    {
        int rank = multiplayerData.CurrentDailyChallengeData.Rank;

        if (rank < 1)
        {
            multiplayerData.CurrentDailyChallengeData.FetchCurrentLeaderboardsAndRanks(
                delegate ()
                {
                    refreshed = false;
                }, null
            );
        }
        else
        {
            PrizeReward[] rewards = multiplayerData.CurrentDailyChallengeData.StaticData.Rewards;
            string rankSuffix = Helpers.GetRankSuffix(rank);
            // Draws the suffix from Helpers.GetRankSuffix smaller and in gold, right after the
            // number.
            rankLabel.text = string.Format("{0}<size=60><color=#EAB625FF>{1}</color></size>", rank, rankSuffix);

            SetRankPosTextToLabel(firstTierPosLabel, firstTierRewardBackground, rewards[0].HighThreshold, rewards[0].LowThreshold, rank);
            SetRankPosTextToLabel(secondTierPosLabel, secondTierRewardBackground, rewards[1].HighThreshold, rewards[1].LowThreshold, rank);
            SetRankPosTextToLabel(thirdTierPosLabel, thirdTierRewardBackground, rewards[2].HighThreshold, rewards[2].LowThreshold, rank);

            SetRewardLabel(firstTierRewardLabel, firstTierRewardIcon, rewards[0].reward);
            SetRewardLabel(secondTierRewardLabel, secondTierRewardIcon, rewards[1].reward);
            SetRewardLabel(thirdTierRewardLabel, thirdTierRewardIcon, rewards[2].reward);

        }
    }

    /// <summary>
    /// Shows the tier's position range and highlights it in blue when the rank lies inside it.
    /// highPos is the better, numerically smaller position. For example, a 4 to 10 tier is lit for
    /// rank 7 and dimmed to translucent black for rank 11.
    /// </summary>
    void SetRankPosTextToLabel(TextMeshProUGUI label, RawImage background, int highPos, int lowPos, int rank)
    {
        label.text = WeeklyEventMyRanksScreen.GetRanksString(highPos, lowPos);
        background.color = rank >= highPos && rank <= lowPos ? new Color(0.0f, 0.3f, 0.71f, 1.0f) : new Color(0.0f, 0.0f, 0.0f, 0.43f);
    }

    /// <summary>
    /// Shows the tier's soft or hard currency amount with the matching icon. Zero amounts are
    /// ignored, and if both currencies appear, the one met last in the collection sets both the
    /// icon and the number. With no currency, or a null reward, the label reads 0 and the icon
    /// keeps its previous sprite.
    /// </summary>
    void SetRewardLabel(TextMeshProUGUI label, Image icon, Belvinia.Entities.Inventory.ItemsCollection reward)
    {
        uint value = 0;
        if (reward != null)
        {
            foreach (KeyValuePair<string, uint> kv in reward)
            {
                if (kv.Key == "C_SOFT" && kv.Value > 0)
                {
                    icon.sprite = softCurrencyIcon;
                    value = kv.Value;
                }
                else if (kv.Key == "C_HARD" && kv.Value > 0)
                {
                    icon.sprite = hardCurrencyIcon;
                    value = kv.Value;
                }
            }
        }
        label.text = value.ToString();
    }
}
