using System.Collections.Generic;

/// <summary>
/// Static team definition; its TeamId is also its 1-based position when loading saves.
/// </summary>
public class TeamStaticData
{
	#region Properties
	public int						TeamId;

	public string					Name;

	public string					Nationality;

	public CyclistStaticData		LeaderCyclistStaticDataRefrence;

	public JerseyStaticData			JerseyStaticDataReference;

	public List<CyclistStaticData>	CyclistsStaticDataReferencesList = new List<CyclistStaticData>();
	#endregion
}
