/*
 * Marks itself as a player strategy and, on revalidation, only re-queries the point of interest
 * and rival for its objective, without calling the base revalidation.
 */
using UnityEngine;

public class CyclistPlayerExecutorStrategyHandler : CyclistExecutorStrategyHandler {
	public CyclistPlayerExecutorStrategyHandler (Cyclist cyclist, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, bool isPredefinedStrategy) : base (cyclist, objective, poi, rival, isPredefinedStrategy){
		IsPlayerStrategy = true;
	}

	public override void RevalidateAction (bool actionFinished = false) {
		//No new cyclists, from race to race
		Poi = AIManager.GetPointOfInterest(Objective, cyclist);
		Rival = AIManager.GetRival(Objective, cyclist);
	}
}
