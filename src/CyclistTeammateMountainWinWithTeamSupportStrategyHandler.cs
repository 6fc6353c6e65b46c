/*
 * Chooses the action of a teammate supporting a team mountain-win plan. Each revalidation keeps
 * either of two team-helper actions; otherwise it reacts to the team's strategy executor: recover
 * and finish once the executor attacks, wait or follow when in another group, or regroup when
 * together.
 */
using UnityEngine;

public class CyclistTeammateMountainWinWithTeamSupportStrategyHandler : CyclistTeammateStrategyHandler
{
    public CyclistTeammateMountainWinWithTeamSupportStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader) : base(cyclist, objective, poi, rival, _leader)
    {
    }

    public override void RevalidateAction(bool actionFinished = false)
    {
        // With no executor, nothing changes.
        bool keepIt = false;
        switch (cyclist.State.GetActionType())
        {
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM_HELPER:
                keepIt = true;
                break;
        }

        if (!keepIt)
        {
            // When the executor is giving everything or trying to escape, this rider stops helping
            // and only tries to finish the stage.
            if (cyclist.Team.StrategyExecutor != null && (cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE || cyclist.Team.StrategyExecutor.State.GetActionType() == CyclistActionType.OFFENSIVE_TRY_ESCAPE))
            {
                // Each branch checks the current action first, so an action already running is not
                // issued again.
                if (cyclist.State.GetActionType() != CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE)
                {
                    CyclistState.MakeAction(cyclist, CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE);
                }
            }
            else if (cyclist.Team.StrategyExecutor != null && cyclist.Team.StrategyExecutor.Group != cyclist.Group)
            {
                // Compares x positions: a greater executor x means awaiting the next group; equal
                // or smaller x means following the escape.
                if (cyclist.Team.StrategyExecutor.Position.x > cyclist.Position.x)
                {
                    if (cyclist.State.GetActionType() != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
                    {
                        CyclistState.MakeAction(cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
                    }
                }
                else
                {
                    if (cyclist.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE)
                    {
                        CyclistState.MakeAction(cyclist, CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE);
                    }
                }
            }
            else if (cyclist.Team.StrategyExecutor != null)
            {
                // The executor shares this rider's group here, so the team regroups.
                if (cyclist.State.GetActionType() != CyclistActionType.TEAM_REGROUP)
                {
                    CyclistState.MakeAction(cyclist, CyclistActionType.TEAM_REGROUP);
                }
            }
        }
    }
}
