using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Builds a sprint train at the front of the group. Without a train leader the rider is the
/// sprinter (SPRINTING_CREATE_TRAIN): on entering it takes up to MAX_TRAIN_HELPERS teammates of
/// its group as helpers (SPRINTING_CREATE_TRAIN_HELPER), who line up in front of it in its lane.
/// The train rides at the front without a set force; SPRINTING_ATTACK_WITH_TRAIN launches it.
/// </summary>
public class CyclistStateSprintingCreateTrain : CyclistState
{
    public const int MAX_TRAIN_HELPERS = 3;

    private Cyclist trainLeader;
    private List<Cyclist> helpers = new List<Cyclist>();
    private float mapTileWidthCache;

    public CyclistStateSprintingCreateTrain(Cyclist cyclistReference, Cyclist _trainLeader = null)
        : base(cyclistReference)
    {
        trainLeader = _trainLeader;
        action = trainLeader == null ? CyclistActionType.SPRINTING_CREATE_TRAIN : CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER;
        forceFactor = 0f;
        wantedVelocityNotDependantOnSlopes = false;
        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
    }

    /// <summary>
    /// The sprinter this rider builds the train for; null for the sprinter itself.
    /// </summary>
    public Cyclist TrainLeader { get { return trainLeader; } }

    public override void OnEnterState()
    {
        if (trainLeader == null)
        {
            List<Cyclist> candidates = FindAvailableTeammates(cyclist, CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER);
            for (int i = 0; i < candidates.Count && i < MAX_TRAIN_HELPERS; i++)
            {
                candidates[i].State = new CyclistStateSprintingCreateTrain(candidates[i], cyclist);
            }
            RefreshHelpers();
        }
        base.OnEnterState();
    }

    public override void UpdateState()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
        float targetPosition;
        float referenceVelocity;

        if (trainLeader == null)
        {
            RefreshHelpers();
            // The sprinter holds the front of the group, one road width ahead of its counted
            // beginning.
            targetPosition = cyclist.Group.GroupBegining + mapTileWidthCache;
            referenceVelocity = cyclist.Group.Velocity;
            cyclist.TargetLane = (int)RoadLane.CENTER_RIGHT;
        }
        else
        {
            // Helpers line up in front of the sprinter, 1.45 road widths apart, in its lane.
            CyclistStateSprintingCreateTrain leaderState = trainLeader.State as CyclistStateSprintingCreateTrain;
            int index = leaderState != null ? leaderState.helpers.IndexOf(cyclist) : 0;
            targetPosition = trainLeader.Position.x + (index + 1) * mapTileWidthCache * 1.45f;
            referenceVelocity = trainLeader.ForwardVelocity;
            cyclist.TargetLane = trainLeader.RoadLane;
        }

        float velocityByDeltaPosition = (targetPosition - cyclist.Position.x) / mapTileWidthCache * 5f * deltaTime + 1f;
        velocityByDeltaPosition = velocityByDeltaPosition < 0.8f ? 0.8f : velocityByDeltaPosition > 1.2f ? 1.2f : velocityByDeltaPosition;
        wantedVelocity = referenceVelocity * velocityByDeltaPosition;

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        if (trainLeader == null)
        {
            return this.cyclist.EnoughEnergyForAction(action) && FindAvailableTeammates(cyclist, CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER).Count > 0;
        }
        return trainLeader.Group == cyclist.Group && IsLeadingTrain(trainLeader, cyclist) && this.cyclist.EnoughEnergyForAction(action);
    }

    protected override bool IsFailed()
    {
        if (trainLeader == null)
        {
            return !this.cyclist.EnoughEnergyForAction(action) || helpers.Count == 0;
        }
        return !this.cyclist.EnoughEnergyForAction(action) || trainLeader.Group != cyclist.Group || !IsLeadingTrain(trainLeader, cyclist);
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    protected override CyclistState GetFallbackState()
    {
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
    /// Teammates of the rider's group free to help: not finished, not attacking, not already in a
    /// team action and with energy for the helper action; nearest to the rider first.
    /// </summary>
    public static List<Cyclist> FindAvailableTeammates(Cyclist cyclist, CyclistActionType helperAction)
    {
        return cyclist.Team.Cyclists.FindAll(c => c != cyclist && c.Group == cyclist.Group && !c.Finished && !c.IsOffensive() && !c.IsInTeamAction() && c.EnoughEnergyForAction(helperAction))
            .OrderBy(c => Mathf.Abs(c.Position.x - cyclist.Position.x)).ToList();
    }

    /// <summary>
    /// Whether the sprinter is building a train; a helper stays one only while it is.
    /// </summary>
    private static bool IsLeadingTrain(Cyclist sprinter, Cyclist helper)
    {
        CyclistStateSprintingCreateTrain leaderState = sprinter.State as CyclistStateSprintingCreateTrain;
        return leaderState != null && leaderState.trainLeader == null;
    }

    private void RefreshHelpers()
    {
        Cyclist sprinter = cyclist;
        helpers = sprinter.Team.Cyclists.FindAll(c => c.Group == sprinter.Group && c.State is CyclistStateSprintingCreateTrain && (c.State as CyclistStateSprintingCreateTrain).trainLeader == sprinter);
    }
}
