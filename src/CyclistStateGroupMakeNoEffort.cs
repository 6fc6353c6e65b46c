/*
 * Reuses the shared-effort group state with the flag set to true, and falls back to the same state
 * with it false.
 */
using UnityEngine;

public class CyclistStateGroupMakeNoEffort : CyclistStateGroupShareEffort {
	public CyclistStateGroupMakeNoEffort (Cyclist cyclistReference) : base (cyclistReference, true){
		action = CyclistActionType.GROUP_MAKE_NO_EFFORT;
	}

	protected override CyclistState GetFallbackState () {
		return new CyclistStateGroupShareEffort(cyclist, false);
	}
}
