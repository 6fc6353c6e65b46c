public class CyclistTeammateFlatGetMountainPointsStrategyHandler : CyclistTeammateStrategyHandler
{
    public CyclistTeammateFlatGetMountainPointsStrategyHandler(Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist _leader)
        : base(cyclist, objective, poi, rival, _leader) { }

    public override void RevalidateAction(bool actionFinished = false)
    {
        // While escorting or preparing a gate attack with the team helper, the current action is
        // left untouched.
        bool specialScenario = false;
        switch (cyclist.State.GetActionType())
        {
            case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
            case CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM_HELPER:
                specialScenario = true;
            break;
        }

        if (!specialScenario)
        {
            // Compares GroupType values: any group ranked above CHASE counts as cut off from the
            // pack.
            if (cyclist.Group.Type > GroupType.CHASE)
            {
                if (cyclist.State.GetActionType () != CyclistActionType.RECOVER_AWAIT_NEXT_GROUP)
                {
                    CyclistState.MakeAction(cyclist, CyclistActionType.RECOVER_AWAIT_NEXT_GROUP);
                }
                // If what happened is that he was put in a group that allowed him to catch the main one
                // we already are in RECOVER, wait until next iteration to decide one of the other choices.
                return;
            }

            // Groups at or below CHASE other than PELOTON keep their current action.
            if (cyclist.Group.Type == GroupType.PELOTON && cyclist.State.GetActionType () != CyclistActionType.GROUP_MATCH_PACE)
            {
                CyclistState.MakeAction(cyclist, CyclistActionType.GROUP_MATCH_PACE);
            }
        }
    }
}
