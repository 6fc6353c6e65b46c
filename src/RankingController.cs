/*
 * Builds and refreshes a ranking table of riders or teams for one of five jersey categories,
 * filling pooled row objects from either the live race or stored competition data. Build wires the
 * filter buttons and the team toggle. applyFilter records the chosen category, shows a loader and
 * defers Reload by 0.1 s through Invoke. Reload picks the data source (multiplayer gameplay lists
 * or the selected career competition), orders it through RankingsHelpers and hands it to the Load*
 * method that matches the category and the data type. Each Load* method walks the ordered list and
 * calls FillRowWithData, which shares rankingList and built with Reload and creates rows on the
 * first pass and reuses them afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class RankingController : MonoBehaviour
{
	public TextMeshProUGUI LabelTitle;
	public GameObject DetailPrefab;
	public RectTransform DetailList;

	/// <summary>
	/// Buttons are expected in filter order time, mountain, sprint, additional, team, because
	/// applyFilter maps a button's position in this list to a JerseyType and Build loads icons into
	/// the first four.
	/// </summary>
	public List<TeamButtonsTabs> FiltersButtonList;
    /// <summary>
    /// Pool of row components in creation order; row i of every load reuses entry i, and rows past
    /// the current load's count stay hidden.
    /// </summary>
    List<RankingDetailContainer> rankingList;

	/// <summary>
	/// Set only at the end of Reload, so until the first deferred reload finishes, FillRowWithData
	/// always instantiates new rows and the guard in Build does not apply.
	/// </summary>
	public bool built = false;
    public TwoStatesButton TeamButton;
    public TextMeshProUGUI TimePointsLabel;

    /// <summary>
    /// Category last selected; the team toggle reloads with this value.
    /// </summary>
    JerseyType currentRankingType;

    bool flagsLoaded;

    public GameObject LoaderLoop;
    /// <summary>
    /// When true, the time category shows the current stage gate instead of the overall time
    /// ranking.
    /// </summary>
    bool showingGameplayRankings;
    /// <summary>
    /// When false, only rows of the player's team are shown; TeamButton flips it.
    /// </summary>
    bool shouldDisplayEverything = true;

	/// <summary>
	/// The title and the filter icon atlas come from the multiplayer event or daily challenge when
	/// a multiplayer game is running, otherwise from the selected career competition and its
	/// selected stage.
	/// </summary>
	internal void Build(bool showGameplayRankings = false)
	{
		if(built)
			return;

        showingGameplayRankings = showGameplayRankings;

		// Fetched even in multiplayer, because its CompetitionType is the default that the
		// multiplayer branch then overrides.
		var currentCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

        CompetitionType competitionConfig = currentCompetition.StaticData.Type;
        if(GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer){
            string eventTitle = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge ? Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData.StaticData.ChallengeName : Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.EventName;
            LabelTitle.text = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(eventTitle);

            // A daily challenge always uses TOUR_DE_FRANCE_RULES_COMPETITION rules; other
            // multiplayer events use their own type.
            competitionConfig = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge ? CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION : Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.Type;
        }else{
            LabelTitle.text = currentCompetition.GetSelectedEtapeData().StaticData.Name;
        }

        // Created only here, so applyFilter, Reload and FillRowWithData all need Build to have run
        // first.
        rankingList = new List<RankingDetailContainer>();
        // Icons are loaded only when the first button has an icon slot, and then indexes 0 to 3
        // are used, so the list needs at least four entries.
        if(FiltersButtonList[0].icoWhite != null){
            string filterAtlasName = competitionConfig == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "rankings-buttons-lv" : "rankings-buttons-fenvalin";

            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[0].icoWhite, filterAtlasName, "time", false);
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[1].icoWhite, filterAtlasName, "mountain", false);
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[2].icoWhite, filterAtlasName, "sprint", false);
            FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(FiltersButtonList[3].icoWhite, filterAtlasName, "additional", false);
        }

		for (int i = 0; i < FiltersButtonList.Count; i++)
		{
			// Copy of the loop variable: a C# for variable is shared by all iterations, so lambdas
			// capturing i would all see FiltersButtonList.Count when clicked.
			int catched = i;

            FiltersButtonList[i].Disable();

            FiltersButtonList[i].button.onClick.AddListener(() =>
			{
    			Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
				applyFilter(catched);
			});
		}
		// Selects the time category by default, which schedules the first Reload.
		applyFilter(0);

		TeamButton.button.onClick.AddListener(() =>
		{
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
            // Toggled before the reload so Reload passes the new value to every Load* method; the
            // button shows as enabled while the list is filtered to the player's team.
            shouldDisplayEverything = !shouldDisplayEverything;

            if(!shouldDisplayEverything)
                TeamButton.Enable();
            else
                TeamButton.Disable();
            
		    Reload(currentRankingType);
		});
	}

    /// <summary>
    /// Marks the clicked filter, hides current rows and shows the loader, then defers the rebuild.
    /// Indexes outside 0 to 4 fall back to the time category, but FiltersButtonList[catched] still
    /// needs catched to be in range.
    /// </summary>
    void applyFilter(int catched){
        for (int i = 0; i < FiltersButtonList.Count; i++)
            FiltersButtonList[i].Disable();

        var jerseyType = JerseyType.TIME_RANKING_JERSEY;
        switch (catched)
		{
		    case 0:
			jerseyType = JerseyType.TIME_RANKING_JERSEY;
			break;
		    case 1:
			jerseyType = JerseyType.MOUNTAIN_RANKING_JERSEY;
			break;
		    case 2:
			jerseyType = JerseyType.SPRINT_RANKING_JERSEY;
			break;
		    case 3:
			jerseyType = JerseyType.ADDITIONAL_RANKING_JERSEY;
			break;
		    case 4:
			jerseyType = JerseyType.TEAM_JERSEY;
			break;
		    default:
			jerseyType = JerseyType.TIME_RANKING_JERSEY;
			break;
		}

        currentRankingType = jerseyType;

        // Called by name after 0.1 s, so renaming preload breaks the deferred reload; the rows are
        // rebuilt on a later frame, after the loader below has been switched on.
        Invoke("preload", 0.1f);

        FiltersButtonList[catched].Enable();

        LoaderLoop.SetActive(true);

        for (int i = 0; i < rankingList.Count; i++)
            rankingList[i].gameObject.SetActive(false);
    }

    /// <summary>
    /// Parameterless target for Invoke, forwarding the category stored by applyFilter.
    /// </summary>
    void preload(){
        Reload(currentRankingType);
    }
    
    /// <summary>
    /// Chooses the data source, sets the value column label, fills rows through the matching Load*
    /// method, then records the category, sets built and hides the loader.
    /// </summary>
    public void Reload(JerseyType rankingType)
	{
        var currentCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        List<CyclistData> cyclists = new List<CyclistData>();  
        List<TeamData> teams = new List<TeamData>();  
        CompetitionType competitionConfig = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
    
        // In multiplayer the lists are copied from the live Cyclist and Team objects; otherwise
        // the competition's own lists are used directly.
        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
                cyclists.Add(GameplayController.Instance.Cyclists[i].Data);
            for (int i = 0; i < GameplayController.Instance.Teams.Count; i++)
                teams.Add(GameplayController.Instance.Teams[i].Data);

            competitionConfig = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge ? CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION : Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.Type;
        }
        else
        {
            cyclists = currentCompetition.TourCyclists;
            teams = currentCompetition.TourTeams;
            competitionConfig = currentCompetition.StaticData.Type;
        }

        // Every row is hidden first; Load* methods reactivate only the rows they fill, so a
        // shorter or filtered result leaves the rest hidden.
        for (int i = 0; i < rankingList.Count; i++)
            rankingList[i].gameObject.SetActive(false);

        string timePointsString = string.Empty;

		// Stage view during gameplay: before the finish the label reads distance and no rows are
		// loaded, so the table stays empty until GameplayController.Finished; after it, rows come
		// from the map's last gate.
		if (rankingType == JerseyType.TIME_RANKING_JERSEY && showingGameplayRankings && GameplayController.Instance != null)
		{
            timePointsString = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(GameplayController.Instance.Finished ? "ID_RANKINGS_TIME" : "ID_RANKINGS_DISTANCE");

            if(GameplayController.Instance.Finished)
                LoadStageRanking(GameplayController.Instance.Map.LastGateData, shouldDisplayEverything);
		}
        else if (rankingType == JerseyType.TIME_RANKING_JERSEY)
		{
            timePointsString = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString((GameplayController.Instance != null && !GameplayController.Instance.Finished ? "ID_RANKINGS_ESTIM_TIME" : "ID_RANKINGS_TIME"));

            // The in-game path ranks live Cyclist objects by their virtual values and reads
            // GameplayController.Instance.Teams, so it expects a gameplay controller to exist.
            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(Singleton<Controller>.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.TimeRanking, GameplayController.Instance.Teams);
                LoadTimeRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionConfig), shouldDisplayEverything);
            }
            else{
    			LoadTimeRanking(RankingsHelpers.OrderForJerseyRanking(cyclists, rankingType, competitionConfig), shouldDisplayEverything);
            }
		}
		else if (rankingType == JerseyType.SPRINT_RANKING_JERSEY)
		{
            timePointsString = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");

            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(Singleton<Controller>.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.SprintRanking, GameplayController.Instance.Teams);
                LoadSprintRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionConfig), shouldDisplayEverything);
            }
            else{
    			LoadSprintRanking(RankingsHelpers.OrderForJerseyRanking(cyclists, rankingType, competitionConfig), shouldDisplayEverything);
            }
		}
		else if (rankingType == JerseyType.MOUNTAIN_RANKING_JERSEY)
		{
            timePointsString = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");

            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(Singleton<Controller>.Instance.ShouldOptimizePerformance, Singleton<StatisticsHelper>.Instance.MountainRanking, GameplayController.Instance.Teams);
                LoadMountainRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionConfig), shouldDisplayEverything);
            }
            else{
    			LoadMountainRanking(RankingsHelpers.OrderForJerseyRanking(cyclists, rankingType, competitionConfig), shouldDisplayEverything);
            }
		}
		else if (rankingType == JerseyType.ADDITIONAL_RANKING_JERSEY)
		{
            // Under VUELTA_A_ESPANA_RULES_COMPETITION the additional category is a points ranking
            // built from the time-ranking statistics; under other rules it is a time ranking built
            // from the additional statistics.
            timePointsString = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(competitionConfig == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "ID_RANKINGS_POINTS" : (GameplayController.Instance != null && ! GameplayController.Instance.Finished ? "ID_RANKINGS_ESTIM_TIME" : "ID_RANKINGS_TIME"));

            if (RankingsHelpers.ShouldDisplayIngameRanking())
            {
                List<Cyclist> allCyclists = Helpers.GetAllCyclists(Singleton<Controller>.Instance.ShouldOptimizePerformance, competitionConfig == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? Singleton<StatisticsHelper>.Instance.TimeRanking : Singleton<StatisticsHelper>.Instance.AdditionalRanking, GameplayController.Instance.Teams);
                LoadAdditionalRanking(RankingsHelpers.OrderForJerseyRanking(allCyclists, rankingType, competitionConfig), shouldDisplayEverything, competitionConfig == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION);
            }
            else{
    			LoadAdditionalRanking(RankingsHelpers.OrderForJerseyRanking(cyclists, rankingType, competitionConfig), shouldDisplayEverything, competitionConfig == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION);
            }
		}
		else if (rankingType == JerseyType.TEAM_JERSEY)
		{
            timePointsString = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_TIME");
            // Multiplayer ranks live Team objects by virtual time; otherwise the TeamData list
            // gathered above is used.
            if(GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer){
    			LoadTeamRanking(RankingsHelpers.OrderForTeamRanking(GameplayController.Instance.Teams), shouldDisplayEverything);
            }
            else{
    			LoadTeamRanking(RankingsHelpers.OrderForTeamRanking(teams), shouldDisplayEverything);
            }
		}
        TimePointsLabel.text = timePointsString;

        // Stored again so that a direct call from outside also becomes the category the team
        // toggle reloads.
        currentRankingType = rankingType;
        built = true;

        LoaderLoop.SetActive(false);
	}

    /// <summary>
    /// Lists a gate's riders in gate order, with each gap measured against the first gate entry.
    /// When performance mode leaves the gate with fewer entries than riders, it first adds
    /// estimated entries for the inactive riders of each non-player team.
    /// </summary>
    public void LoadStageRanking(EtapeGateData gate, bool displayAll)
    {
        int index = 0;
        // Read before any estimated riders are inserted; an empty CyclistsTime throws here.
        float leaderTime = gate.CyclistsTime[0];

        var currentCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
        List<CyclistData> cyclists = new List<CyclistData>();  
        List<TeamData> teams = new List<TeamData>();  
        CompetitionType competitionConfig = CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;

        if (GameplayController.Instance != null && GameplayController.Instance.IsMultiplayer)
        {
            for (int i = 0; i < GameplayController.Instance.Cyclists.Count; i++)
                cyclists.Add(GameplayController.Instance.Cyclists[i].Data);
            for (int i = 0; i < GameplayController.Instance.Teams.Count; i++)
                teams.Add(GameplayController.Instance.Teams[i].Data);

            competitionConfig = Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge ? CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION : Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.StaticData.Type;
        }
        else
        {
            cyclists = currentCompetition.TourCyclists;
            teams = currentCompetition.TourTeams;
            competitionConfig = currentCompetition.StaticData.Type;
        }

        // The insertions change gate itself, and the count check stops further estimates once the
        // gate holds at least as many entries as the rider list.
        if (Singleton<Controller>.Instance.ShouldOptimizePerformance && gate.Ranking.Count < cyclists.Count && GameplayController.Instance!=null)
        {
            List<Team> gameplayTeams = GameplayController.Instance.Teams;
            foreach (Team team in gameplayTeams)
            {
                if (!team.Data.IsPlayerTeam)
                {
                    var indexes = FindCyclistsIndexInsideGate(team, gate);
                    // Estimates extrapolate from the team's first three gate positions: with times
                    // 100, 110 and 130, time1 = 130 + (130 - 100) = 160 and time2 = 130 + (130 -
                    // 110) = 150. indexes[2] must exist, so each such team needs its three listed
                    // riders in the gate.
                    float time1 = gate.CyclistsTime[indexes[2]] + (gate.CyclistsTime[indexes[2]] - gate.CyclistsTime[indexes[0]]);
                    float time2 = gate.CyclistsTime[indexes[2]] + (gate.CyclistsTime[indexes[2]] - gate.CyclistsTime[indexes[1]]);

                    AddFakeRiderInsideGate(team.InactiveCyclists[0].AssignedId, time1, gate);
                    AddFakeRiderInsideGate(team.InactiveCyclists[1].AssignedId, time2, gate);
                }
            }
        }

        if(GameplayController.Instance != null) {
            for (int i = 0; i < gate.Ranking.Count; i++)
            {
                    CyclistData cyclist = GameplayController.Instance.GetCyclistById(gate.Ranking[i], true).Data;

                    if (cyclist.TeamData.IsPlayerTeam || displayAll)
                    {
                        // Rank follows the gate position while index counts only shown rows: if
                        // the player's riders are 4th and 9th in a filtered view, they fill rows 0
                        // and 1 with ranks 4 and 9.
                        int rank = i + 1;
                        float time =  gate.CyclistsTime[i];
                        float gap = time - leaderTime;

                        FillRowWithData(index, rank, cyclist.StaticData.Name, cyclist.TeamData, cyclist.StaticData.Nationality, time, gap, displayAll);
                        index++;
                    }
            }
        }
    }

    /// <summary>
    /// Returns, in ascending order, the gate positions of the team's first three Cyclists entries,
    /// stopping at three; fewer are returned when some of them are not in the gate.
    /// </summary>
    List<int> FindCyclistsIndexInsideGate(Team team, EtapeGateData gate)
    {
        List<int> indexes = new List<int>();

        for (int i = 0; i < gate.Ranking.Count; i++)
            if(gate.Ranking[i] == team.Cyclists[0].AssignedId || gate.Ranking[i] == team.Cyclists[1].AssignedId || gate.Ranking[i] == team.Cyclists[2].AssignedId)
            {
                indexes.Add(i);
                if(indexes.Count == 3)
                    return indexes;
            }

        return indexes;
    }

    /// <summary>
    /// Inserts id and time before the first gate time greater than time, so an equal time goes
    /// after the existing entries; when no time is greater, both are appended. Ranking and
    /// CyclistsTime stay aligned by position.
    /// </summary>
    void AddFakeRiderInsideGate(int assignedId, float time, EtapeGateData gate)
    {
        for (int i = 0; i < gate.CyclistsTime.Count; i++)
        {
            float cyclistTime = gate.CyclistsTime[i];
            if(cyclistTime > time)
            {
                gate.Ranking.Insert(i, assignedId);
                gate.CyclistsTime.Insert(i, time);

                return;
            }
        }

        gate.Ranking.Add(assignedId);
        gate.CyclistsTime.Add(time);
    }

    /// <summary>
    /// Overall time table from live riders: gaps are measured against the first element's
    /// VirtualTotalTime, so the array must be non-empty and ordered with the leader first.
    /// </summary>
    public void LoadTimeRanking(Cyclist[] cyclists, bool displayAll)
	{
        int index = 0;
        float leaderTime = cyclists[0].VirtualTotalTime;

        for (int i = 0; i < cyclists.Length; i++)
        {
            if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
            {
                int rank = i + 1;
                float time = cyclists[i].VirtualTotalTime;
                float gap = time - leaderTime;

                FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, time, gap, displayAll);

                index++;
            }
        }
    }

    /// <summary>
    /// Same layout as the array overload, but reads the stored TotalTime of each CyclistData.
    /// </summary>
    public void LoadTimeRanking(List<CyclistData> cyclists, bool displayAll)
    {
        int index = 0;
        float leaderTime = cyclists[0].TotalTime;

        for (int i = 0; i < cyclists.Count; i++)
            if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
            {
                    int rank = i + 1;
                    float time = cyclists[i].TotalTime;
                    float gap = time - leaderTime;

                    FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, time, gap, displayAll);

                    index++;
            }
    }

    /// <summary>
    /// Points table: rows are filled with isPointsInsteadOfTime set, so the value and the gap
    /// (points minus the first rider's points) print as whole numbers.
    /// </summary>
    public void LoadSprintRanking(Cyclist[] cyclists, bool displayAll)
	{
        int index = 0;
        float leaderTime = cyclists[0].VirtualSprintPoints;

        for (int i = 0; i < cyclists.Length; i++)
            if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
            {
                int rank = i + 1;
                float time = cyclists[i].VirtualSprintPoints;
                float gap = (time - leaderTime);

                FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, time, gap, displayAll, true);

                index++;
            }
	}

    /// <summary>
    /// Stored-data version of the sprint table, reading SprintPoints.
    /// </summary>
    public void LoadSprintRanking(List<CyclistData> cyclists, bool displayAll)
    {
        int index = 0;
        float leaderTime = cyclists[0].SprintPoints;

        for (int i = 0; i < cyclists.Count; i++)
            if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
            {
                int rank = i + 1;
                float time = cyclists[i].SprintPoints;
                float gap = (time - leaderTime);

                FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, time, gap, displayAll, true);

                index++;

            }

    }

    /// <summary>
    /// Mountain points from the live riders' VirtualMountainPoints, laid out like the sprint table.
    /// </summary>
    public void LoadMountainRanking(Cyclist[] cyclists, bool displayAll)
	{
        int index = 0;
        float leaderTime = cyclists[0].VirtualMountainPoints;

        for (int i = 0; i < cyclists.Length; i++) {
            if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
            {
                    int rank = i + 1;
                    float time = cyclists[i].VirtualMountainPoints;
                    float gap = (time - leaderTime);

                    FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, time, gap, displayAll, true);

                    index++;
            }
        }
	}

    /// <summary>
    /// Stored-data version reading MountainPoints.
    /// </summary>
    public void LoadMountainRanking(List<CyclistData> cyclists, bool displayAll)
    {
        int index = 0;
        float leaderTime = cyclists[0].MountainPoints;

        for (int i = 0; i < cyclists.Count; i++)
            if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
            {
                int rank = i + 1;
                float time = cyclists[i].MountainPoints;
                float gap = (time - leaderTime);

                FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, time, gap, displayAll, true);

                index++;
            }
    }

    /// <summary>
    /// Unlike the other loaders, a null or empty array yields no rows instead of throwing. With
    /// isLaVuelta the integer combined points are shown as points; otherwise VirtualTotalTime is
    /// shown as a time.
    /// </summary>
    public void LoadAdditionalRanking(Cyclist[] cyclists, bool displayAll, bool isLaVuelta = false)
	{
        int index = 0;

        if(cyclists != null && cyclists.Length > 0)
        {
            if (isLaVuelta)
            {
                int leaderTime = cyclists[0].VirtualLaVueltaCombinedRankingPoints;
                for (int i = 0; i < cyclists.Length; i++)
                {
                    if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
                    {
                        int rank = i + 1;
                        // Integer values widen to float when passed to FillRowWithData.
                        int time = cyclists[i].VirtualLaVueltaCombinedRankingPoints;
                        int gap = time - leaderTime;

                        FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, time, gap, displayAll, true);

                        index++;
                    }
                }
            }
            else
            {
                float leaderTime = cyclists[0].VirtualTotalTime;
                for (int i = 0; i < cyclists.Length; i++)
                {
                    if (displayAll || cyclists[i].Data.TeamData.IsPlayerTeam)
                    {
                        int rank = i + 1;
                        float time = cyclists[i].VirtualTotalTime;
                        float gap = time - leaderTime;

                        FillRowWithData(index, rank, cyclists[i].Data.StaticData.Name, cyclists[i].Data.TeamData, cyclists[i].Data.StaticData.Nationality, time, gap, displayAll);

                        index++;
                    }
                }
            }
        }
	}

    /// <summary>
    /// Stored-data counterpart reading CombinedRankingPoints or TotalTime, with the same null and
    /// empty handling.
    /// </summary>
    public void LoadAdditionalRanking(List<CyclistData> cyclists, bool displayAll, bool isLaVuelta = false)
    {
        int index = 0;

        if (cyclists != null && cyclists.Count > 0)
        {
            if (isLaVuelta)
            {
                int leaderTime = cyclists[0].CombinedRankingPoints;
                for (int i = 0; i < cyclists.Count; i++)
                    if (displayAll || cyclists[i].TeamData.IsPlayerTeam)
                    {
                        int rank = i + 1;
                        int time = cyclists[i].CombinedRankingPoints;
                        int gap = time - leaderTime;

                        FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, time, gap, displayAll, true);

                        index++;
                    }
            }
            else
            {

                float leaderTime = cyclists[0].TotalTime;
                for (int i = 0; i < cyclists.Count; i++)
                    if (cyclists[i].TeamData.IsPlayerTeam || displayAll)
                    {
                        int rank = i + 1;
                        float time = cyclists[i].TotalTime;
                        float gap = time - leaderTime;

                        FillRowWithData(index, rank, cyclists[i].StaticData.Name, cyclists[i].TeamData, cyclists[i].StaticData.Nationality, time, gap, displayAll);

                        index++;
                    }
            }
        }
    }

	/// <summary>
	/// Team time table: the first team's TotalTime() is the reference, and each row calls
	/// TotalTime() once for its time and again for its gap.
	/// </summary>
	public void LoadTeamRanking(List<TeamData> teams, bool displayAll)
	{
        int index = 0;
        float leaderTime = teams[0].TotalTime();

        for (int i = 0; i < teams.Count; i++)
            if (teams[i].IsPlayerTeam || displayAll)
            {
                int rank = i + 1;
                float time = teams[i].TotalTime() ;
                float gap = teams[i].TotalTime() - leaderTime;

                // The team is passed as the row's TeamData, so team rows get the player-team
                // highlight and the jersey the same way rider rows do.
                FillRowWithData(index, rank, teams[i].Name, teams[i], teams[i].Nationality, time, gap, displayAll);

                index++;
            }
	}

    /// <summary>
    /// Live-team version using TotalVirtualTime(), used in multiplayer.
    /// </summary>
    public void LoadTeamRanking(List<Team> teams, bool displayAll)
    {
        int index = 0;
        float leaderTime = teams[0].TotalVirtualTime();

        for (int i = 0; i < teams.Count; i++)
            if (teams[i].Data.IsPlayerTeam || displayAll)
            {
                int rank = i + 1;
                float time = teams[i].TotalVirtualTime() ;
                float gap = teams[i].TotalVirtualTime() - leaderTime;

                FillRowWithData(index, rank, teams[i].Data.Name, teams[i].Data, teams[i].Data.Nationality, time, gap, displayAll);

                index++;
            }
    }

    /// <summary>
    /// On the first load, or when no row exists yet at index, this instantiates a row under
    /// DetailList. Otherwise it rebuilds the row created at index by an earlier load.
    /// </summary>
    void FillRowWithData(int index, int rank, string name, TeamData team, string nationality, float timeOrPoints, float gap, bool displayAll, bool isPointsInsteadOfTime = false, bool isDistanceInsteadOfPoints = false)
    {
        if (!built || index >= rankingList.Count)
        {
            var obj = Instantiate(DetailPrefab, new Vector2(), Quaternion.identity) as GameObject;
            // Passing false keeps the prefab's local layout under the list instead of preserving
            // its world position.
            obj.transform.SetParent(DetailList.transform, false);
            var script = obj.GetComponent<RankingDetailContainer>();

            script.Build(this, index, rank, name, team, nationality, timeOrPoints, gap, displayAll, isPointsInsteadOfTime, isDistanceInsteadOfPoints);

            rankingList.Add(script);
        }
        else
        {
            // Reactivated because Reload hid every row before loading.
            rankingList[index].Build(this, index, rank, name, team, nationality, timeOrPoints, gap, displayAll, isPointsInsteadOfTime, isDistanceInsteadOfPoints);
            rankingList[index].gameObject.SetActive(true);
        }
    }
}
