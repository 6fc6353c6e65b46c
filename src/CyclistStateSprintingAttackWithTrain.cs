using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Launches a sprint train. Without a train leader the rider is the sprinter
/// (SPRINTING_ATTACK_WITH_TRAIN): it takes its train helpers (or free teammates of its group) as
/// SPRINTING_ATTACK_WITH_TRAIN_HELPER and rides in the wheel of the last one. The front helper
/// pulls at high force for PULL_TIME and then peels off; when no helper is left the sprinter
/// gives all it has.
/// </summary>
public class CyclistStateSprintingAttackWithTrain : CyclistState
{
    /// <summary>
    /// Seconds of scaled game time a helper pulls at the front before peeling off.
    /// </summary>
    public const float PULL_TIME = 10f;

    private const float PULLING_FORCE_FACTOR = 0.9f;

    private Cyclist trainLeader;
    private List<Cyclist> helpers = new List<Cyclist>();
    private float mapTileWidthCache;
    private float pullTimer;

    public CyclistStateSprintingAttackWithTrain(Cyclist cyclistReference, Cyclist _trainLeader = null)
        : base(cyclistReference)
    {
        trainLeader = _trainLeader;
        action = trainLeader == null ? CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN : CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER;
        forceFactor = 0f;
        wantedVelocityNotDependantOnSlopes = true;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
        pullTimer = PULL_TIME;
    }

    public override void OnEnterState()
    {
        if (trainLeader == null)
        {
            // The helpers of the train being built come first, then free teammates.
            List<Cyclist> candidates = FindTrainBuildingHelpers();
            if (candidates.Count < CyclistStateSprintingCreateTrain.MAX_TRAIN_HELPERS)
            {
                candidates.AddRange(CyclistStateSprintingCreateTrain.FindAvailableTeammates(cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER));
            }
            for (int i = 0; i < candidates.Count && i < CyclistStateSprintingCreateTrain.MAX_TRAIN_HELPERS; i++)
            {
                candidates[i].State = new CyclistStateSprintingAttackWithTrain(candidates[i], cyclist);
            }
            RefreshHelpers();
        }
        base.OnEnterState();
    }

    public override void UpdateState()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        if (trainLeader == null)
        {
            RefreshHelpers();
            if (helpers.Count > 0)
            {
                FollowWheel(helpers[helpers.Count - 1], deltaTime);
            }
        }
        else
        {
            CyclistStateSprintingAttackWithTrain leaderState = trainLeader.State as CyclistStateSprintingAttackWithTrain;
            int index = leaderState != null ? leaderState.helpers.IndexOf(cyclist) : 0;
            if (index <= 0)
            {
                forceFactor = PULLING_FORCE_FACTOR;
                pullTimer -= deltaTime;
            }
            else
            {
                forceFactor = 0f;
                FollowWheel(leaderState.helpers[index - 1], deltaTime);
            }
        }

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        if (trainLeader == null)
        {
            return this.cyclist.EnoughEnergyForAction(action) && (FindTrainBuildingHelpers().Count > 0 || CyclistStateSprintingCreateTrain.FindAvailableTeammates(cyclist, CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER).Count > 0);
        }
        return trainLeader.Group == cyclist.Group && IsLeadingAttack(trainLeader) && this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        if (trainLeader == null)
        {
            return !this.cyclist.EnoughEnergyForAction(action);
        }
        return !this.cyclist.EnoughEnergyForAction(action) || trainLeader.Group != cyclist.Group || !IsLeadingAttack(trainLeader);
    }

    protected override bool IsCompleted()
    {
        // The sprinter launches when the train is spent; a helper is done after its pull.
        return trainLeader == null ? helpers.Count == 0 : pullTimer <= 0;
    }

    protected override CyclistState GetFallbackStateInCaseOfSuccess()
    {
        if (trainLeader == null)
            return new CyclistStateOffensiveGiveAllYouHave(cyclist);
        return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
    }

    protected override CyclistState GetFallbackStateInCaseOfFailure()
    {
        if (trainLeader == null)
            return new CyclistStateRecoveryTryToFinishTheStage(cyclist);
        if (cyclist.Group.Type == GroupType.PELOTON)
            return new CyclistStateGroupMatchPace(cyclist);
        return new CyclistStateGroupShareEffort(cyclist);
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
    /// Rides 1.45 road widths behind the given rider, in its lane.
    /// </summary>
    private void FollowWheel(Cyclist wheel, float deltaTime)
    {
        float deltaPosition = (wheel.Position.x - mapTileWidthCache * 1.45f) - cyclist.Position.x;
        float velocityByDeltaPosition = deltaPosition / mapTileWidthCache * 5f * deltaTime + 1f;
        velocityByDeltaPosition = velocityByDeltaPosition < 0.8f ? 0.8f : velocityByDeltaPosition > 1.2f ? 1.2f : velocityByDeltaPosition;
        wantedVelocity = wheel.ForwardVelocity * velocityByDeltaPosition;
        cyclist.TargetLane = wheel.RoadLane;
    }

    private static bool IsLeadingAttack(Cyclist sprinter)
    {
        CyclistStateSprintingAttackWithTrain leaderState = sprinter.State as CyclistStateSprintingAttackWithTrain;
        return leaderState != null && leaderState.trainLeader == null;
    }

    /// <summary>
    /// Teammates building this rider's train, front rider first.
    /// </summary>
    private List<Cyclist> FindTrainBuildingHelpers()
    {
        Cyclist sprinter = cyclist;
        return sprinter.Team.Cyclists.FindAll(c => c.Group == sprinter.Group && c.State is CyclistStateSprintingCreateTrain && (c.State as CyclistStateSprintingCreateTrain).TrainLeader == sprinter)
            .OrderByDescending(c => c.Position.x).ToList();
    }

    /// <summary>
    /// The helpers still in the train, front rider first.
    /// </summary>
    private void RefreshHelpers()
    {
        Cyclist sprinter = cyclist;
        helpers = sprinter.Team.Cyclists.FindAll(c => c.Group == sprinter.Group && c.State is CyclistStateSprintingAttackWithTrain && (c.State as CyclistStateSprintingAttackWithTrain).trainLeader == sprinter)
            .OrderByDescending(c => c.Position.x).ToList();
    }
}
