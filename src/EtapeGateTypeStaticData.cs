/*
 * Holds one competition type's scoring tables. There is an int array for each sprint-finish
 * profile, the intermediate sprint, each mountain category and the arrival time bonus, plus a flag
 * for whether mountain points double on a finish line.
 */
using UnityEngine;

public class EtapeGateTypeStaticData
{
	public CompetitionType			CompetitionTypeId;

	public bool						ShouldPointsBeDoubledForMountainGatesOnFinishLine;

	public int[]					SprintFinishFlat;

	public int[]					SprintFinishMediumMountains;

	public int[]					SprintFinishHardMountains;

	public int[]					SprintFinishTimeTrial;

	public int[]					SprintIntermediate;

	public int[]					MountainHC;

	public int[]					MountainCAT1;

	public int[]					MountainCAT2;

	public int[]					MountainCAT3;

	public int[]					MountainCAT4;

	public int[]					BonusTimeOnArrival;
}
