using UnityEngine;

/// <summary>
/// The last resort: rides on alone at a steady tempo, without a set force, to reach the finish.
/// Always possible and never ends by itself.
/// </summary>
public class CyclistStateRecoveryTryToFinishTheStage : CyclistState
{
    /// <summary>
    /// Share of Globals.DEFAULT_VELOCITY held on flat road; slopes lower or raise it.
    /// </summary>
    private const float TEMPO_VELOCITY_FACTOR = 0.75f;

    public CyclistStateRecoveryTryToFinishTheStage(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE;
        forceFactor = 0f;
        wantedVelocityNotDependantOnSlopes = false;
        wantedVelocity = Globals.DEFAULT_VELOCITY * TEMPO_VELOCITY_FACTOR;
    }

    public override bool IsPossible()
    {
        return this.cyclist.EnoughEnergyForAction(action);
    }

    public override string GetActionName()
    {
        if (cyclist.Group.Cyclists.Count <= 1)
            return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
