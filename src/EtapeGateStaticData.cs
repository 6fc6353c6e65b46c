/*
 * Describes one gate placed on a stage tile and sorts it by type: finish-line and
 * intermediate-sprint types count as sprint gates, and the five mountain categories count as
 * mountain gates.
 */
using UnityEngine;

public class EtapeGateStaticData
{
	public EtapeGateType		Type;

	public string				Name;

	public float				SummitLength;

	public float				SummitPercentage;

	public int					TilePosition;

    /// <summary>
    /// Kept apart from Type, and IsSprintGate does not read it.
    /// </summary>
    public bool                 IsFinishLine;

    public EtapeStaticData      EtapeStaticDataReference;

    public bool IsSprintGate()
    {
        return Type == EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT || Type == EtapeGateType.GATE_TYPE_FINISH_LINE ;
    }

    public bool IsMountainGate()
    {
        return Type == EtapeGateType.GATE_TYPE_MOUNTAIN_HC || Type == EtapeGateType.GATE_TYPE_MOUNTAIN_1 || Type == EtapeGateType.GATE_TYPE_MOUNTAIN_2 || Type == EtapeGateType.GATE_TYPE_MOUNTAIN_3 || Type == EtapeGateType.GATE_TYPE_MOUNTAIN_4;
    }
}
