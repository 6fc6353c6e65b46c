using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A sprint in two roles. Without a sprinter to ride for, the rider sprints behind someone
/// (SPRINTING_SPRINT_BEHIND_SOMEONE): a free teammate of its group becomes its lead-out, or else it
/// takes the wheel of the nearest rider ahead; once the wheel is spent or passed it gives all it
/// has. With a sprinter, the rider is the lead-out (SPRINTING_SPRINT_FOR_SOMEONE) and rides at full
/// force in front of it for LEAD_OUT_MAX_TIME.
/// </summary>
public class CyclistStateSprintingSprintWithSomeone : CyclistState
{
    /// <summary>
    /// Seconds of scaled game time a lead-out rides at full force.
    /// </summary>
    public const float LEAD_OUT_MAX_TIME = 15f;

    /// <summary>
    /// A wheel ahead is taken only within this many road widths.
    /// </summary>
    private const float MAX_WHEEL_DISTANCE_IN_ROAD_WIDTHS = 15f;

    private Cyclist sprinter;
    private Cyclist wheel;
    private bool wheelIsTeammateLeadOut;
    private float mapTileWidthCache;
    private float timer;

    public CyclistStateSprintingSprintWithSomeone(Cyclist cyclistReference, Cyclist _sprinter = null)
        : base(cyclistReference)
    {
        sprinter = _sprinter;
        action = sprinter == null ? CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE : CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        timer = LEAD_OUT_MAX_TIME;

        if (sprinter == null)
        {
            forceFactor = 0f;
            wantedVelocityNotDependantOnSlopes = false;
            wheel = FindWheel();
        }
        else
        {
            forceFactor = 1f;
            wantedVelocityNotDependantOnSlopes = true;
        }
    }

    /// <summary>
    /// The rider this lead-out sprints for; null for a sprinter.
    /// </summary>
    public Cyclist Sprinter { get { return sprinter; } }

    public override void OnEnterState()
    {
        if (sprinter == null && wheel != null && wheel.Team == cyclist.Team && !wheel.IsOffensive() && !wheel.IsInTeamAction())
        {
            wheel.State = new CyclistStateSprintingSprintWithSomeone(wheel, cyclist);
            wheelIsTeammateLeadOut = IsLeadingOutFor(wheel, cyclist);
        }
        base.OnEnterState();
    }

    public override void UpdateState()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        if (sprinter == null)
        {
            if (wheel != null)
            {
                float deltaPosition = (wheel.Position.x - mapTileWidthCache * 1.45f) - cyclist.Position.x;
                float velocityByDeltaPosition = deltaPosition / mapTileWidthCache * 5f * deltaTime + 1f;
                velocityByDeltaPosition = velocityByDeltaPosition < 0.3f ? 0.3f : velocityByDeltaPosition > 1.2f ? 1.2f : velocityByDeltaPosition;
                wantedVelocity = wheel.ForwardVelocity * velocityByDeltaPosition;
                cyclist.TargetLane = wheel.RoadLane;
            }
        }
        else
        {
            timer -= deltaTime;
        }

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        if (sprinter == null)
        {
            return wheel != null && this.cyclist.EnoughEnergyForAction(action);
        }
        return sprinter.Group == cyclist.Group && !sprinter.Finished && this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        if (sprinter == null)
        {
            return !this.cyclist.EnoughEnergyForAction(action);
        }
        return !this.cyclist.EnoughEnergyForAction(action) || sprinter.Group != cyclist.Group || !IsSprintingBehind(sprinter, cyclist);
    }

    protected override bool IsCompleted()
    {
        if (sprinter == null)
        {
            if (wheel == null || wheel.Group != cyclist.Group || wheel.Finished)
                return true;
            // A teammate lead-out is followed until it stops leading out; another rider's wheel
            // until the sprinter draws level with it.
            return wheelIsTeammateLeadOut ? !IsLeadingOutFor(wheel, cyclist) : wheel.Position.x <= cyclist.Position.x;
        }
        return timer <= 0;
    }

    protected override CyclistState GetFallbackStateInCaseOfSuccess()
    {
        if (sprinter == null)
            return new CyclistStateOffensiveGiveAllYouHave(cyclist);
        return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
    }

    public override void OnExitState()
    {
        cyclist.TargetLane = (int)RoadLane.NULL;
        base.OnExitState();
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }

    /// <summary>
    /// A free teammate of the rider's group (nearest first), or else the nearest rider ahead in
    /// the group within MAX_WHEEL_DISTANCE_IN_ROAD_WIDTHS.
    /// </summary>
    private Cyclist FindWheel()
    {
        List<Cyclist> teammates = CyclistStateSprintingCreateTrain.FindAvailableTeammates(cyclist, CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE);
        if (teammates.Count > 0)
        {
            return teammates[0];
        }

        Cyclist self = cyclist;
        return self.Group.Cyclists.FindAll(c => c != self && !c.Finished && c.Position.x > self.Position.x && c.Position.x - self.Position.x < mapTileWidthCache * MAX_WHEEL_DISTANCE_IN_ROAD_WIDTHS)
            .OrderBy(c => c.Position.x).FirstOrDefault();
    }

    private static bool IsLeadingOutFor(Cyclist leadOut, Cyclist sprinter)
    {
        CyclistStateSprintingSprintWithSomeone state = leadOut.State as CyclistStateSprintingSprintWithSomeone;
        return state != null && state.sprinter == sprinter;
    }

    private static bool IsSprintingBehind(Cyclist sprinter, Cyclist leadOut)
    {
        CyclistStateSprintingSprintWithSomeone state = sprinter.State as CyclistStateSprintingSprintWithSomeone;
        return state != null && state.sprinter == null && state.wheel == leadOut;
    }
}
