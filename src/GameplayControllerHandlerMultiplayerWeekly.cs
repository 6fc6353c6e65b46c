/*
 * Sets up and closes a multiplayer race, either a daily challenge or a selected event, on top of
 * the career race handler. Teams come from the stored multiplayer opponents with the player's
 * selected team appended. They are then built into Team objects exactly as the career handler
 * does. At stage end it scores the player's result against the active challenge or event. It then
 * runs the inherited finish sequence, which calls back into the redirect override here to pick the
 * next screen.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class GameplayControllerHandlerMultiplayerWeekly : GameplayControllerHandlerNormal
{
    public GameplayControllerHandlerMultiplayerWeekly(GameplayController _adapter) : base(_adapter)
    {
    }

    protected override void InstantiateCyclistsAndTeams()
    {
        // The player's team is appended last, so opponent riders take the lowest ids and the
        // player's five take the final ones. Whether it comes from the daily challenge or the
        // selected event depends on IsPlayingDailyChallenge.
        List<TeamData> teams = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents;
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge)
        {
            teams.Add(Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData.SelectedTeam);
        }
        else
        {
            teams.Add(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.SelectedTeam);
        }

        // At least two teams are required: one opponent plus the player's team.
        Helpers.AssertError(teams != null && teams.Count > 1, "GameplayControllerHandlerMultiplayerWeekly::InstantiateCyclistsAndTeams - teams list is empty or less than 2 teams!");
        GameObject cyclistsGO = new GameObject("Cyclists");
        // Both arrays assume five riders per team, and ids keep counting across active and
        // inactive riders. With three teams, ids run 0 to 14 and the second team owns 5 to 9.
        this.cyclistsOrderedById = new Cyclist[teams.Count * 5];
        this.cyclistsOrderedByIdInactives = new Cyclist[teams.Count * 5];
        int cyclistIdByOrder = 0;
        foreach (TeamData teamData in teams)
        {
            Team team = new Team(teamData);
            if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
            {
                // In performance mode a leader always sorts first through the 10000 bonus, and the
                // rest sort by summed trained stats. The player keeps all five riders active,
                // while each opponent keeps its top three; its last two become inactive riders
                // created without the shared parent object.
                List<CyclistData> cyclists = teamData.Cyclists.OrderByDescending(c => (c.IsLeader() ? 10000 : 0) + c.StatCooperationWithTraining + c.StatFinishingWithTraining + c.StatDeterminationWithTraining + c.StatFlatEaseWithTraining + c.StatMountainEaseWithTraining).ToList();
                Helpers.AssertError(cyclists.Count == 5, "GameplayControllerHandlerMultiplayerWeekly::InstantiateCyclistsAndTeams - wrong number of cyclists in a team!");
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
                // Otherwise every rider is active, with leaders first because a descending sort on
                // a bool puts true ahead.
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

        // The shared parent of all active riders is placed at (10000, 10000, 10000) once every
        // team is built.
        cyclistsGO.transform.localPosition = new Vector3(10000, 10000, 10000);
    }

    /// <summary>
    /// A daily challenge returns to its own screen and an event to the weekly event screen; either
    /// falls back to the main screen once it is outdated. The inherited StageFinished calls this
    /// override in place of the career STAGE redirect.
    /// </summary>
    protected override void SetSceneToLoadAfterStageFinished()
    {
        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge)
        {
            if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsDailyChallengeOutdated())
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
            }
            else
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.DAILY_CHALLENGE;
            }
        }
        else
        {
            if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayerEventOutdated(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData.TournamentType))
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
            }
            else
            {
                FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.WEEKLY_EVENT;
            }
        }
    }

    protected override IEnumerator StageFinished()
    {        
        Singleton<GameDataManager>.Instance.MultiplayerStateData.MultiplayerGameStarted = false;
        // bestStageRank ends as the 0-based finish index of the best-placed player rider. Only a
        // value of 0, meaning a player rider won the stage, is scored as 1. Sprint and mountain
        // totals add up the virtual points of all player riders.
        int bestStageRank = int.MaxValue;
        int sprintPointsCount = 0;
        int mountainPointsCount = 0;
        for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++)
        {
            Cyclist cyclist = GameplayController.Instance.PlayerCyclists[i];
            int stageRank = GameplayController.Instance.Map.LastGateData.Ranking.IndexOf(cyclist.AssignedId);
            if (stageRank < bestStageRank)
            {
                bestStageRank = stageRank;                
            }
            sprintPointsCount += cyclist.VirtualSprintPoints;
            mountainPointsCount += cyclist.VirtualMountainPoints;
        }

        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallenge)
        {
            DailyChallengeData dailyChallengeData = Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentDailyChallengeData;
            // Daily challenges record only the win flag, while events also receive the summed
            // sprint and mountain points.
            dailyChallengeData.SubmitScores(bestStageRank == 0 ? 1 : 0);
        } 
        else
        {
            MultiEventData multiEventData = Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedMultiEventData;
            multiEventData.SubmitScores(bestStageRank == 0 ? 1 : 0, sprintPointsCount, mountainPointsCount);
        }

        // The inherited sequence then shows results, finishes riders and sets the redirect; its
        // objective handling is skipped because the game is multiplayer.
        yield return Coroutiner.StartCoroutine(base.StageFinished());
    }
}
