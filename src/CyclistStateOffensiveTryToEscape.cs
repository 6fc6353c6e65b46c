using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attacks out of the current group on the side of the road and rides hard until it rides in a
/// group of its own ahead of the riders it left (groups split at GROUPS_SPLITTING_GAP); fails on
/// low energy or after a time limit.
/// </summary>
public class CyclistStateOffensiveTryToEscape : CyclistState
{
    /// <summary>
    /// Time limit in seconds of scaled game time. The action fails when it runs out.
    /// </summary>
    public const float TRY_ESCAPE_MAX_TIME = 30f;

    private float timer;

    /// <summary>
    /// The riders of the group the attack started from, taken when the state is entered.
    /// </summary>
    private List<Cyclist> leftBehindCyclists = new List<Cyclist>();

    public CyclistStateOffensiveTryToEscape(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.OFFENSIVE_TRY_ESCAPE;
        forceFactor = 0.85f;
        wantedVelocityNotDependantOnSlopes = true;
        TryToRideOnLeftSideOfTheRoad = true;
        timer = TRY_ESCAPE_MAX_TIME;
    }

    public override void OnEnterState()
    {
        leftBehindCyclists = cyclist.Group.Cyclists.FindAll(c => c != cyclist);
        base.OnEnterState();
    }

    public override void UpdateState()
    {
        timer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        base.UpdateState();
    }

    public override bool IsPossible()
    {
        // There has to be a group to escape from.
        return cyclist.Group.Cyclists.Count > 1 && this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return !this.cyclist.EnoughEnergyForAction(action) || timer <= 0;
    }

    protected override bool IsCompleted()
    {
        // Done once the groups have split: no rider of the group left rides in the escapee's
        // group or ahead of it. A rider that follows to the wheel keeps the escape going;
        // finished riders do not count.
        for (int i = 0; i < leftBehindCyclists.Count; i++)
        {
            Cyclist c = leftBehindCyclists[i];
            if (!c.Finished && (c.Group == cyclist.Group || c.Position.x > cyclist.Position.x))
            {
                return false;
            }
        }
        return true;
    }

    protected override CyclistState GetFallbackStateInCaseOfSuccess()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    public override string GetActionName()
    {
        if (cyclist.Group.Cyclists.Count <= 1)
            return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
