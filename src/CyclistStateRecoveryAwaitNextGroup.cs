using UnityEngine;

/// <summary>
/// Eases off without spending force so the group behind catches up; completed once the rider
/// rides in the same group as that group's front rider.
/// </summary>
public class CyclistStateRecoveryAwaitNextGroup : CyclistState
{
    /// <summary>
    /// Share of the awaited group's speed the rider keeps while waiting.
    /// </summary>
    private const float WAITING_VELOCITY_FACTOR = 0.7f;

    private Cyclist awaitedCyclist;

    public CyclistStateRecoveryAwaitNextGroup(Cyclist cyclistReference)
        : base(cyclistReference)
    {
        action = CyclistActionType.RECOVER_AWAIT_NEXT_GROUP;
        forceFactor = 0f;
        wantedVelocityNotDependantOnSlopes = false;
        awaitedCyclist = FindAwaitedCyclist();
    }

    public override void UpdateState()
    {
        if (awaitedCyclist != null)
        {
            wantedVelocity = awaitedCyclist.Group.Velocity * WAITING_VELOCITY_FACTOR;
        }
        base.UpdateState();
    }

    public override bool IsPossible()
    {
        return awaitedCyclist != null;
    }

    protected override bool IsFailed()
    {
        return awaitedCyclist == null || awaitedCyclist.Finished;
    }

    protected override bool IsCompleted()
    {
        return awaitedCyclist != null && awaitedCyclist.Group == cyclist.Group;
    }

    protected override CyclistState GetFallbackState()
    {
        if (cyclist.Group.Type == GroupType.PELOTON)
            return new CyclistStateGroupMatchPace(cyclist);
        return new CyclistStateGroupShareEffort(cyclist);
    }

    /// <summary>
    /// The front rider of the next group behind the rider's group, or null when it rides in the
    /// last group.
    /// </summary>
    private Cyclist FindAwaitedCyclist()
    {
        int groupIndex = GameplayController.Instance.Groups.IndexOf(cyclist.Group);
        for (int i = groupIndex + 1; groupIndex >= 0 && i < GameplayController.Instance.Groups.Count; i++)
        {
            Group behindGroup = GameplayController.Instance.Groups[i];
            if (behindGroup.Cyclists.Count > 0 && !behindGroup.AllCyclistsFinished())
            {
                return behindGroup.Cyclists[0];
            }
        }
        return null;
    }

    public override string GetActionName()
    {
        if (cyclist.Group.Cyclists.Count <= 1)
            return CyclistStateHandler.GetActionOngoingNameWhenAloneInGroup(action);
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
