using UnityEngine;

/// <summary>
/// Tries to reach front of the strong peloton at all times. Air resistance => 0
/// </summary>
public class CyclistStateGroupReachFrontOfTheGroup : CyclistState {
    /// <summary>
    /// Like match pace, except the index counts only riders with this action, and slot 5 lands on
    /// GroupBegining.
    /// </summary>
    private float mapTileWidthCache;
    private float updatePositionInGroupIndexTimer;
    private int positionInGroup;
    private bool reached;

    public CyclistStateGroupReachFrontOfTheGroup(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_REACH_FRONT;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        forceFactor = 0;

        wantedVelocityNotDependantOnSlopes = false;
    }

    /// <summary>
    /// Updates the wanted velocity by the assigned position at the front of the group.
    /// </summary>
    public override void UpdateState()
    {
        // This check happens before the timer is reduced below. So the index is computed on
        // the first update and whenever the timer is 0 or below.
        if (updatePositionInGroupIndexTimer <= 0)
        {
            updatePositionInGroupIndexTimer = 0.5f;
            positionInGroup = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_REACH_FRONT).IndexOf(cyclist);
        }

        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        updatePositionInGroupIndexTimer -= deltaTime;

        float assignedPositionInPeloton = (cyclist.Group.GroupBegining - (positionInGroup - 5) * mapTileWidthCache * 1.45f * 0.14f);
        float deltaPosition = (assignedPositionInPeloton - cyclist.Position.x);

        float velocityByDeltaPosition = deltaPosition / mapTileWidthCache * 5f * deltaTime + 1f;
        velocityByDeltaPosition = velocityByDeltaPosition < 0.8 ? 0.8f : velocityByDeltaPosition > 1.2 ? 1.2f : velocityByDeltaPosition;
        wantedVelocity = cyclist.Group.Velocity * velocityByDeltaPosition;

        // Set when the rider is within two road widths of the assigned slot. Completion never
        // reads it, so the action keeps going while in the peloton.
        reached = Mathf.Abs(deltaPosition) < mapTileWidthCache * 2;

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return cyclist.Group.Type == GroupType.PELOTON && this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        return cyclist.Group.Type != GroupType.PELOTON || !this.cyclist.EnoughEnergyForAction(action);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
