/*
 * Drives a single career race stage. It builds teams and riders from the selected competition,
 * then lines them up at the start from current standings and jerseys. During the race it handles
 * the finish sound, which riders show name labels, and periodic virtual time ranking updates held
 * by StatisticsHelper. When the stage ends it submits league points; in career mode it also
 * updates rider statistics, morale and competition objectives and queues morale item rewards, then
 * shows results and redirects. StatisticsHelper ranking state is started in Start and cleared in
 * OnDestroy, and the multiplayer handler reuses most of this flow.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class GameplayControllerHandlerNormal : GameplayControllerHandlerGeneric
{
    /// <summary>
    /// Countdown in seconds to the next name label refresh. It starts at 1, so the first refresh
    /// comes after one second and later ones every 3 seconds.
    /// </summary>
    private float displayedCyclistNamesTimer = 1f;
    /// <summary>
    /// Countdown to the next virtual time ranking refresh, measured in race time so that fast
    /// forwarding shortens it.
    /// </summary>
    private float virtualTimeRankingUpdateTimes = 5f;
    /// <summary>
    /// Set once the finish sound starts, so it plays a single time per stage.
    /// </summary>
    private bool isChampsSoundPlaying = false;

    public GameplayControllerHandlerNormal(GameplayController _adapter) : base(_adapter)
    {
    }

    /// <summary>
    /// The ranking must be started before SetStartPositionOfCyclists, which reads ranking indexes
    /// and ranking arrays from StatisticsHelper. StartingProgress moves to 0.85 and then to 1
    /// around that step.
    /// </summary>
    public override void Start()
    {
        base.Start();

        Singleton<StatisticsHelper>.Instance.StartRanking(this.adapter.Cyclists);
        
        this.StartingProgress = 0.85f;

        this.SetStartPositionOfCyclists();

        this.StartingProgress = 1f;
    }

    public override void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Clears the ranking state only while the StatisticsHelper singleton still exists.
    /// </summary>
    public override void OnDestroy()
    {
        if (Singleton<StatisticsHelper>.Instance != null)
        {
            Singleton<StatisticsHelper>.Instance.ClearRanking();
        }
    }

    protected override void InstantiateCyclistsAndTeams()
    {
        // The player's team is ordered first, so its riders take the lowest ids, 0 to 4.
        List<TeamData> teams = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().TourTeams.OrderByDescending(t => t.IsPlayerTeam).ToList();

        Helpers.AssertError(teams != null && teams.Count > 0, "GameplayControllerHandlerNormal::InstantiateCyclistsAndTeams - teams list is empty!");
        GameObject cyclistsGO = new GameObject("Cyclists");
        // Sized for five riders per team; ids keep counting across active and inactive riders, so
        // team k owns ids 5k to 5k+4.
        this.cyclistsOrderedById = new Cyclist[teams.Count * 5];
        this.cyclistsOrderedByIdInactives = new Cyclist[teams.Count * 5];
        int cyclistIdByOrder = 0;
        foreach (TeamData teamData in teams)
        {
            Team team = new Team(teamData);
            if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
            {
                // With performance optimization, the leader sorts first through a 10000 bonus and
                // the rest by summed trained stats. The player's team stays fully active, while
                // other teams keep three active riders and turn the last two into inactive riders
                // created without the shared parent.
                List<CyclistData> cyclists = teamData.Cyclists.OrderByDescending(c => (c.IsLeader() ? 10000 : 0) + c.StatCooperationWithTraining + c.StatFinishingWithTraining + c.StatDeterminationWithTraining + c.StatFlatEaseWithTraining + c.StatMountainEaseWithTraining).ToList();
                Helpers.AssertError(cyclists.Count == 5, "GameplayControllerHandlerNormal::InstantiateCyclistsAndTeams - wrong number of cyclists in a team!");
                int cyclistsCount = teamData.IsPlayerTeam ? 5 : 3;
                for (int i = 0; i < cyclists.Count; i++)
                {
                    if (i < cyclistsCount)
                    {
                        Cyclist cyclist = CreateCyclistObject(cyclists[i], cyclistsGO, cyclistIdByOrder++, teamData.IsPlayerTeam);
                        team.AddCyclist(cyclist);
                    }
                    else
                    {
                        Cyclist cyclist = CreateInactiveCyclistObject(cyclists[i], cyclistIdByOrder++, teamData.IsPlayerTeam);
                        team.InactiveCyclists.Add(cyclist);
                    }
                }
            }
            else
            {
                // Without optimization every rider races, leaders first, since a descending bool
                // sort puts true ahead.
                List<CyclistData> cyclists = teamData.Cyclists.OrderByDescending(c => c.IsLeader()).ToList();
                foreach (CyclistData cyclist in cyclists)
                {
                    Cyclist cy = CreateCyclistObject(cyclist, cyclistsGO, cyclistIdByOrder++, teamData.IsPlayerTeam);
                    team.AddCyclist(cy);
                }
            }

            team.Init();
            this.adapter.Teams.Add(team);            
        }
        
        cyclistsGO.transform.localPosition = new Vector3(10000, 10000, 10000);
    }

    /// <summary>
    /// Builds a start order and places riders along the x axis from about 18 scene units backwards;
    /// lower sort keys start further forward.
    /// </summary>
    protected override void SetStartPositionOfCyclists()
    {
        // Each best team is the team of the first entry in a ranking. It is null when
        // StatisticsHelper or that ranking is missing or empty.
        TeamData bestTimeRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.TimeRanking != null && Singleton<StatisticsHelper>.Instance.TimeRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.TimeRanking[0].Data.TeamData : null;
        TeamData bestSprintRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.SprintRanking != null && Singleton<StatisticsHelper>.Instance.SprintRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.SprintRanking[0].Data.TeamData : null;
        TeamData bestMoutainRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.MountainRanking != null && Singleton<StatisticsHelper>.Instance.MountainRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.MountainRanking[0].Data.TeamData : null;
        TeamData bestAdditionalRankingTeam = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.AdditionalRanking != null && Singleton<StatisticsHelper>.Instance.AdditionalRanking.Length > 0 ? Singleton<StatisticsHelper>.Instance.AdditionalRanking[0].Data.TeamData : null;

        List<Team> teams = GameplayController.Instance.Teams;
        for (int i = 0; i < teams.Count; i++)
        {
            // PositioningFactor is the team value truncated to int, and it is added into every
            // rider's sort key below.
            teams[i].PositioningFactor = (int)teams[i].Data.GetValue();
        }

        // The sort key is the main ranking index minus bonuses: 10000 per jersey (sprint and
        // mountain only when the rider has points), 2000 for player riders, 1000 per ranking led
        // by the rider's team, plus the team factor. For example, main index 3, a player rider and
        // a team factor of 50 give 3 - (2000 + 50) = -2047, and lower keys come first.
        List<Cyclist> cyclists = this.adapter.Cyclists.OrderBy(c => Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(c) - ((c.Data.IsTimeRankingJerseyWearer ? 10000 : 0) + (c.Data.IsSprintRankingJerseyWearer && c.Data.SprintPoints > 0 ? 10000 : 0) + (c.Data.IsMountainRankingJerseyWearer && c.Data.MountainPoints > 0 ? 10000 : 0) + (c.Data.IsAdditionalRankingJerseyWearer ? 10000 : 0) + (c.IsPlayerCyclist ? 2000 : 0) + (c.Data.TeamData == bestTimeRankingTeam ? 1000 : 0) + (c.Data.TeamData == bestSprintRankingTeam && c.Data.SprintPoints > 0 ? 1000 : 0) + (c.Data.TeamData == bestMoutainRankingTeam && c.Data.MountainPoints > 0 ? 1000 : 0) + (c.Data.TeamData == bestAdditionalRankingTeam ? 1000 : 0) + c.Team.PositioningFactor)).ToList();

        for (int i = 0; i < cyclists.Count; i++)
        {
            // Jersey wearers get fixed slots: the time leader at x 18 in lane 4, sprint and
            // mountain leaders at x 17 in lanes 2 and 6, and the additional jersey at x 17 in lane
            // 4. The checks mirror the sort key conditions, and a rider with several jerseys takes
            // the first slot that matches.
            if (cyclists[i].Data.IsTimeRankingJerseyWearer)
            {
                cyclists[i].Position = new Vector2(18f, 0f);
                cyclists[i].SetRoadLane(4);
            }
            else if (cyclists[i].Data.IsSprintRankingJerseyWearer && cyclists[i].Data.SprintPoints > 0)
            {
                cyclists[i].Position = new Vector2(17f, 0f);
                cyclists[i].SetRoadLane(2);
            }
            else if (cyclists[i].Data.IsMountainRankingJerseyWearer && cyclists[i].Data.MountainPoints > 0)
            {
                cyclists[i].Position = new Vector2(17f, 0f);
                cyclists[i].SetRoadLane(6);
            }
            else if (cyclists[i].Data.IsAdditionalRankingJerseyWearer)
            {
                cyclists[i].Position = new Vector2(17f, 0f);
                cyclists[i].SetRoadLane(4);
            }
            else
            {
                // Other riders drop back a fifth of a road element per place in the sorted list,
                // plus up to two road elements of random spread. With width 1 and i = 10 that is
                // 17 - 2 - [0, 2], so x lands between 13 and 15; jersey wearers still count in i.
                // The lane is a random integer from 0 to ROAD_LANES_NUMBER - 1.
                cyclists[i].Position = new Vector2(17f - (this.adapter.Map.RoadElementWidthInSceneValues * i / 5f) - UnityEngine.Random.Range(0f, this.adapter.Map.RoadElementWidthInSceneValues * 2f), 0f);
                cyclists[i].SetRoadLane(Random.Range(0, Globals.ROAD_LANES_NUMBER));                
            }
        }
    }
    
    protected override void UpdateSounds()
    {
        // Plays CHAMPS once, when the first rider in the cyclist list is on screen and within the
        // last four tiles of the map. With a 100-tile map that means from tile 96 onwards.
        if (!this.isChampsSoundPlaying && this.adapter.Cyclists[0].IsVisibleOnScreen && this.adapter.Cyclists[0].GetCurrentTile() >= this.adapter.Map.LengthInTiles - 4)
        {
            this.isChampsSoundPlaying = true;
            Singleton<SoundManager>.Instance.PlaySound("CHAMPS", false);
        }
    }

    protected override void UpdateShownCyclistNames()
    {
        // Each refresh first resets labels so that only player riders show. It then fills up to 10
        // labels among riders of the camera-followed rider's group that lie within half a camera
        // view of the camera's x position.
        this.displayedCyclistNamesTimer -= Time.deltaTime;
        if (this.displayedCyclistNamesTimer <= 0f)
        {
            this.displayedCyclistNamesTimer = 3f;

            foreach (Cyclist cyclist in this.adapter.Cyclists)
            {
                cyclist.ShowNameLabel(cyclist.IsPlayerCyclist);
            }

            int shownNames = 0;

            float onScreenHalfPosition = MapHelpers.GetCameraViewInSceneValue() / 2f;
            List<Cyclist> groupCyclistsOnScreen = this.adapter.GameCamera.CameraFollowedCyclist.Group.Cyclists.FindAll(c => c.Position.x > this.adapter.GameCamera.Position.x - onScreenHalfPosition && c.Position.x < this.adapter.GameCamera.Position.x + onScreenHalfPosition);
            for (int i = 0; i < groupCyclistsOnScreen.Count; i++)
            {
                Cyclist cyclist = groupCyclistsOnScreen[i];
                bool isNotFirstStage = this.adapter.Map.EtapeData.StaticData.EtapeNumber > 1 && !this.adapter.IsMultiplayer && (Singleton<StatisticsHelper>.Instance.GetMainRankingIndex(cyclist) == 0 || Singleton<StatisticsHelper>.Instance.GetSprintRankingIndex(cyclist) == 0 || Singleton<StatisticsHelper>.Instance.GetMountainRankingIndex(cyclist) == 0 || Singleton<StatisticsHelper>.Instance.GetAdditionalRankingIndex(cyclist) == 0);
                // First pass: player riders and the first rider in the cyclist list always count.
                // Ranking leaders are added only from stage 2 in single player, and only while
                // fewer than 10 labels are shown. Player riders alone can push the count past 10.
                if (cyclist.IsPlayerCyclist || (isNotFirstStage && shownNames < 10) || this.adapter.Cyclists[0] == cyclist)
                {
                    cyclist.ShowNameLabel(true);
                    shownNames++;
                }                
            }

            // Second pass adds attacking riders whose label is still hidden, until 10 labels are
            // shown.
            for (int i = 0; i < groupCyclistsOnScreen.Count; i++)
            {
                Cyclist cyclist = groupCyclistsOnScreen[i];
                if (shownNames >= 10)
                {
                    break;                    
                }
                else if (cyclist.IsOffensive() && !cyclist.IsNameLabelVisible())
                {
                    cyclist.ShowNameLabel(true);
                    shownNames++;
                }                
            }

            // Third pass walks the time, sprint, mountain and additional rankings in turn at the
            // same depth i, so each ranking's leader is tried before any second-placed rider. It
            // stops at 10 labels or once i reaches the total cyclist count.
            if (shownNames < 10)
            {
                int i = 0;
                while (true)
                {
                    if (shownNames >= 10)
                    {
                        break;
                    }
                    else if (Singleton<StatisticsHelper>.Instance.TimeRanking.Length > i)
                    {
                        Cyclist cyclist = Singleton<StatisticsHelper>.Instance.TimeRanking[i];
                        if (!cyclist.IsNameLabelVisible() && groupCyclistsOnScreen.Contains(cyclist))
                        {
                            cyclist.ShowNameLabel(true);
                            shownNames++;
                        }
                    }

                    if (shownNames >= 10)
                    {
                        break;
                    }
                    else if (Singleton<StatisticsHelper>.Instance.SprintRanking.Length > i)
                    {
                        Cyclist cyclist = Singleton<StatisticsHelper>.Instance.SprintRanking[i];
                        if (!cyclist.IsNameLabelVisible() && groupCyclistsOnScreen.Contains(cyclist))
                        {
                            cyclist.ShowNameLabel(true);
                            shownNames++;
                        }
                    }

                    if (shownNames >= 10)
                    {
                        break;
                    }
                    else if (Singleton<StatisticsHelper>.Instance.MountainRanking.Length > i)
                    {
                        Cyclist cyclist = Singleton<StatisticsHelper>.Instance.MountainRanking[i];
                        if (!cyclist.IsNameLabelVisible() && groupCyclistsOnScreen.Contains(cyclist))
                        {
                            cyclist.ShowNameLabel(true);
                            shownNames++;
                        }
                    }

                    if (shownNames >= 10)
                    {
                        break;
                    }
                    else if (Singleton<StatisticsHelper>.Instance.AdditionalRanking.Length > i)
                    {
                        Cyclist cyclist = Singleton<StatisticsHelper>.Instance.AdditionalRanking[i];
                        if (!cyclist.IsNameLabelVisible() && groupCyclistsOnScreen.Contains(cyclist))
                        {
                            cyclist.ShowNameLabel(true);
                            shownNames++;
                        }
                    }

                    i++;
                    if (i >= GameplayController.Instance.Cyclists.Count)
                    {
                        break;
                    }
                }
            }

            // In performance mode only riders with a visible label keep their animations.
            if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
            {
                foreach (Cyclist cyclist in this.adapter.Cyclists)
                {
                    cyclist.ShowAnimations(cyclist.IsNameLabelVisible());
                }
            }
        }
    }

    protected override void UpdateVirtualTimeRanking(bool force)
    {
        // Refreshes every 5 seconds of race time, or at once when force is set; at fast-forward
        // speed 2 that is every 2.5 real seconds.
        this.virtualTimeRankingUpdateTimes -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        if (force || this.virtualTimeRankingUpdateTimes <= 0f)
        {
            this.virtualTimeRankingUpdateTimes = 5f;
            Singleton<StatisticsHelper>.Instance.UpdateVirtualTimeRanking();
        }
    }

    protected override void HandlingCyclistJerseys()
    {
        Singleton<StatisticsHelper>.Instance.UpdateCyclistJerseys();
    }

    protected override void SetSceneToLoadAfterStageFinished()
    {
        FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.STAGE;
    }

    protected override IEnumerator StageFinished()
    {
        // Objectives and league points are computed from virtual versus stored points before each
        // rider's StageFinished is called after the half-second wait. The redirect target is set
        // last, through the override that the multiplayer handler replaces.
        if (!GameplayController.Instance.IsMultiplayer && !GameplayController.Instance.IsTutorial)
        {
            HandlingObjectives();
        }

        CalculateLeaguePoints();                
        GameplayUI.Instance.ShowResults();

        yield return new WaitForSeconds(0.5f);

        if (!GameplayController.Instance.IsTutorial)
        {
            foreach (Cyclist item in this.adapter.Cyclists)
            {
                item.StageFinished(GameplayController.Instance.IsMultiplayer);
            }
        }
        
        SetSceneToLoadAfterStageFinished();

        yield return Coroutiner.StartCoroutine(base.StageFinished());
    }

    /// <summary>
    /// League score is the sprint and mountain points gained by the player's riders, taken as
    /// virtual minus stored totals. For example, virtual sprint 12 over stored 5 plus virtual
    /// mountain 3 over stored 3 adds 7.
    /// </summary>
    void CalculateLeaguePoints()
    {
        int leaguePointsValue = 0;
        for (int i = 0; i < this.adapter.Cyclists.Count; i++)
        {
            Cyclist cyclist = this.adapter.Cyclists[i];
            if (cyclist.IsPlayerCyclist)
            {
                leaguePointsValue += cyclist.VirtualSprintPoints - cyclist.Data.SprintPoints;
                leaguePointsValue += cyclist.VirtualMountainPoints - cyclist.Data.MountainPoints;
            }
        }

        Singleton<BelviniaManager>.Instance.SubmitLeagueScore(leaguePointsValue);
    }

    protected override void HandlingObjectives()
    {
        if (!GameplayController.Instance.IsMultiplayer)
        {
            // Points gained this stage by player riders, computed the same way as league points.
            int sprintPointsCount = 0;
            int mountainPointsCount = 0;
            for (int i = 0; i < this.adapter.Cyclists.Count; i++)
            {
                Cyclist cyclist = this.adapter.Cyclists[i];
                if (cyclist.IsPlayerCyclist)
                {
                    sprintPointsCount += cyclist.VirtualSprintPoints - cyclist.Data.SprintPoints;
                    mountainPointsCount += cyclist.VirtualMountainPoints - cyclist.Data.MountainPoints;
                }
            }

            CompetitionStateData competitionStateData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();

            // True when the current stage is the last entry of the competition's stage list.
            bool isGrandTourFinished = competitionStateData.EtapesDataList.IndexOf(GameplayController.Instance.Map.EtapeData) == (competitionStateData.EtapesDataList.Count - 1);

            for (int i = 0; i < this.adapter.PlayerCyclists.Count; i++)
            {
                // The finish rank is 1-based from the last gate ranking, and a stage win adds a
                // morale boost.
                int cyclistRank = GameplayController.Instance.Map.LastGateData.Ranking.IndexOf(this.adapter.PlayerCyclists[i].AssignedId) + 1;
                Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(this.adapter.PlayerCyclists[i].Data.StaticData.CyclistId).StageFinishedUpdate(cyclistRank, !isGrandTourFinished);
                if (cyclistRank == 1)
                {
                    Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(this.adapter.PlayerCyclists[i].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WON_PREVIOUS_STAGE_BIG_COMPETITION, true);
                }
            }

            // Best player finish rank, 1-based, found by scanning the ranking from the front; it
            // stays int.MaxValue if no player rider is listed.
            int playerBestRank = int.MaxValue; 
            for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
            {
                if (GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == GameplayController.Instance.Map.LastGateData.Ranking[i]) != null)
                {
                    playerBestRank = i + 1;
                    break;
                }
            }

            List<Cyclist> cyclistsOrderedByTime = RankingsHelpers.OrderForJerseyRanking(this.adapter.Cyclists, JerseyType.TIME_RANKING_JERSEY, competitionStateData.StaticData.Type).ToList();
            List<Cyclist> cyclistsOrderedBySprint = RankingsHelpers.OrderForJerseyRanking(this.adapter.Cyclists, JerseyType.SPRINT_RANKING_JERSEY, competitionStateData.StaticData.Type).ToList();
            List<Cyclist> cyclistsOrderedByMountain = RankingsHelpers.OrderForJerseyRanking(this.adapter.Cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competitionStateData.StaticData.Type).ToList();
            List<Team> orderedTeams = RankingsHelpers.OrderForTeamRanking(this.adapter.Teams).ToList();
            // Player rank in each jersey classification, 1-based; FindIndex gives -1 when no
            // player rider is found, which becomes 0.
            int playerTimeRank = cyclistsOrderedByTime.FindIndex(c => c.IsPlayerCyclist) + 1;
            int playerSprintRank = cyclistsOrderedBySprint.FindIndex(c => c.IsPlayerCyclist) + 1;
            int playerMountainRank = cyclistsOrderedByMountain.FindIndex(c => c.IsPlayerCyclist) + 1;

            int prevPlayerTimeRank = int.MaxValue;
            int prevPlayerSprintRank = int.MaxValue;
            int prevPlayerMountainRank = int.MaxValue;
            // Previous ranks come from the stored tour riders, matched through the player team,
            // and only from the second stage onwards. On the first stage they stay int.MaxValue.
            if (competitionStateData.EtapesDataList.Count > 1 && competitionStateData.EtapesDataList.IndexOf(GameplayController.Instance.Map.EtapeData) > 0)
            {
                prevPlayerTimeRank = RankingsHelpers.OrderForJerseyRanking(competitionStateData.TourCyclists, JerseyType.TIME_RANKING_JERSEY, competitionStateData.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
                prevPlayerSprintRank = RankingsHelpers.OrderForJerseyRanking(competitionStateData.TourCyclists, JerseyType.SPRINT_RANKING_JERSEY, competitionStateData.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
                prevPlayerMountainRank = RankingsHelpers.OrderForJerseyRanking(competitionStateData.TourCyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, competitionStateData.StaticData.Type).ToList().FindIndex(c => c.TeamData.IsPlayerTeam) + 1;
            }            

            // Morale boosts go to a player rider leading a jersey ranking, and to every rider of
            // the player's team when it leads the team ranking.
            if (cyclistsOrderedByTime[0].IsPlayerCyclist)
            {
                Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclistsOrderedByTime[0].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION, true);
            }
            if (cyclistsOrderedBySprint[0].IsPlayerCyclist)
            {
                Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclistsOrderedBySprint[0].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION, true);
            }
            if (cyclistsOrderedByMountain[0].IsPlayerCyclist)
            {
                Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(cyclistsOrderedByMountain[0].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.WEARING_A_JERSEY_BIG_COMPETITION, true);
            }
            if (orderedTeams[0].Data.IsPlayerTeam)
            {
                for (int i = 0; i < orderedTeams[0].Data.Cyclists.Count; i++)
                {
                    Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(orderedTeams[0].Data.Cyclists[i].StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.TEAM_ON_TOP_OF_TEAM_RANKING_BIG_COMPETITION, true);
                }
            }

            for (int i = 0; i < this.adapter.PlayerCyclists.Count; i++)
            {
                // Each player rider independently has a 20% chance of a sleep morale boost.
                if (UnityEngine.Random.Range(0, 1f) < 0.2f)
                {
                    Singleton<BelviniaManager>.Instance.GetCyclistMoraleData(this.adapter.PlayerCyclists[i].Data.StaticData.CyclistId).ApplyInfluence(MoraleInfluenceType.PERFECT_NIGHT_SLEEP, true);
                }
            }

            // Reward points start at 50 and lose half the items already received, using integer
            // division. They gain up to 20 each for sprint and mountain points, then a share for
            // every top-10 place held by a player rider or team, divided by that place. Second in
            // time at a middle stage gives 40 / 2 = 20, or 80 / 2 = 40 on the final stage.
            int moraleItemsToReward = 50;
            moraleItemsToReward -= Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetMoraleItemsReceived() / 2;
            moraleItemsToReward += Mathf.Min(20, sprintPointsCount);
            moraleItemsToReward += Mathf.Min(20, mountainPointsCount);
            for (int i = 0; i < 10; i++)
            {
                if (cyclistsOrderedByTime[i].IsPlayerCyclist)
                {
                    moraleItemsToReward += isGrandTourFinished ? 80 / (i + 1) : 40 / (i + 1);
                }
                if (cyclistsOrderedBySprint[i].IsPlayerCyclist)
                {
                    moraleItemsToReward += isGrandTourFinished ? 40 / (i + 1) : 20 / (i + 1);
                }
                if (cyclistsOrderedByMountain[i].IsPlayerCyclist)
                {
                    moraleItemsToReward += isGrandTourFinished ? 40 / (i + 1) : 20 / (i + 1);
                }
                if (orderedTeams[i].Data.IsPlayerTeam)
                {
                    moraleItemsToReward += isGrandTourFinished ? 20 / (i + 1) : 10 / (i + 1);
                }
            }

            // Items are one per 40 points rounded up, and the inclusive loop adds one more. So 50
            // points give ceil(1.25) = 2 and three items, while a total of -30 gives 0 and one
            // item.
            int moraleItemsNumberToCreate = Mathf.CeilToInt(moraleItemsToReward / 40f);
            for (int i = 0; i <= moraleItemsNumberToCreate; i++)
            {
                MoraleItemsReceivedModal.MoraleItemsToGive.Add(MoraleItemTypeHelper.SelectRandomItem());
            }

            if (isGrandTourFinished)
            {
                // On the final stage, each player rider's competition record gets its final time,
                // sprint and mountain ranks.
                for (int i = 0; i < this.adapter.PlayerCyclists.Count; i++)
                {
                    Singleton<BelviniaManager>.Instance.GetCyclistStatisticsData(this.adapter.PlayerCyclists[i].Data.StaticData.CyclistId).CompetitionFinishedUpdate(competitionStateData.StaticData.CompetitionId, cyclistsOrderedByTime.IndexOf(this.adapter.PlayerCyclists[i]) + 1, cyclistsOrderedBySprint.IndexOf(this.adapter.PlayerCyclists[i]) + 1, cyclistsOrderedByMountain.IndexOf(this.adapter.PlayerCyclists[i]) + 1);
                }
            }

            // Final classification ranks are passed only when CurrentEtapeNumber equals
            // AmountOfStages, and as int.MaxValue otherwise.
            competitionStateData.Objectives.UpdateObjectives(playerBestRank, sprintPointsCount, mountainPointsCount, playerTimeRank, playerSprintRank, playerMountainRank, prevPlayerTimeRank, prevPlayerSprintRank, prevPlayerMountainRank, competitionStateData.CurrentEtapeNumber == competitionStateData.AmountOfStages ? playerTimeRank : int.MaxValue, competitionStateData.CurrentEtapeNumber == competitionStateData.AmountOfStages ? playerSprintRank : int.MaxValue, competitionStateData.CurrentEtapeNumber == competitionStateData.AmountOfStages ? playerMountainRank : int.MaxValue);
        }
    }
}
