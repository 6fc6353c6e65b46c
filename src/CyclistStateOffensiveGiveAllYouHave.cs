using UnityEngine;

/// <summary>
/// All-out effort: full force until the gate being approached is passed, or for a limited time
/// when no gate is near. Leaves no shelter behind (see CyclistPhysicsHandler).
/// </summary>
public class CyclistStateOffensiveGiveAllYouHave : CyclistState
{
    /// <summary>
    /// Time limit in seconds of scaled game time when the effort is not aimed at a gate.
    /// </summary>
    public const float GIVE_ALL_YOU_HAVE_MAX_TIME = 30f;

    private bool startedApproachingAGate;
    private float timer;

    public CyclistStateOffensiveGiveAllYouHave(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE;
        forceFactor = 1f;
        wantedVelocityNotDependantOnSlopes = true;
        timer = GIVE_ALL_YOU_HAVE_MAX_TIME;
    }

    public override void OnEnterState()
    {
        startedApproachingAGate = cyclist.IsApproachingAGate();
        base.OnEnterState();
    }

    public override void UpdateState()
    {
        timer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return !this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsCompleted()
    {
        // Aimed at a gate, the effort lasts until the gate is behind; otherwise until the time
        // runs out.
        return startedApproachingAGate ? !cyclist.IsApproachingAGate() : timer <= 0;
    }

    protected override CyclistState GetFallbackStateInCaseOfSuccess()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
    }

    public override string GetActionName()
    {
        if (cyclist.Group.Cyclists.Count <= 1)
            return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
