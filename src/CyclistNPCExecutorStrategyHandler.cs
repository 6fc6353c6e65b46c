/*
 * Restarts the action revalidation countdown from actionRevalidationTime on every revalidation and
 * then leaves the rest of the work to the base handler.
 */
using UnityEngine;

public class CyclistNPCExecutorStrategyHandler : CyclistExecutorStrategyHandler {
	public CyclistNPCExecutorStrategyHandler (Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, bool isPredefinedStrategy) : base (cyclist, objective, poi, rival, isPredefinedStrategy){

	}

	public override void RevalidateAction (bool actionFinished = false) {
		actionRevalidationTimer = actionRevalidationTime;
		base.RevalidateAction(actionFinished);
	}
}
