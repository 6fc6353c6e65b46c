/*
 * Forms a team train that drives a leader toward the next gate, then hands the leader over to an
 * all-out effort. The leader state targets the nearest gate ahead within
 * MAXIMUM_DISTANCE_TO_GATE_OR_FINISH_LINE_IN_TILES and picks teammates by an energy point budget.
 * On entering, it switches those teammates into helper states that share its helper list through
 * teamLeaderState. On each update, the front helper pulls at the default force and everyone else
 * holds a slot behind it, while the leader re-ranks helpers every second of game time. Success
 * leads to CyclistStateOffensiveGiveAllYouHave and failure leads to shared group effort.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CyclistStateOffensivePrepareForGateWithTeam : CyclistState {
	protected Cyclist teamLeader;
	protected CyclistStateOffensivePrepareForGateWithTeam teamLeaderState;
	public List<Cyclist> _helpingCyclists;
	public int PositionInTrain;
	float mapTileWidthCache;
	Gate targetGate;
	float defaultForceFactor;
	/// <summary>
	/// Converted to scene distance through GetTileDistance, both for choosing the gate and for
	/// scaling helper points.
	/// </summary>
	public const int MAXIMUM_DISTANCE_TO_GATE_OR_FINISH_LINE_IN_TILES = 200;
	const float UPDATE_TIME = 1f;

	float updateTimer;

	public CyclistStateOffensivePrepareForGateWithTeam (Cyclist cyclistReference, Cyclist _teamLeader = null, Gate _targetGate = null) : base (cyclistReference) {
		action = CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM;
		defaultForceFactor = 0.82f;
		forceFactor = defaultForceFactor;
		wantedVelocityNotDependantOnSlopes = true;

		teamLeader = _teamLeader;
		teamLeaderState = teamLeader != null ? teamLeader.State as CyclistStateOffensivePrepareForGateWithTeam : null;

		mapTileWidthCache = GameplayController.Instance.Map.RoadElementWidthInSceneValues;
		updateTimer = UPDATE_TIME;

		if (!isLeader) { //It is basically a helper
			targetGate = _targetGate;
		} else { //It is me, the leader
			// Only gates strictly ahead count. If the nearest one is not closer than the limit,
			// targetGate stays null and IsPossible returns false.
			List<Gate> sortedGates = GameplayController.Instance.Map.Gates.FindAll(g => g.Position.x > cyclist.Position.x).OrderBy(g => g.Position.x).ToList();
			float maxTileDistance = GameplayController.Instance.Map.GetTileDistance(MAXIMUM_DISTANCE_TO_GATE_OR_FINISH_LINE_IN_TILES);

			if (sortedGates != null && sortedGates.Count > 0) {
				if (sortedGates[0].Position.x - cyclist.Position.x < maxTileDistance) {
					targetGate = sortedGates[0];
				}
			}

			if (targetGate != null) {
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
		if (isLeader && targetGate != null) {
			HelpingCyclists = UpdateHelpingCyclists(true);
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
			if (otherCyclist == cyclist) {
				forceFactor = defaultForceFactor;
			} else {
				forceFactor = 0;
				// Slots sit 1.3 tile widths apart, plus half a tile: slot 2 with a tile width of 1
				// aims 3.1 behind the front helper.
				float targetPosition = otherCyclist.Position.x - ((float)PositionInTrain * mapTileWidthCache * 1.3f) - mapTileWidthCache / 2;
				float distanceFromTarget = targetPosition - cyclist.Position.x;
				// The base of 1.05 means a rider exactly at its slot still asks for 5 percent over
				// the front rider's speed. The gap term adds 5 per tile per second, and the result
				// is clamped to 0.8..1.2.
				float speedMultiplier = (distanceFromTarget / mapTileWidthCache) * 5 * secondsPassed + 1.05f;
				speedMultiplier = speedMultiplier < 0.8f ? 0.8f : speedMultiplier > 1.2f ? 1.2f : speedMultiplier;
				wantedVelocity = otherCyclist.ForwardVelocity * speedMultiplier;
				
				cyclist.TargetLane = otherCyclist.RoadLane;
			}
		}

		base.UpdateState();
	}

	public override bool IsPossible () {
		return targetGate != null && HelpingCyclists != null && HelpingCyclists.Count > 0 && cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsFailed () {
		return targetGate == null || HelpingCyclists == null || HelpingCyclists.Count <= 0 || !cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsCompleted () {
		// Only the leader can complete, once its current tile passes the gate's tile position less
		// 63; the helper class overrides this to never complete.
		return isLeader && targetGate != null && targetGate.Data.StaticData.TilePosition - 63 < cyclist.GetCurrentTile();
	}

	protected override CyclistState GetFallbackStateInCaseOfSuccess () {
		return new CyclistStateOffensiveGiveAllYouHave(cyclist);
	}

	protected override CyclistState GetFallbackStateInCaseOfFailure () {
		return new CyclistStateGroupShareEffort(cyclist, false);
	}

	public override void OnExitState () {
		if (isLeader) {
			HelpingCyclists = UpdateHelpingCyclists(false);

			for (int n = 0; n < HelpingCyclists.Count; n++) {
				// The cast check skips any rider whose state is not the helper type; the others
				// are told to drop the leader, so their IsFailed reports failure.
				if (HelpingCyclists[n].State as CyclistStateOffensivePrepareForGateWithTeamHelper != null) {
					(HelpingCyclists[n].State as CyclistStateOffensivePrepareForGateWithTeamHelper).End(this);
				}
			}
		}

		cyclist.TargetLane = -1;
	}

	public Cyclist GetCyclist () {
		return cyclist;
	}

	List<Cyclist> FindPossibleHelpingCyclists (bool initialize = false) {
		List<Cyclist> possibleCyclists = new List<Cyclist>();
		// Candidates are tried from the highest VirtualEnergy down, so the strongest teammates
		// claim the point budget first; each accepted helper adds its points and raises the bar
		// for the next one.
		List<Cyclist> helpers = cyclist.Team.Cyclists.FindAll(c => c != cyclist && c.Group == cyclist.Group && !c.IsOffensive() && c.EnoughEnergyForAction(CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM_HELPER)).OrderByDescending(c => c.VirtualEnergy).ToList();

		int helpersPoints = 0;
		for (int n = 0; n < helpers.Count; n++) {
			int canHelp = TeammateCanHelp(cyclist, helpers[n], targetGate, helpersPoints);
			if (canHelp > 0) {
				possibleCyclists.Add(helpers[n]);
				helpersPoints += canHelp;
			}
		}
		return possibleCyclists;
	}

	List<Cyclist> UpdateHelpingCyclists (bool initialize = false) {
		if (initialize) {
			List<Cyclist> possibleHelpers = FindPossibleHelpingCyclists();

			for (int n = 0; n < possibleHelpers.Count; n++) {
				possibleHelpers[n].State = new CyclistStateOffensivePrepareForGateWithTeamHelper(possibleHelpers[n], cyclist, targetGate);
			}
		}

		// Rebuilt from the group on each call and renumbered 0..n-1 in old slot order, which
		// closes gaps left by departed helpers; the leader then takes slot n at the back.
		List<Cyclist> helpingCyclists = cyclist.Group.Cyclists.FindAll(c => c.State.GetActionType() == CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM_HELPER && c != cyclist && c.Team == cyclist.Team).OrderBy(c => (c.State as CyclistStateOffensivePrepareForGateWithTeamHelper).PositionInTrain).ToList();

		for (int n = 0; n < helpingCyclists.Count; n++) { //Just enough people will start helping. Reset train position, just in case
			(helpingCyclists[n].State as CyclistStateOffensivePrepareForGateWithTeamHelper).PositionInTrain = n;
		}

		if (isLeader) {
			PositionInTrain = helpingCyclists.Count;
		}

		return helpingCyclists;
	}

	static int TeammateCanHelp (Cyclist leader, Cyclist possibleHelper, Gate targetGate, int helpersPoints) {
		// Distance to the gate as a fraction of the maximum range: a gate half the range away
		// gives 0.5.
		float teamStatPercentage = (targetGate.Position.x - leader.Position.x) / GameplayController.Instance.Map.GetTileDistance(MAXIMUM_DISTANCE_TO_GATE_OR_FINISH_LINE_IN_TILES);

		// A helper is accepted while the fraction exceeds 0.15 per point already taken. At 0.5,
		// the first candidate always clears the bar, and others keep joining until the total
		// reaches 4, since 4 × 0.15 = 0.6. Riders at or below 500 VirtualEnergy give 0 points and
		// are not taken.
		if (targetGate != null && teamStatPercentage > helpersPoints * 0.15f) {
			if (possibleHelper.VirtualEnergy > 500) {
				return (int)(possibleHelper.VirtualEnergy / 10000 * 10);
			}
		}

		return 0;
	}

	public override string GetActionName(){
		return CyclistStateHandler.GetActionOngoingName(action);
	}
}

public class CyclistStateOffensivePrepareForGateWithTeamHelper : CyclistStateOffensivePrepareForGateWithTeam {
	public CyclistStateOffensivePrepareForGateWithTeamHelper (Cyclist cyclistReference, Cyclist _teamLeader, Gate _targetGate) : base(cyclistReference, _teamLeader, _targetGate){
		action = CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM_HELPER;
	}

	public override bool IsPossible () {
		// Helpers need only a leader and enough energy; the gate check belongs to the leader.
		return teamLeader != null && cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsFailed () {
		return teamLeader == null || teamLeader.State.GetActionType() != CyclistActionType.OFFENSIVE_PREPARE_FOR_GATE_WITH_TEAM || teamLeader.Group != cyclist.Group || !cyclist.EnoughEnergyForAction(action);
	}

	protected override bool IsCompleted () {
		return false;
	}

	protected override CyclistState GetFallbackState () {
		return new CyclistStateGroupShareEffort(cyclist, false);
	}

	public void End (CyclistStateOffensivePrepareForGateWithTeam state) {
		// Only the state this helper was built under can release it; IsFailed then reports
		// failure.
		if (state == teamLeaderState) {
			teamLeaderState = null;
			teamLeader = null;
		}
	}
}
