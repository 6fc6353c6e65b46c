/*
 * Keeps a cyclist in a peloton at a slot derived from its index in the group's cyclist list, by
 * nudging its wanted velocity around the group's velocity. Each update refreshes the index every
 * two seconds of game time, turns the distance to the slot into a speed factor, and then lets the
 * base class check for failure. The action never completes: it fails once the group is no longer a
 * peloton or the cyclist lacks energy, and then falls back to sharing effort.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// Tries to match pace with strong peloton at all times. Air resistance => 0
/// </summary>
public class CyclistStateGroupMatchPace : CyclistState {
    private float mapTileWidthCache;
    /// <summary>
    /// Starts at 0, so the first update drives it negative and reads the index at once.
    /// </summary>
    private float updatePositionInGroupIndexTimer;
    private int positionInGroup;

    public CyclistStateGroupMatchPace(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_MATCH_PACE;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        forceFactor = 0;
        wantedVelocityNotDependantOnSlopes = false;
    }

    /// <summary>
    /// Updates the wanted velocity by the assigned position in the group.
    /// </summary>
    public override void UpdateState()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        updatePositionInGroupIndexTimer -= deltaTime;

        if (updatePositionInGroupIndexTimer <= 0)
        {
            updatePositionInGroupIndexTimer = 2f;
            positionInGroup = cyclist.Group.Cyclists.IndexOf(cyclist);
        }

        // Index 6 sits exactly at GroupBegining; each step is 0.203 tile widths. Index 0 is 1.218
        // widths ahead of it, and index 10 is 0.812 widths behind.
        float assignedPositionInPeloton = (cyclist.Group.GroupBegining - (positionInGroup - 6) * mapTileWidthCache * 1.45f * 0.14f);
        float deltaPosition = (assignedPositionInPeloton - cyclist.Position.x);

        // Example: 2 widths behind the slot with deltaTime 0.02 gives 2*5*0.02+1 = 1.2. The clamp
        // keeps the factor within 0.8 to 1.2 of the group's velocity.
        float velocityByDeltaPosition = deltaPosition / mapTileWidthCache * 5f * deltaTime + 1f;
        velocityByDeltaPosition = velocityByDeltaPosition < 0.8 ? 0.8f : velocityByDeltaPosition > 1.2 ? 1.2f : velocityByDeltaPosition;
        wantedVelocity = cyclist.Group.Velocity * velocityByDeltaPosition;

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

    Cyclist FindTargetCyclist()
    {
        // Looks for other teammates in the same group whose state is ABSENCE_OF_ACTION, and
        // returns the frontmost one only if it is ahead of this cyclist.
        var result = cyclist.Team.Cyclists.FindAll(c => c.Group == cyclist.Group && c.State.GetActionType() == CyclistActionType.ABSENCE_OF_ACTION && c != cyclist);
        if (result.Count > 0)
        {
            result = result.OrderByDescending(c => c.Position.x).ToList();
            Cyclist candidate = result[0];
            if (candidate.Position.x < this.cyclist.Position.x) return null;
            return candidate;
        }
        return null;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
