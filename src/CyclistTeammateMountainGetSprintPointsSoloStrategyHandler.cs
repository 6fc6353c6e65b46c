/// <summary>
/// Revalidates a teammate's action: the two team-helper offensive actions stay as they are;
/// otherwise a rider whose group type ranks after CHASE waits for the next group, and a peloton
/// rider matches pace.
/// </summary>
public class CyclistTeammateMountainGetSprintPointsSoloStrategyHandler : CyclistTeammateStrategyHandler
{
    public CyclistTeammateMountainGetSprintPointsSoloStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival, _leader) { }

    public override void RevalidateAction(bool actionFinished = false)
    {
        bool specialScenario = false;
        switch (cyclist.State.GetActionType())
        {
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM_HELPER:
                specialScenario = true;
            break;
        }

        if (!specialScenario) {
            // Fast catch if you fell out of the peloton...
            if (cyclist.Group.Type > GroupType.CHASE) {
                if (cyclist.State.GetActionType () != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP) {
                    CyclistState.MakeAction(cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
                }
                // Returning skips the peloton check, so recovery stands until a later call sees a
                // different group.
                return;
            }
            // Groups at or before CHASE other than the peloton keep their current action.
            if (cyclist.Group.Type == GroupType.PELOTON && cyclist.State.GetActionType () != CyclistActionType.GROUP_MATCH_PACE)
            {
                CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_MATCH_PACE);
            }
        }
    }
}
