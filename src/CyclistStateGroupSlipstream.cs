/*
 * Makes a cyclist outside a peloton ride 1.45 tile widths behind a chosen groupmate, copying that
 * rider's lane and scaling that rider's speed. The rider to follow is chosen in the constructor.
 * It is chosen again every 1.5 seconds of game time, with the current rider preferred. The search
 * avoids sprint helpers, and it avoids riders already followed by another slipstreamer. It also
 * avoids riders sharing effort, unless they are last in that rotation. The action never completes.
 * It fails when there is no rider to follow, when the gap reaches 15 tile widths, or when either
 * cyclist lacks energy. On failure it falls back to sharing effort.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CyclistStateGroupSlipstream : CyclistState
{
    private const float updateTime = 1.5f;

    protected Cyclist slipstreamedCyclist;
    protected float mapTileWidthCache;

    private float updateTimer = updateTime;

    public CyclistStateGroupSlipstream(Cyclist cyclistReference) : base(cyclistReference)
    {
        action = CyclistActionType.GROUP_SLIPSTREAM;
        wantedVelocityNotDependantOnSlopes = false;
        forceFactor = 0f;

        mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;

        //find whose back to suck the wind too
        slipstreamedCyclist = FindCyclistToWheelSuck();
    }

    public override void UpdateState()
    {
        float deltaTime = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

        if (slipstreamedCyclist != null)
        {
            // The timer only runs while there is a rider to follow. Adding the period back,
            // instead of resetting it, keeps any overshoot from the frame.
            updateTimer -= deltaTime;
            if (updateTimer <= 0)
            {
                updateTimer += updateTime;
                slipstreamedCyclist = FindCyclistToWheelSuck(slipstreamedCyclist);
            }

            // If the search finds nobody, wantedVelocity keeps its last value, and IsFailed then
            // switches the state in base.UpdateState.
            if (slipstreamedCyclist != null)
            {
                float assignedPositionBehindSlipstreamedCyclist = (slipstreamedCyclist.Position.x - mapTileWidthCache * 1.45f);
                float deltaPosition = (assignedPositionBehindSlipstreamedCyclist - cyclist.Position.x);

                float followSlipstreamedCyclistVelocity = deltaPosition / mapTileWidthCache * 5f * deltaTime + 1f;
                // The lower bound of 0.3, lower than the group states' 0.8, lets a cyclist that is
                // too close drop back quickly.
                followSlipstreamedCyclistVelocity = followSlipstreamedCyclistVelocity < 0.3 ? 0.3f : followSlipstreamedCyclistVelocity > 1.2 ? 1.2f : followSlipstreamedCyclistVelocity;
                wantedVelocity = slipstreamedCyclist.ForwardVelocity * followSlipstreamedCyclistVelocity;

                cyclist.TargetLane = slipstreamedCyclist.RoadLane;
            }
        }

        base.UpdateState();
    }

    public override bool IsPossible()
    {
        // The followed rider must have enough energy for GROUP_SHARE_EFFORT, not merely for
        // slipstreaming.
        return (slipstreamedCyclist != null) && (Mathf.Abs(slipstreamedCyclist.Position.x - cyclist.Position.x) < mapTileWidthCache * 15f) && this.cyclist.EnoughEnergyForAction(action) && slipstreamedCyclist.EnoughEnergyForAction(CyclistActionType.GROUP_SHARE_EFFORT);
    }

    protected override bool IsFailed()
    {
        return slipstreamedCyclist == null || Mathf.Abs(slipstreamedCyclist.Position.x - cyclist.Position.x) >= mapTileWidthCache * 15f || !this.cyclist.EnoughEnergyForAction(action) || !slipstreamedCyclist.EnoughEnergyForAction(CyclistActionType.GROUP_SHARE_EFFORT);
    }

    protected override bool IsCompleted()
    {
        return false;
    }

    /// <summary>
    /// Both success and failure end up here. Since IsCompleted is always false, only failure
    /// reaches it in practice.
    /// </summary>
    protected override CyclistState GetFallbackState()
    {
        return new CyclistStateGroupShareEffort(cyclist);
    }

    public override void OnExitState()
    {
        cyclist.TargetLane = (int)RoadLane.NULL;
    }

    /// <summary>
    /// Finds the cyclist to follow in the group, preferring the given cyclist, teammates and the closest cyclist ahead.
    /// </summary>
    /// <returns></returns>
    protected virtual Cyclist FindCyclistToWheelSuck(Cyclist preferedCyclist = null)
    {
        // In a peloton the search always returns null, so the action is impossible there.
        if (cyclist.Group.Type != GroupType.PELOTON)
        {
            List<Cyclist> target = cyclist.Group.Cyclists.FindAll(c => c != cyclist && c.State.GetActionType() != CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER && c.State.GetActionType() != CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER && c.State.GetActionType() != CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE);
            if (target != null &&  target.Count > 0)
            {
                // The sort key is: 100000 unless preferred, plus 50000 if already slipstreaming,
                // plus 10000 if on another team, plus the distance to a point 1.3 widths ahead. A
                // preferred rival slipstreamer 2 widths off scores 60001.3. It beats a
                // non-preferred teammate at 100000 plus its distance.
                target = target.OrderBy(c => (c == preferedCyclist ? 0 : 100000) + (c.State.GetActionType() != CyclistActionType.GROUP_SLIPSTREAM ? 0 : 50000) + ((c.Team == cyclist.Team ? 0 : 10000) + Mathf.Abs(c.Position.x - (cyclist.Position.x + mapTileWidthCache * 1.3f)))).ToList(); // Order by the distance between the back cyclist. 


                List<Cyclist> sharingEffortCyclists = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_SHARE_EFFORT); //this is in order
                List<Cyclist> slipstreamCyclists = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.GROUP_SLIPSTREAM);

                for (int i = 0; i < target.Count; i++)
                {
                    bool doesntBelongToExcludedGroups = true;

                    for (int j = 0; j < sharingEffortCyclists.Count; j++)
                    {
                        // A rider sharing effort may only be followed if it is last in its
                        // rotation, ignoring this cyclist when checking that.
                        doesntBelongToExcludedGroups = doesntBelongToExcludedGroups && (target[i] != sharingEffortCyclists[j] || (sharingEffortCyclists[j].State as CyclistStateGroupShareEffort).IsLast(this.cyclist));
                        if (!doesntBelongToExcludedGroups) break;
                    }

                    if (!doesntBelongToExcludedGroups) continue;

                    for (int k = 0; k < slipstreamCyclists.Count; k++)
                    {
                        if (slipstreamCyclists[k] != this.cyclist)
                        {
                            // A rider already being followed by another slipstreamer is skipped,
                            // so each rider has at most one follower from this search.
                            doesntBelongToExcludedGroups = doesntBelongToExcludedGroups && target[i] != (slipstreamCyclists[k].State as CyclistStateGroupSlipstream).GetSlipstreamedCyclist();
                            if (!doesntBelongToExcludedGroups) break;
                        }
                    }

                    // Candidates are checked in sorted order, so the best-ranked rider that passes
                    // both exclusions wins.
                    if (doesntBelongToExcludedGroups) return target[i];
                }
            }
        }
        return null;
    }

    public Cyclist GetSlipstreamedCyclist()
    {
        return this.slipstreamedCyclist;
    }

    public override string GetActionName()
    {
        return CyclistStateHandler.GetActionOngoingName(action);
    }
}
