/// <summary>
/// Revalidates a teammate's action: the two team-helper offensive actions are left alone; otherwise
/// a rider whose group type ranks after CHASE is set to await the next group, and a peloton rider
/// is set to match pace.
/// </summary>
public class CyclistTeammateFlatGetSprintPointsSoloStrategyHandler : CyclistTeammateStrategyHandler
{
    public CyclistTeammateFlatGetSprintPointsSoloStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival, _leader) { }

    public override void RevalidateAction(bool actionFinished = false)
    {
        bool specialScenario = false;
        // Either helper action makes this call a no-op, so this handler never overrides them.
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
                // Issued only when different, so repeated calls do not restart the action.
                if (cyclist.State.GetActionType () != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP) {
                    CyclistState.MakeAction(cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
                }
                return;
            }
            if (cyclist.Group.Type == GroupType.PELOTON && cyclist.State.GetActionType () != CyclistActionType.GROUP_MATCH_PACE)
            {
                CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_MATCH_PACE);
            }
        }
    }
}
