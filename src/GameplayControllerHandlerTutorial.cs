/*
 * Runs a scripted in-race tutorial on top of the normal gameplay handler. Team setup builds a
 * smaller field, and StartGame moves TutorialStep to the first step. After that,
 * SetNextTutorialStep moves it forward one enum value at a time. Each advance sets Time.timeScale
 * to near zero for explanation steps or to 1 for live steps, forces some cyclist actions and
 * updates the tutorial UI. Paused steps advance when TutorialActionDone is called, while live
 * steps are polled in Update until their race condition holds. Finishing the stage quits and
 * selects a fixed career step, page and competition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameplayControllerHandlerTutorial : GameplayControllerHandlerNormal
{
    /// <summary>
    /// Current position in the tutorial sequence; the steps follow the declared order of
    /// IngameTutorialStep.
    /// </summary>
    public IngameTutorialStep TutorialStep;

    public GameplayControllerHandlerTutorial(GameplayController _adapter) : base (_adapter)
    {
    }

    protected override void InstantiateCyclistsAndTeams()
    {
        // The field is at most 20 static teams plus the player's first team, so there can be up to
        // 21 teams.
        List<TeamData> teams = new List<TeamData>();
        for (int i = 0; i < Singleton<GameDataManager>.Instance.TeamsStaticDataList.Count && i < 20; i++)
        {
            teams.Add(new TeamData(Singleton<GameDataManager>.Instance.TeamsStaticDataList[i], false, false));
        }
        teams.Add(Singleton<GameDataManager>.Instance.PlayerStateData.TeamDataList[0]);
        Helpers.AssertError(teams != null && teams.Count > 1, "GameplayControllerHandlerTutorial::InstantiateCyclistsAndTeams - teams list is empty or less than 2 teams!");
        GameObject cyclistsParent = new GameObject("Cyclists");

        // Both arrays give five slots per team, so 21 teams give 105 slots. Ids run from 0 across
        // active and inactive cyclists alike, which keeps every id within those slots.
        cyclistsOrderedById = new Cyclist[teams.Count * 5];
        cyclistsOrderedByIdInactives = new Cyclist[teams.Count * 5];
        int idCounter = 0;
        foreach (TeamData teamData in teams)
        {
            Team createdTeam = new Team(teamData);
            if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
            {
                // A leader gets 10000 added to the sum of five trained stats, which puts leaders
                // first as long as the stat sums stay under that margin.
                List<CyclistData> leaderBasedList = teamData.Cyclists.OrderByDescending(c => (c.IsLeader() ? 10000 : 0) + c.StatCooperationWithTraining + c.StatFinishingWithTraining + c.StatDeterminationWithTraining + c.StatFlatEaseWithTraining + c.StatMountainEaseWithTraining).ToList();
                Helpers.AssertError(leaderBasedList.Count == 5, "GameplayControllerHandlerTutorial::InstantiateCyclistsAndTeams - wrong number of cyclists in a team!");

                // The player keeps all five riders active, while each AI team keeps only its top
                // three by the ordering above; the others become inactive objects.
                int activeCyclistsCount;
                if (teamData.IsPlayerTeam)
                {
                    activeCyclistsCount = 5;
                }
                else
                {
                    activeCyclistsCount = 3;
                }

                for (int i = 0; i < leaderBasedList.Count; i++)
                {
                    if (i < activeCyclistsCount)
                    {
                        Cyclist ownedCyclist = CreateCyclistObject(leaderBasedList[i], cyclistsParent, idCounter++, teamData.IsPlayerTeam);
                        createdTeam.AddCyclist(ownedCyclist);
                    }
                    else
                    {
                        Cyclist ownedInactiveCyclist = CreateInactiveCyclistObject(leaderBasedList[i], idCounter++, teamData.IsPlayerTeam);
                        createdTeam.InactiveCyclists.Add(ownedInactiveCyclist);
                    }
                }
            }
            else
            {
                // Ordering by a bool descending puts leaders (true) ahead of the rest; no cyclists
                // are made inactive on this path.
                List<CyclistData> captainBasedList = teamData.Cyclists.OrderByDescending(c => c.IsLeader()).ToList();
                foreach (CyclistData cyclist in captainBasedList)
                {
                    Cyclist ownedCyclist = CreateCyclistObject(cyclist, cyclistsParent, idCounter++, teamData.IsPlayerTeam);
                    createdTeam.AddCyclist(ownedCyclist);
                }
            }

            createdTeam.Init();
            adapter.Teams.Add(createdTeam);
        }
        // Moves the parent of all cyclist objects far from the scene origin.
        cyclistsParent.transform.localPosition = new Vector3(10000f, 10000f, 10000f);
    }

    public override void StartGame()
    {
        base.StartGame();
        // TutorialStep starts at the enum's zero value, so this moves it to the next declared
        // step.
        SetNextTutorialStep();
    }

    public override void Update()
    {
        base.Update();
        // Fast-forward is forced to 2x on every frame, so any speed change made elsewhere lasts
        // only until the next Update.
        GameplayController.Instance.SetFastForwardingSpeed(2f);
        GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
        if (TutorialStep == IngameTutorialStep.WAITING_FOR_RIVAL_TO_ESCAPE)
        {
            Cyclist escapingRival = GameplayController.Instance.Cyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE);
            // Advances once the escaping rival is more than four road-element widths ahead of the
            // first player cyclist. For example, with a width of 2 the rival must lead by over 8
            // units on x.
            if(escapingRival != null && escapingRival.Position.x
                - GameplayController.Instance.Map.RoadElementWidthInSceneValues * 4 > GameplayController.Instance.PlayerCyclists[0].Position.x)
            {
                SetNextTutorialStep();
            }
        }
        else if(TutorialStep == IngameTutorialStep.FOLLOWING_ESCAPE)
        {
            Cyclist playerCyclist = GameplayController.Instance.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE);
            Cyclist rival = GameplayController.Instance.Cyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE);

            if (rival != null)
            {
                // Pulls the follower toward a point 5 units behind the rival on x, scaled by frame
                // time and game speed. For example, rival at (100,0), player at (80,0), deltaTime
                // 0.02 and speed 2 give a move of (15,0)·0.04 = 0.6 on x.
                playerCyclist.Position += (rival.Position - playerCyclist.Position - new Vector2(5, 0)) * Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
            }

            // Advances when the rival no longer has the escape action, or when the player's group
            // ranks above CHASER while a left notification is showing.
            if(rival == null || (playerCyclist.Group.Type > GroupType.CHASER && GameplayUI.Instance.InfoBubbles.LeftNotifications.Find(n => n.IsShown()) != null))
            {
                SetNextTutorialStep();
            }
        }
        else if(TutorialStep == IngameTutorialStep.COLLABORATING)
        {
            // The COLLABORATING and PELOTON_STARTING_ATTACKING steps end on race-time thresholds
            // of 1600 and 1700.
            if (GameplayController.Instance.GetCurrentRaceTime() > 1600f)
            {
                SetNextTutorialStep();
            }
        }
        else if(TutorialStep == IngameTutorialStep.PELOTON_STARTING_ATTACKING)
        {
            if (GameplayController.Instance.GetCurrentRaceTime() > 1700f)
            {
                SetNextTutorialStep();
            }
        }
        else if(TutorialStep == IngameTutorialStep.ESCAPING)
        {
            // Takes the first cyclist of the first group; this step advances once that rider is a
            // player cyclist who has stopped trying to escape and more than one left notification
            // is visible.
            Cyclist player = GameplayController.Instance.Groups[0].Cyclists[0];
            List<InGameSmallNotificationController> notifications = GameplayUI.Instance.InfoBubbles.LeftNotifications.FindAll(n => n.IsShown());
            if (player.IsPlayerCyclist && player.State.GetActionType() != CyclistActionType.OFFENSIVE_TRY_ESCAPE && notifications != null && notifications.Count > 1)
            {
                SetNextTutorialStep();
            }
        }
        else if(TutorialStep == IngameTutorialStep.CLOSING_TO_FINISH)
        {
            if (GameplayUI.Instance.InfoBubbles.RightNotifications.Find(notification => notification.IsShown()) != null)
            {
                SetNextTutorialStep();
            }
        }
        else if(TutorialStep == IngameTutorialStep.SPRINTING)
        {
            // The sprint step ends when the first cyclist of the first group finishes.
            if (GameplayController.Instance.Groups[0].Cyclists[0].Finished)
            {
                SetNextTutorialStep();
            }
        }
    }

    public override void TutorialActionDone()
    {
        // Only paused steps (timeScale 0.000001) accept a UI confirmation; live steps at timeScale
        // 1 ignore it and wait for Update's conditions.
        if (Time.timeScale < 0.5f)
            SetNextTutorialStep();
    }

    private void SetNextTutorialStep()
    {
        TutorialStep = GetNextTutorialStep(TutorialStep);

        // Any step not listed here falls to the default case and pauses the game, so it then waits
        // for TutorialActionDone.
        switch (TutorialStep)
        {
            default:
                Time.timeScale = 0.000001f;
                break;
            case IngameTutorialStep.ACTION_BOX_EXPLANATION:
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_FOLLOW_ESCAPE:
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_COLLABORATE:
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_TRY_TO_ESCAPE:
            case IngameTutorialStep.WAITING_FOR_TAPPING_ON_GIVE_ALL_YOU_HAVE:
                Time.timeScale = 0.000001f;
                // The descending order ranks sprinters first, so this selects the first player
                // sprinter, or otherwise the first player cyclist.
                Cyclist playerSelectedCyclist = GameplayController.Instance.PlayerCyclists.OrderByDescending(c => c.Data.StaticData.Type == CyclistType.SPRINTER ? 1000 : 0).ToList()[0];
                GameplayUI.Instance.TopUI.DisplayPossibleActions(playerSelectedCyclist, CyclistExecutorStrategyHandler.GetPossibleActions(playerSelectedCyclist));
                GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(playerSelectedCyclist, true);
                break;
            case IngameTutorialStep.WAITING_FOR_RIVAL_TO_ESCAPE:
                Time.timeScale = 1f;
                // Makes the first non-player cyclist escape; Update then waits for it to pull
                // away.
                CyclistState.MakeAction(GameplayController.Instance.Cyclists.Find(c => !c.IsPlayerCyclist), CyclistActionType.OFFENSIVE_TRY_ESCAPE);
                break;
            case IngameTutorialStep.INFO_ABOUT_RIVAL_ESCAPING:
                Time.timeScale = 0.000001f;
                GameplayUI.Instance.TopUI.HideNotification();
                break;
            case IngameTutorialStep.FOLLOWING_ESCAPE:
                Time.timeScale = 1f;
                // The follower is the cyclist chosen in the notification, not the sprinter
                // selected earlier.
                CyclistState.MakeAction(GameplayUI.Instance.TopUI.InGameNotificationController.SelectedCyclist, CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE);
                GameplayUI.Instance.TopUI.HideNotification();
                break;
            case IngameTutorialStep.GROUPS_NOTIFICATION_BUBBLES_EXPLANATION:
                Time.timeScale = 0.000001f;
                Cyclist escapee = GameplayController.Instance.Cyclists.Find(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE);
                // Both the escaping rival (if one is still escaping) and the player's sprinter are
                // switched to sharing effort, which is the state COLLABORATING then runs in.
                if (escapee != null)
                    CyclistState.MakeAction(escapee, CyclistActionType.GROUP_SHARE_EFFORT);
                CyclistState.MakeAction(GameplayController.Instance.PlayerCyclists.OrderByDescending(c => c.Data.StaticData.Type == CyclistType.SPRINTER ? 1000 : 0).ToList()[0], CyclistActionType.GROUP_SHARE_EFFORT);
                GameplayUI.Instance.TopUI.HideNotification();
                break;
            case IngameTutorialStep.COLLABORATING:
                Time.timeScale = 1f;
                break;
            case IngameTutorialStep.PELOTON_STARTING_ATTACKING:
                Time.timeScale = 1f;
                // The first non-player peloton cyclist starts a sprint train, and Update ends this
                // step at race time 1700.
                CyclistState.MakeAction(GameplayController.Instance.Cyclists.Find(c => c.Group.Type == GroupType.PELOTON && !c.IsPlayerCyclist), CyclistActionType.SPRINTING_CREATE_TRAIN);
                break;
            case IngameTutorialStep.INFO_ABOUT_PELOTON_ATTACKING:
                Time.timeScale = 0.000001f;
                break;
            case IngameTutorialStep.PELOTON_ATTACKING_EXPLANATION:
                Time.timeScale = 0.000001f;
                // Points the camera at the fifth cyclist of the peloton.
                GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(GameplayController.Instance.Peloton.Cyclists[4], false);
                break;
            case IngameTutorialStep.RIVALS_NOT_COLLABORAING_EXPLANATION:
                Time.timeScale = 0.000001f;
                GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(GameplayController.Instance.Groups[0].Cyclists[0], false);
                // A non-player rider in a group ranked above CHASER switches to slipstreaming,
                // while the camera shows the leading group.
                CyclistState.MakeAction(GameplayController.Instance.Cyclists.Find(c => c.Group.Type > GroupType.CHASER && !c.IsPlayerCyclist), CyclistActionType.GROUP_SLIPSTREAM);
                break;
            case IngameTutorialStep.ESCAPING:
                GameplayUI.Instance.TopUI.HideNotification();
                Time.timeScale = 1f;
                // The rival drops back and the player rider in the same front groups starts an
                // escape; the ESCAPING check in Update then waits for the player to lead and leave
                // that action.
                CyclistState.MakeAction(GameplayController.Instance.Cyclists.Find(c => c.Group.Type > GroupType.CHASER && !c.IsPlayerCyclist), CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
                CyclistState.MakeAction(GameplayController.Instance.Cyclists.Find(c => c.Group.Type > GroupType.CHASER && c.IsPlayerCyclist), CyclistActionType.OFFENSIVE_TRY_ESCAPE);
                break;
            case IngameTutorialStep.CLOSING_TO_FINISH:
                Time.timeScale = 1f;
                break;
            case IngameTutorialStep.SPRINTING:
                Time.timeScale = 1f;
                GameplayUI.Instance.TopUI.HideNotification();
                // The player cyclist with the largest x, meaning the furthest ahead, gives all
                // they have.
                CyclistState.MakeAction(GameplayController.Instance.PlayerCyclists.OrderByDescending(c => c.Position.x).ToList()[0], CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE);
                break;
            case IngameTutorialStep.FINISHED_FIRST_EXPLANATION:
                Time.timeScale = 0.000001f;
                break;
            case IngameTutorialStep.OTHERS_FINISHING:
            case IngameTutorialStep.FADE_OUT:
            case IngameTutorialStep.END:
                Time.timeScale = 1f;
                break;
        }

        // Runs after the time scale and the actions are set, so the UI always matches the step
        // just entered.
        TutorialUI.Instance.SetUIForStep(TutorialStep);
    }

    private IngameTutorialStep GetNextTutorialStep(IngameTutorialStep current)
    {
        // The next step is the next enum value, so reordering or inserting IngameTutorialStep
        // members changes the tutorial sequence.
        return current + 1;
    }

    /// <summary>
    /// Empty override, so this handler chooses no scene to load after the stage.
    /// </summary>
    protected override void SetSceneToLoadAfterStageFinished()
    {

    }
    protected override IEnumerator StageFinished()
    {
        // Quits first, then selects career step 1, page 102 and competition 102 in order, since
        // each call works on the selection made by the one before it.
        Quit();
        Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCareerStep(1);
        Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().SetSelectedPage(102);
        Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().SetSelectedCompetition(102);
        yield return null;
    }
}
