/*
 * Coordinates a team train that chases down a rider ahead. The leader state is built without a
 * team leader. It picks its target through CyclistStateOffensiveFollowEscape and, on entering,
 * switches eligible teammates in its group into helper states that point back at it. Helpers read
 * the helper list from the leader's state rather than keeping their own. On each update, the rider
 * first in that list pulls at the default force and everyone else sets a wanted velocity to hold a
 * slot behind it; the leader re-ranks helpers every second of game time and releases them when it
 * exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CyclistStateOffensiveFollowEscapeWithTeam : CyclistState {
	const float MINIMUM_SPEED_RELATIVE_TO_PELOTON_SPEED = 0.96f;
	const float MAXIMUM_SPEED_RELATIVE_TO_PELOTON_SPEED = 1.8f;
	const float UPDATE_TIME = 1f;

	float updateTimer;

	protected Cyclist teamLeader;
	protected CyclistStateOffensiveFollowEscapeWithTeam teamLeaderState;
	public List<Cyclist> _helpingCyclists;
	/// <summary>
	/// Slot counted behind the front helper: helpers get 0 to n-1 and the leader gets n, so it
	/// rides at the back.
	/// </summary>
	public int PositionInTrain;
	float mapTileWidthCache;
	Cyclist targetCyclist;
	float defaultForceFactor;
	bool actionStartedInPeloton;

	public CyclistStateOffensiveFollowEscapeWithTeam (Cyclist cyclistReference, Cyclist _teamLeader = null, Cyclist _targetCyclist = null) : base (cyclistReference) {
		action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM;
		defaultForceFactor = 0.78f;
		forceFactor = defaultForceFactor;
		wantedVelocityNotDependantOnSlopes = true;

		teamLeader = _teamLeader;
		// Helpers cache the leader's state so HelpingCyclists can share its list; this is null
		// when the leader is in any other kind of state.
		teamLeaderState = teamLeader != null ? teamLeader.State as CyclistStateOffensiveFollowEscapeWithTeam : null;
		actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;

		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
		updateTimer = UPDATE_TIME;

		if (!isLeader) { //It is basically a helper
			targetCyclist = _targetCyclist;
		} else { //It is me, the leader
			targetCyclist = CyclistStateOffensiveFollowEscape.FindFollowEscapeTargetCyclist(cyclistReference);
			if (targetCyclist != null) {
				// A provisional list of candidates, so IsPossible can pass before any teammate has
				// been switched into a helper state.
				HelpingCyclists = FindPossibleHelpingCyclists();
			}
		}
	}

	public List<Cyclist> HelpingCyclists {
		get {
			if (isLeader) {
				return _helpingCyclists;
			} else {
				if (teamLeaderState != null) {
					return teamLeaderState.HelpingCyclists;
				} else {
					return null;
				}
			}
		} set {
			_helpingCyclists = value;
		}
	}

	bool isLeader {
		get {
			return teamLeader == null;
		}
	}

	public override void OnEnterState () {
		if (teamLeader == null && targetCyclist != null) {
			HelpingCyclists = UpdateHelpingCyclists(true);
			actionStartedInPeloton = cyclist.Group.Type == GroupType.PELOTON;
			cyclist.TargetLane = ChooseTargetRoadLane();

			for (int n = 0; n < HelpingCyclists.Count; n++) {
				HelpingCyclists[n].TargetLane = cyclist.TargetLane;
			}
		}
	}

	public override void UpdateState () {
		float secondsPassed = Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		if (isLeader) {
			updateTimer -= secondsPassed;

			if (updateTimer <= 0f) {
				updateTimer = UPDATE_TIME;
				HelpingCyclists = UpdateHelpingCyclists();
			}
		}

		if (HelpingCyclists != null && HelpingCyclists.Count > 0) {
			Cyclist otherCyclist = HelpingCyclists[0];
			// Only the front helper ever matches here; the leader's own list excludes the leader,
			// so the leader always follows.
			if (otherCyclist == cyclist) {
				forceFactor = defaultForceFactor;
			} else {
				forceFactor = 0;
				float targetPosition = otherCyclist.Position.x - ((float)PositionInTrain * mapTileWidthCache * 1.3f);
				float distanceFromTarget = targetPosition - cyclist.Position.x;
				// The correction grows with the gap and the frame time: a rider 1 tile short of
				// its slot with 0.02 s passed gets 1 + 0.1 = 1.1, and one 2 tiles past it gets
				// 0.8; the result is then clamped to 0.3..1.2 of the front rider's speed.
				float speedMultiplier = (distanceFromTarget / mapTileWidthCache) * 5 * secondsPassed + 1.0f;
				speedMultiplier = speedMultiplier < 0.3f ? 0.3f : speedMultiplier > 1.2f ? 1.2f : speedMultiplier;
				wantedVelocity = otherCyclist.ForwardVelocity * speedMultiplier;

				cyclist.TargetLane = otherCyclist.RoadLane;
			}
		}
		base.UpdateState();
	}

	public override bool IsPossible () {
		// A leader that started inside the peloton also needs its front helper beyond the
		// peloton's front edge less the splitting gap; helpers and leaders that started elsewhere
		// skip this check.
		return targetCyclist != null && HelpingCyclists != null && HelpingCyclists.Count > 0 && cyclist.EnoughEnergyForAction(action) && (!actionStartedInPeloton || !isLeader || (actionStartedInPeloton && isLeader && HelpingCyclists[0].Position.x > GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP));
	}

	protected override bool IsFailed () {
		return targetCyclist == null || HelpingCyclists == null || HelpingCyclists.Count <= 0 || !cyclist.EnoughEnergyForAction(action) || (actionStartedInPeloton && isLeader && HelpingCyclists[0].Position.x < GameplayController.Instance.Peloton.GroupBegining - Globals.GROUPS_SPLITTING_GAP);
	}

	protected override bool IsCompleted () {
		return targetCyclist.Position.x <= cyclist.Position.x;
	}

	protected override CyclistState GetFallbackState () {
		return new CyclistStateGroupShareEffort(cyclist, false);
	}

	public override void OnExitState () {
		if (isLeader) {
			HelpingCyclists = UpdateHelpingCyclists(false);

			// Each helper is told to drop its leader, so the helper's own IsFailed then reports
			// failure.
			for (int n = 0; n < HelpingCyclists.Count; n++) {
				(HelpingCyclists[n].State as CyclistStateOffensiveFollowEscapeWithTeamHelper).End(this);
			}
		}

		cyclist.TargetLane = -1;
	}

	public Cyclist GetCyclist () {
		return cyclist;
	}

	int ChooseTargetRoadLane () {
		int cyclistsDoingAction = cyclist.Group.GetCyclistsDoingAction(CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM);
		// Alternates around the middle lane by how many riders in the group run this action: 0
		// gives 4, 1 gives 6, 2 gives 0, and 3 gives 10, which is clamped to 8.
		int laneOffset = 4 + cyclistsDoingAction * 2 * ((cyclistsDoingAction % 2 == 0) ? -1 : 1);
		return laneOffset < 0 ? 0 : laneOffset > 8 ? 8 : laneOffset;
	}

	List<Cyclist> FindPossibleHelpingCyclists () {
		return cyclist.Group.Cyclists.FindAll(c => c != cyclist && c.Team == cyclist.Team && !c.IsOffensive() && c.EnoughEnergyForAction(CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER));
	}

	List<Cyclist> UpdateHelpingCyclists (bool initialize = false) {
		if (initialize) {
			List<Cyclist> possibleHelpers = FindPossibleHelpingCyclists();

			for (int n = 0; n < possibleHelpers.Count; n++) {
				possibleHelpers[n].State = new CyclistStateOffensiveFollowEscapeWithTeamHelper(possibleHelpers[n], cyclist, targetCyclist);
			}
		}

		// Rebuilt from the group on each call, so helpers that changed action or group drop out;
		// ordering by the old slot keeps the train order (old slots 0, 2, 3 become 0, 1, 2, and
		// the leader moves to 3).
		List<Cyclist> helpingCyclists = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER && c != cyclist && c.Team == cyclist.Team).OrderBy(c => (c.State as CyclistStateOffensiveFollowEscapeWithTeamHelper).PositionInTrain).ToList();

		for (int n = 0; n < helpingCyclists.Count; n++) { //Just enough people will start helping. Reset train position, just in case
			(helpingCyclists[n].State as CyclistStateOffensiveFollowEscapeWithTeamHelper).PositionInTrain = n;
		}

		if (isLeader) {
			PositionInTrain = helpingCyclists.Count;
		}

		return helpingCyclists;
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}
public class CyclistStateOffensiveFollowEscapeWithTeamHelper : CyclistStateOffensiveFollowEscapeWithTeam {

	public CyclistStateOffensiveFollowEscapeWithTeamHelper (Cyclist cyclistReference, Cyclist _teamLeader, Cyclist _targetCyclist) : base (cyclistReference, _teamLeader, _targetCyclist){
		action = CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER;
	}

	public override bool IsPossible () {
		// Helpers need only a leader and enough energy; the target and peloton checks belong to
		// the leader. Helpers never complete on their own.
		return teamLeader != null && cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsFailed () {
		return teamLeader == null || teamLeader.State.GetActionType() != CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM || teamLeader.Group != cyclist.Group || !cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsCompleted () {
		return false;
	}

	public void End (CyclistStateOffensiveFollowEscapeWithTeam state) {
		if (state.GetCyclist() == teamLeader) {
			// With the leader cleared, IsFailed reports failure for this helper.
			teamLeader = null;
			teamLeaderState = null;
		}
	}
}
