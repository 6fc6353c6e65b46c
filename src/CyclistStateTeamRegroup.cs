/*
 * Keeps a rider in a small group just ahead of a teammate so that the team rides together. The
 * rider registers in the target's RegroupingTeammates on entering and uses its index there to pick
 * one of two slots ahead. It never completes, so it leaves only through IsFailed.
 */
using UnityEngine;
using System.Linq;

public class CyclistStateTeamRegroup : CyclistState {
	const int MAX_TEAMMATES_DISTANCE_IN_BICYCLE_LENGTH = 2;
	Cyclist targetCyclist;
	float mapTileWidthCache;

	public CyclistStateTeamRegroup (Cyclist cyclistReference, Cyclist _targetCyclist = null) : base (cyclistReference) {
		action = CyclistActionType.TEAM_REGROUP;
		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
		wantedVelocityNotDependantOnSlopes = true;
		targetCyclist = _targetCyclist;
	}

	public override void OnEnterState () {
		if (targetCyclist != null) {
			targetCyclist.RegroupingTeammates.Add(cyclist);
		}
		base.OnEnterState();
	}

	public override void UpdateState () {
		float secondsPassed = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();

		// Indexes alternate between two slots: with three registered, indexes 0 and 2 aim 2.6 tile
		// widths ahead of the target and index 1 aims 1.3. A single registered rider aims 1.3
		// ahead. targetCyclist must be non-null here.
		int registeredIndex = targetCyclist.RegroupingTeammates.IndexOf(cyclist) % MAX_TEAMMATES_DISTANCE_IN_BICYCLE_LENGTH;
		float targetPosition = targetCyclist.Position.x + ((float)Mathf.Min(targetCyclist.RegroupingTeammates.Count, MAX_TEAMMATES_DISTANCE_IN_BICYCLE_LENGTH) - registeredIndex) * mapTileWidthCache * 1.3f;
		float distanceFromTarget = targetPosition - cyclist.Position.x;
		float speedMultiplier = (distanceFromTarget / mapTileWidthCache) * 5 * secondsPassed + 1.05f;
		speedMultiplier = speedMultiplier < 0.8f ? 0.8f : speedMultiplier > 1.2f ? 1.2f : speedMultiplier;
		wantedVelocity = targetCyclist.ForwardVelocity * speedMultiplier;


		// For a non-negative AssignedId, this spreads riders over the target's lane and its two
		// neighbours, at an offset of -1, 0 or +1.
		cyclist.TargetLane = targetCyclist.RoadLane + (cyclist.AssignedId % 3 - 1);
		base.UpdateState();
	}

	public override bool IsPossible () {
		return targetCyclist != null && cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsFailed () {
		return targetCyclist == null || targetCyclist.Group != cyclist.Group || targetCyclist.IsOffensive() || !cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsCompleted () {
		return false;
	}

	public override void OnExitState () {
		cyclist.TargetLane = -1;
		if (targetCyclist != null) {
			// Clears every registered teammate, not only this rider.
			targetCyclist.RegroupingTeammates.Clear();
		}
		
		base.OnExitState();
	}

	public override string GetActionName(){
		if (forceFactor > 0) {
			return CyclistStateHandler.GetActionReachingName(action);
		} else {
			return CyclistStateHandler.GetActionOngoingName(action);
		}
	}
}
