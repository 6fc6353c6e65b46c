/*
 * Tracks one team's riders in a race and, for AI-controlled teams, periodically picks a team
 * objective and an executor rider and hands matching strategies to every member. Update counts
 * down a timer scaled by fast-forward speed and calls RevalidateStrategy when it runs out. For the
 * player team it instead turns rider taps into action menus and forwards chosen actions. It also
 * sums points and virtual times across active and inactive riders for team results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Team
{
    public TeamData Data;
    public List<Cyclist> Cyclists = new List<Cyclist>();
    /// <summary>
    /// Riders no longer active in the race; their virtual times are estimated from the active
    /// riders when team time is totalled.
    /// </summary>
    public List<Cyclist> InactiveCyclists = new List<Cyclist>(); 
    public int PositioningFactor;
    public Cyclist Leader;


    /// <summary>
    /// Current executor's handler, set through AssignStrategyExecutorHandler; RevalidateStrategy
    /// compares against it to decide whether strategies must be redistributed.
    /// </summary>
    private CyclistExecutorStrategyHandler executorStrategy;

    protected float strategyRevalidatingTimer;
    protected float strategyRevalidatingTime;

    private int teamPredefinedStrategyIndex;
    private CyclistAIObjectiveType teamPredefinedStrategy;
    private int teamPredefinedStrategyExecutorIndex;
    private Cyclist teamPredefinedStrategyExecutor;
    private bool teamHasPredefinedStrategyButCanChangeIt;
    private bool stageOnWhichPredefinedStrategyCanBeChanged;

    public Team(TeamData teamData)
    {
        Data = teamData;

        // 30 - 90s
        float valueAsPercentage = (Math.Min(10f, Math.Max(1f, 100f - Data.GetValue())) - 1f);
        // Maps 100 minus the team value, clamped to 1..10 and shifted to 0..9, onto 30..90
        // seconds; a value of 95 gives 4 * 6.667 + 30 ≈ 56.7s, and a value of 90 or lower gives
        // 90s.
        strategyRevalidatingTime = valueAsPercentage * 6.666666666f + 30;
        // Starting at a tenth of the period makes the first revalidation come early in the stage.
        strategyRevalidatingTimer = strategyRevalidatingTime / 10;

        if (Data.IsPlayerTeam)
        {
            strategyRevalidatingTimer = 0;
        }
    }

    public Cyclist StrategyExecutor
    {
        get
        {
            return executorStrategy != null ? executorStrategy.GetCyclist() : null;
        }
    }

    public void Init()
    {
        // Only AI teams with static data can be given a predefined objective and executor for the
        // selected competition.
        if (!Data.IsPlayerTeam && Data.StaticData != null)
        {
            CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition();
            int index = competition.GetParticipatingTeams().IndexOf(Data.StaticData.TeamId);

            teamPredefinedStrategyIndex = -1;
            if (teamPredefinedStrategyIndex > 0)
            {
                teamPredefinedStrategy = CyclistAIObjectiveTypeHelpers.GetCyclistAIObjectiveFromIndex(teamPredefinedStrategyIndex);
                teamPredefinedStrategyExecutorIndex = -1;

                if (Controller.Instance.ShouldOptimizePerformance)
                {
                    // Under performance optimisation the executor index is capped at 3.
                    teamPredefinedStrategyExecutorIndex = teamPredefinedStrategyExecutorIndex > 3 ? 3 : teamPredefinedStrategyExecutorIndex;
                }

                // The executor index is 1-based; anything outside 1..Cyclists.Count yields null,
                // which the assertion reports.
                teamPredefinedStrategyExecutor = (teamPredefinedStrategyExecutorIndex > 0 && teamPredefinedStrategyExecutorIndex <= Cyclists.Count ? Cyclists[teamPredefinedStrategyExecutorIndex - 1] : null);
                Helpers.AssertError(teamPredefinedStrategyExecutor != null, "Team::Team - teamPredefinedStrategyExecutor is null for team: " + Data.StaticData.TeamId);

                teamHasPredefinedStrategyButCanChangeIt = competition.StaticData.ParticipatingTeamsCanChangeStrategyThroughoutTheStage;
                // Casting before dividing avoids integer division: stage 0 of 10 gives 0.1
                // (false), stage 2 of 10 gives 0.3 (true).
                stageOnWhichPredefinedStrategyCanBeChanged = (float)(competition.CurrentEtapeNumber + 1) / competition.AmountOfStages > 0.2f;
            }
        }
    }

    public void AddCyclist(Cyclist c)
    {
        // Duplicates are ignored; a newly added rider gets its back-reference to this team, and if
        // several leaders are added the last one wins.
        if (!Cyclists.Contains(c))
        {
            Cyclists.Add(c);
            c.Team = this;

            if (c.Data.IsLeader())
            {
                Leader = c;
            }
        }
    }

    public void Update()
    {
        if (!Data.IsPlayerTeam)
        {
            // AI Team
            float dt = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

            // Time is scaled by fast-forward speed, so revalidation keeps pace with race time
            // rather than real time.
            strategyRevalidatingTimer -= dt;

            if (strategyRevalidatingTimer < 0)
            {
                // Adding the period instead of resetting keeps any overshoot, so the average
                // interval stays at strategyRevalidatingTime.
                strategyRevalidatingTimer += strategyRevalidatingTime;

                RevalidateStrategy();
            }
        }
    }

    public void StrategyExecutorActionFinished()
    {
        if (Data.IsPlayerTeam)
        {
        }
    }

    public void StrategyExecutorCrossedPOI()
    {
        if (Data.IsPlayerTeam)
        {
        }
    }

    #region player actions
    public void OnCyclistTapped(Cyclist cyclist)
    {
        if (Data.IsPlayerTeam)
        {
            // A second tap on the same rider closes its action box.
            if (GameplayUI.Instance.TopUI.IsActionDialogBoxVisibleForCyclist(cyclist))
            {
                GameplayUI.Instance.TopUI.HideNotification();
            }
            else if (Data.IsPlayerTeam && !cyclist.Finished)
            {
                List<CyclistActionType> possibleActions = CyclistExecutorStrategyHandler.GetPossibleActions(cyclist);

                if (possibleActions.Count < 1)
                {
                    GameplayUI.Instance.TopUI.HideNotification();
                }
                else
                {
                    // The last argument is true when the rider is alone in its group.
                    GameplayUI.Instance.TopUI.DisplayPossibleActions(cyclist, possibleActions, cyclist.Group.Cyclists.Count <= 1);                    
                    GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(cyclist, true, true);
                }
            }
        }
    }

    public void ActionChosenByPlayer(CyclistActionType action, Cyclist cyclist)
    {
        CyclistState.MakeAction(cyclist, action);
    }
    #endregion

    #region assign strategies
    /// <summary>
    /// POI and rival are computed once from the executor and shared by all members; only the
    /// executor gets the executor flag. A null objective changes nothing.
    /// </summary>
    private void AssignStrategiesToTheTeamMembers(Cyclist _executor, CyclistAIObjectiveStaticData _selectedObjective)
    {
        if (_selectedObjective != null)
        {
            Gate poi = AIManager.GetPointOfInterest(_selectedObjective, _executor);
            Cyclist rival = AIManager.GetRival(_selectedObjective, _executor);
            for(int i = 0; i < Cyclists.Count; i++)
            {
                Cyclists[i].AssignStrategyHandler(Cyclists[i] == _executor, _selectedObjective, poi, rival, _executor, false);
            }
        }
    }

    public void AssignStrategyExecutorHandler(CyclistExecutorStrategyHandler handler)
    {
        executorStrategy = handler;
    }

    private void RevalidateStrategy()
    {
        if (!Data.IsPlayerTeam)
        {
            bool isTeamTimeTrial =
                GameDataManager.Instance.CareerStateData.GetSelectedCareerStep().GetSelectedPage().GetSelectedCompetition().StaticData.Variant == CompetitionVariant.TEAM_TIME_TRIAL;

            CyclistAIObjectiveStaticData selectedObjective = null;
            // The predefined objective is used while the team cannot change it, or while the stage
            // has not passed the 20% threshold.
            if (teamPredefinedStrategyIndex > 0 && (!teamHasPredefinedStrategyButCanChangeIt || !stageOnWhichPredefinedStrategyCanBeChanged))
            {

                selectedObjective = GameDataManager.Instance.AIObjectiveStaticDataList.Find(o => o.Type == teamPredefinedStrategy);
            }
            else if (executorStrategy == null || !isTeamTimeTrial)
            {
                selectedObjective = AIManager.SelectObjectiveForTeam(Data, GameplayController.Instance.Map.EtapeData);
            }

            if (selectedObjective != null)
            {
                //next we need the new strategy executor
                Cyclist executor = null;
                if (teamPredefinedStrategyIndex > 0 && (!teamHasPredefinedStrategyButCanChangeIt || !stageOnWhichPredefinedStrategyCanBeChanged))
                {
                    executor = teamPredefinedStrategyExecutor;
                }
                else
                {
                    CyclistData executorData = AIManager.SelectStrategyExecutor(selectedObjective, Data.Cyclists);
                    // The executor is chosen on the data level and then matched back to the live
                    // Cyclist by its data reference.
                    executor = Cyclists.Find(c => c.Data == executorData);
                }

                // now we need to distribute the new strategies to the cyclists - // only if the strategy executor has changed because the strategytaker might have changed but the executor not
                if (executorStrategy == null || (selectedObjective.Type != executorStrategy.Objective.Type || executor != executorStrategy.GetCyclist()))
                {
                    // Redistribution happens only when the objective type or executor actually
                    // differs, so an unchanged plan is not reset every cycle.
                    AssignStrategiesToTheTeamMembers(executor, selectedObjective);
                }
            }
        }
    }
    #endregion

    public void CalculateValuesForInactives()
    {
        // Only the first two inactive riders are given times, and this needs at least three active
        // riders. With active times 100, 105 and 110, the first inactive gets 110 + 10 = 120 and
        // the second 110 + 5 = 115.
        if (InactiveCyclists.Count > 1)
        {
            List<Cyclist> OrderedActives = Cyclists.OrderBy(c => c.VirtualTotalTime).ToList();
            InactiveCyclists[0].VirtualTotalTime = OrderedActives[2].VirtualTotalTime + (OrderedActives[2].VirtualTotalTime - OrderedActives[0].VirtualTotalTime);
            InactiveCyclists[1].VirtualTotalTime = OrderedActives[2].VirtualTotalTime + (OrderedActives[2].VirtualTotalTime - OrderedActives[1].VirtualTotalTime);
        }
    }

    /// <summary>
    /// Adds sprint and mountain points of active and inactive riders alike.
    /// </summary>
    public int MultiplayerPoints()
    {
        int points = 0;
        foreach (Cyclist cyclist in Cyclists)
        {
            points += cyclist.VirtualSprintPoints;
            points += cyclist.VirtualMountainPoints;
        }

        foreach (Cyclist inacCyclist in InactiveCyclists)
        {
            points += inacCyclist.VirtualSprintPoints;
            points += inacCyclist.VirtualMountainPoints;
        }

        return points;
    }

    public float TotalVirtualTime()
    {
        float time = 0;
        for (int i = 0; i < Cyclists.Count; i++)
        {
            time += Cyclists[i].VirtualTotalTime;
        }

        if (InactiveCyclists.Count > 0)
        {
            // Inactive times are recomputed from the current active times before being added, so
            // the total reflects the latest positions.
            CalculateValuesForInactives();
            for (int i = 0; i < InactiveCyclists.Count; i++)
            {
                time += InactiveCyclists[i].VirtualTotalTime;
            }
        }
        return time;
    }

    /// <summary>
    /// Checks active riders only; an empty team counts as finished.
    /// </summary>
    public bool EveryoneFinished()
    {
        for (int i = 0; i < Cyclists.Count; i++)
        {
            if (!Cyclists[i].Finished)
            {
                return false;
            }
        }
        return true;
    }
}
