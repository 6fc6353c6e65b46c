/*
 * Shows a weekly event's three leaderboards (yellow, green and polka) with the player's own row on
 * top and other teams in an infinite vertical scroll, paged 30 rows per request. Update calls
 * Refresh until the event entry exists. Refresh loads the jersey button sprites once, fetches
 * leaderboards and ranks, then invokes currentShowRanking. Each Show*Ranking either rebuilds from
 * row 1 or, when the scroll's row callback asks, adds a page above or below the loaded window.
 * rankInfoList keeps at most 90 consecutively numbered rows, and waitingBelvinia holds back new
 * page requests while one is pending. A tab click only swaps currentShowRanking and the tab
 * states.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin;

public class WeeklyEventMultiplayerRanking : MonoBehaviour
{
    private enum EJersyType { YELLOW, GREEN, POLKA }

    public TournamentType TournamentType;

    public Image SprintRankingJerseyImage;
    public Image TimeRankingJerseyImage;
    public Image MountainRankingJerseyImage;

    bool jerseySpritesLoadInitialized = false;

    public RankingDetailContainer PlayerRank;

    public TextMeshProUGUI headerVictoriesOrPoints;
    public TextMeshProUGUI competitionName;

    MultiplayerStateData multiplayerData;
    public InfiniteVerticalScroll rowContainer;
    bool refreshed;
    bool rowContainerInit;
    /// <summary>
    /// Set true when a page request goes out and false when BuildRanking or AddRanking finishes.
    /// </summary>
    bool waitingBelvinia = false;

    /// <summary>
    /// Rows fetched per request. RANKINGS_ROWS_MAX caps the rows kept in rankInfoList and the
    /// scroll's initial maxItem.
    /// </summary>
    private const int PAGE_SIZE = 30;
    private const int RANKINGS_ROWS_MAX = 90;

    /// <summary>
    /// With the defaults, an invocation rebuilds from the top. Invoke(true) prepends a page and
    /// Invoke(true, true) appends one.
    /// </summary>
    private delegate void ShowRanking(bool onlyAdd = false, bool atTheEnd = false, bool withSound = false);
    private ShowRanking currentShowRanking;

    /// <summary>
    /// number is the 1-based position in the scroll, rank is the leaderboard's own rank, and detail
    /// is bound when the scroll creates the row.
    /// </summary>
    [System.Serializable]
    public class RankInfo
    {
        public int number;
        public int rank;
        public string team = string.Empty;
        public int value;
        public int jerseyId = -1;
        public string nationality;
        public RankingDetailContainer detail;

        public RankInfo(int newNumber, int newRank, string newTeam, int newValue, int newJerseyId, string newNationality, RankingDetailContainer newDetail)
        {
            number = newNumber;
            rank = newRank;
            team = newTeam;
            value = newValue;
            detail = newDetail;
            jerseyId = newJerseyId;
            nationality = newNationality;
        }
    }

    public List<RankInfo> rankInfoList = new List<RankInfo>();
    public List<TeamButtonsTabs> teamButtonList = new List<TeamButtonsTabs>();

    /// <summary>
    /// Both return 0 while the list is empty.
    /// </summary>
    int FirstNumber { get { return rankInfoList.Count > 0 ? rankInfoList[0].number : 0; } }
    int LastNumber { get { return rankInfoList.Count > 0 ? rankInfoList[rankInfoList.Count - 1].number : 0; } }
    /// <summary>
    /// Set to one below the last row's number once a short page shows the end of the leaderboard.
    /// int.MaxValue means the end is not known yet.
    /// </summary>
    private int lastLeaderboardRanking = int.MaxValue;

    private void Awake()
    {
        RectTransform rt = GetComponent<RectTransform>();
        rt.anchorMin = new Vector2(0, 0.05f);
        rt.anchorMax = new Vector2(1, 0.98f);
        // Registers the row callback and caps the scroll before any data arrives. Yellow is the
        // default board.
        if (rowContainer == null) rowContainer = GetComponentInChildren<InfiniteVerticalScroll>();
        rowContainer.onCreateCallback = new InfiniteScroll.OnCreateItem(OnCreateNewRow);
        rowContainer.maxItem = RANKINGS_ROWS_MAX;
        currentShowRanking = new ShowRanking(ShowYellowRanking);
    }

    void OnEnable()
    {
        for (int i = 0; i < teamButtonList.Count; i++)
        {
            // Copies the loop index so each listener keeps its own tab id rather than sharing i.
            int id = i;
            teamButtonList[i].button.onClick.RemoveAllListeners();
            teamButtonList[i].button.onClick.AddListener(() =>
            {
                Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
                for (int j = 0; j < teamButtonList.Count; j++)
                {
                    teamButtonList[j].Disable();
                }
                teamButtonList[id].Enable();
                // Tab 0 is yellow, tab 1 is green and any other index is polka.
                if (id == 0) currentShowRanking = new ShowRanking(ShowYellowRanking);
                else if (id == 1) currentShowRanking = new ShowRanking(ShowGreenRanking);
                else currentShowRanking = new ShowRanking(ShowPolkaRanking);
            });
        }

        refreshed = false;
    }

    void Update()
    {
        if (!refreshed)
            Refresh();
    }

    public void ForceRefresh()
    {
        refreshed = false;
        // Also lets the jersey sprites load again on the next Refresh.
        jerseySpritesLoadInitialized = false;
    }

    void Refresh()
    {
        multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;

        // Sprites load only once static data is present, since the collection depends on its
        // competition type.
        if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(TournamentType) && multiplayerData.MultiEventsData[TournamentType] != null && multiplayerData.MultiEventsData[TournamentType].StaticData != null && !jerseySpritesLoadInitialized)
        {
            jerseySpritesLoadInitialized = true;
            // Events with Tour de France rules use the "fenvalin" button sprites, and all other types use the
            // "lv" ones.
            string jerseyCollection = multiplayerData.MultiEventsData[TournamentType].StaticData.Type == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION ? "rankings-buttons-fenvalin" : "rankings-buttons-lv";

            if(TimeRankingJerseyImage != null)
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(TimeRankingJerseyImage, jerseyCollection, "time", false);
            if (MountainRankingJerseyImage != null)
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(MountainRankingJerseyImage, jerseyCollection, "mountain", false);
            if (SprintRankingJerseyImage != null)
                FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(SprintRankingJerseyImage, jerseyCollection, "sprint", false);
        }

        if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(TournamentType) && multiplayerData.MultiEventsData[TournamentType] != null && currentShowRanking != null)
        {
            // refreshed is set even without static data, in which case the competition name keeps
            // its old text.
            refreshed = true;
            if (multiplayerData.MultiEventsData[TournamentType].StaticData != null)
            {
                competitionName.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(multiplayerData.MultiEventsData[TournamentType].StaticData.EventName);
            }
            multiplayerData.MultiEventsData[TournamentType].FetchCurrentLeaderboardsAndRanks(() =>
            {
                // Invoked with defaults, this rebuilds the current board from row 1.
                currentShowRanking.Invoke();
            }, null);
        }
    }

    public void ShowYellowRanking() { ShowYellowRanking(false, false,false); }

    public void ShowYellowRanking(bool onlyAdd, bool atTheEnd,bool withSound)
    {
        // Records this board as current so page requests from the scroll fetch the same board.
        currentShowRanking = new ShowRanking(ShowYellowRanking);

        if (withSound)
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

        headerVictoriesOrPoints.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANK_VICTORIES");
        PlayerRank.labelRanking.text = multiplayerData.MultiEventsData[TournamentType].YellowRank.ToString();
        PlayerRank.labelRider.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
        PlayerRank.labelTime.text = multiplayerData.MultiEventsData[TournamentType].YellowScore.ToString();
        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(PlayerRank.flagImage, "flagssmall-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality, false);
        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(PlayerRank.jerseyImage, "teamjerseys-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString(), false);

        waitingBelvinia = true;
        if (onlyAdd)
        {
            // The start offset is zero-based: offset 0 is row number 1. Prepending with
            // FirstNumber 61 gives start 30 and count 30, which is rows 31 to 60. FirstNumber 20
            // gives start 0 and count 19. Appending with LastNumber 90 gives start 90, which is
            // rows 91 onward.
            int start = atTheEnd ? LastNumber : Mathf.Max(0, FirstNumber - 1 - PAGE_SIZE);
            int count = atTheEnd ? PAGE_SIZE : Mathf.Min(FirstNumber - 1, PAGE_SIZE);
            multiplayerData.MultiEventsData[TournamentType].GetYellowScores(count, start, (scores) =>
            {
                AddRanking(new List<Belvinia.Entities.Score>(scores), atTheEnd);
            });
        }
        else
        {
            multiplayerData.MultiEventsData[TournamentType].GetYellowScores(PAGE_SIZE, 0, (scores) =>
            {
                BuildRanking(new List<Belvinia.Entities.Score>(scores));
            });
        }
    }

    public void ShowGreenRanking() { ShowGreenRanking(false, false, false); }

    public void ShowGreenRanking(bool onlyAdd, bool atTheEnd, bool withSound)
    {
        currentShowRanking = new ShowRanking(ShowGreenRanking);

        if (withSound)
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

        headerVictoriesOrPoints.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
        PlayerRank.labelRanking.text = multiplayerData.MultiEventsData[TournamentType].GreenRank.ToString();
        PlayerRank.labelRider.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
        PlayerRank.labelTime.text = multiplayerData.MultiEventsData[TournamentType].GreenScore.ToString();
        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(PlayerRank.flagImage, "flagssmall-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality, false);
        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(PlayerRank.jerseyImage, "teamjerseys-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString(), false);

        waitingBelvinia = true;
        if (onlyAdd)
        {
            int start = atTheEnd ? LastNumber : Mathf.Max(0, FirstNumber - 1 - PAGE_SIZE);
            int count = atTheEnd ? PAGE_SIZE : Mathf.Min(FirstNumber - 1, PAGE_SIZE);
            multiplayerData.MultiEventsData[TournamentType].GetGreenScores(count, start, (scores) =>
            {
                AddRanking(new List<Belvinia.Entities.Score>(scores), atTheEnd);
            });
        }
        else
        {
            multiplayerData.MultiEventsData[TournamentType].GetGreenScores(PAGE_SIZE, 0, (scores) =>
            {
                BuildRanking(new List<Belvinia.Entities.Score>(scores));
            });
        }
    }

    public void ShowPolkaRanking() { ShowPolkaRanking(false, false, false); }

    public void ShowPolkaRanking(bool onlyAdd, bool atTheEnd, bool withSound)
    {
        currentShowRanking = new ShowRanking(ShowPolkaRanking);

        if (withSound)
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);

        headerVictoriesOrPoints.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
        PlayerRank.labelRanking.text = multiplayerData.MultiEventsData[TournamentType].PolkaRank.ToString();
        PlayerRank.labelRider.text = Singleton<FenvaLin.Player.PlayerProfile>.Instance.UniqueTeamName;
        PlayerRank.labelTime.text = multiplayerData.MultiEventsData[TournamentType].PolkaScore.ToString();
        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(PlayerRank.flagImage, "flagssmall-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality, false);
        FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(PlayerRank.jerseyImage, "teamjerseys-gfx", Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.ToString(), false);

        waitingBelvinia = true;
        if (onlyAdd)
        {
            int start = atTheEnd ? LastNumber : Mathf.Max(0, FirstNumber - 1 - PAGE_SIZE);
            int count = atTheEnd ? PAGE_SIZE : Mathf.Min(FirstNumber - 1, PAGE_SIZE);
            multiplayerData.MultiEventsData[TournamentType].GetPolkaScores(count, start, (scores) =>
            {
                AddRanking(new List<Belvinia.Entities.Score>(scores), atTheEnd);
            });
        }
        else
        {
            multiplayerData.MultiEventsData[TournamentType].GetPolkaScores(PAGE_SIZE, 0, (scores) =>
            {
                BuildRanking(new List<Belvinia.Entities.Score>(scores));
            });
        }
    }

    /// <summary>
    /// Replaces every row with a fresh page numbered from 1. Pausing the scroll keeps it from
    /// creating rows while the list changes.
    /// </summary>
    private void BuildRanking(List<Belvinia.Entities.Score> rankings)
    {
        rowContainer.Pause();

        // A short page marks the end. For example, 12 results store 11, and since LastNumber 12
        // minus 1 is not below 11, no append is requested. A full page leaves the end unknown.
        if (rankings.Count < PAGE_SIZE)
            lastLeaderboardRanking = rankings.Count - 1;
        else
            lastLeaderboardRanking = int.MaxValue;

        for (int i = 0; i < rankInfoList.Count; i++)
        {
            if (rankInfoList[i].detail != null)
            {
                // Row objects bound to old entries are deactivated and destroyed before the list
                // is cleared.
                rankInfoList[i].detail.gameObject.SetActive(false);
                Destroy(rankInfoList[i].detail.gameObject);
            }
        }

        rankInfoList.Clear();
        for (int i = 0; i < rankings.Count; i++)
        {
            string team = null;
            int jerseyId = -1;
            Belvinia.Entities.Profile profile = rankings[i].profile;
            if (profile != null && profile.properties != null)
            {
                team = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
                // Missing Nationality or Jersey keys leave null and -1.
                jerseyId = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : -1;
            }
            // By argument order, the profile name becomes RankInfo.team and the Nationality value
            // becomes nationality.
            rankInfoList.Add(new RankInfo(i + 1, (int)rankings[i].rank.Value, profile != null ? profile.name : null, (int)rankings[i].value.Value, jerseyId, team, null));
        }

        UpdateMaxRowValue();

        // The scroll is initialised only while active in the hierarchy, otherwise on a later
        // build. After that it is restarted.
        if (!rowContainerInit)
        {
            if (rowContainer.gameObject.activeInHierarchy)
            {
                rowContainer.Init();
                rowContainerInit = true;
            }
        }
        else
            rowContainer.Restart();

        waitingBelvinia = false;
    }

    private void AddRanking(List<Belvinia.Entities.Score> rankings, bool atTheEnd)
    {
        if (atTheEnd)
        {
            // A short page marks the end, stored one below the last number as BuildRanking stores
            // it: for example, LastNumber 90 plus 12 rows gives 101.
            if (rankings.Count < PAGE_SIZE)
                lastLeaderboardRanking = LastNumber + rankings.Count - 1;

            for (int i = 0; i < rankings.Count; i++)
            {
                string team = null;
                int jerseyId = -1;
                Belvinia.Entities.Profile profile = rankings[i].profile;
                if (profile != null && profile.properties != null)
                {
                    team = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
                    jerseyId = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : -1;
                }
                // LastNumber is re-read after each Add, so appended rows after 90 are numbered 91,
                // 92 and so on.
                rankInfoList.Add(new RankInfo(LastNumber + 1, (int)rankings[i].rank.Value, profile != null ? profile.name : null, (int)rankings[i].value.Value, jerseyId, team, null));
            }
            // Keeps the newest 90 rows: 90 plus 30 drops the first 30, so FirstNumber becomes 31.
            if (rankInfoList.Count > RANKINGS_ROWS_MAX) rankInfoList.RemoveRange(0, rankInfoList.Count - RANKINGS_ROWS_MAX);
        }
        else
        {
            // Walks backwards so each insert at index 0 takes one below the row just inserted.
            // With FirstNumber 61 and 30 scores, the last score gets 60 and the first gets 31.
            for (int i = rankings.Count - 1; i >= 0; i--)
            {
                string team = null;
                int jerseyId = -1;
                Belvinia.Entities.Profile profile = rankings[i].profile;
                if (profile != null && profile.properties != null)
                {
                    team = profile.properties.ContainsKey("Nationality") ? profile.properties["Nationality"].ToString() : null;
                    jerseyId = profile.properties.ContainsKey("Jersey") ? int.Parse(profile.properties["Jersey"].ToString()) : -1;
                }
                rankInfoList.Insert(0, new RankInfo(FirstNumber - 1, (int)rankings[i].rank.Value, profile != null ? profile.name : null, (int)rankings[i].value.Value, jerseyId, team, null));
            }
            // Drops rows beyond 90 from the bottom. lastLeaderboardRanking is left as it was.
            if (rankInfoList.Count > RANKINGS_ROWS_MAX) rankInfoList.RemoveRange(RANKINGS_ROWS_MAX, rankInfoList.Count - RANKINGS_ROWS_MAX);
        }
        // The scroll's maxItem follows LastNumber after every change.
        UpdateMaxRowValue();
        waitingBelvinia = false;
    }

    private void OnCreateNewRow(RectTransform rect, int elementNumber)
    {
        // A prepend is requested when rows above the window exist and the created row is within a
        // page of FirstNumber, e.g. FirstNumber 31 and row 40. Otherwise an append is requested
        // when the end is unknown or not reached and the row lies past LastNumber minus a page,
        // e.g. LastNumber 90 and row 70.
        if (FirstNumber > 1 && elementNumber < FirstNumber + PAGE_SIZE && !waitingBelvinia)
        {
            currentShowRanking.Invoke(true);
        }
        else if (LastNumber - 1 < lastLeaderboardRanking && elementNumber > LastNumber - PAGE_SIZE && !waitingBelvinia)
        {
            currentShowRanking.Invoke(true,true);
        }

        RankInfo rankinfo = null;
        // Rows are matched by their global number; a row outside the loaded window stays unbound
        // until a page containing it arrives.
        for (int i = 0; i < rankInfoList.Count; i++)
        {
            if (rankInfoList[i].number == elementNumber)
            {
                rankinfo = rankInfoList[i];
                break;
            }
        }
        // A found entry binds to this row object, which then displays the global number with its
        // data.
        if (rankinfo != null)
        {
            rankinfo.detail = rect.GetComponent<RankingDetailContainer>();
            rankinfo.detail.Build(elementNumber, rankinfo.rank, rankinfo.team, rankinfo.value, rankinfo.jerseyId, rankinfo.nationality);
        }
    }

    private void UpdateMaxRowValue()
    {
        // The scroll cannot extend past the loaded rows, and has 0 items while the list is empty.
        rowContainer.maxItem = LastNumber;
    }
}
