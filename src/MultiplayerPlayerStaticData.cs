/*
 * Stores a multiplayer player's five cyclist ids, their training levels and five bike part levels,
 * and derives a cached team rating from them. GetTeamValue looks the cyclists up in
 * GameDataManager's static list. It sums their five base stats plus the training benefits
 * TrainingManager gives for each card's league and training level, then scales the total.
 */
using UnityEngine;
using Belvinia.Entities.Inventory;

public class MultiplayerPlayerStaticData
{
    /// <summary>
    /// Field defaults give every cyclist slot id 1, every training level 0 and every bike part
    /// level 1.
    /// </summary>
    public int Id = 1;

	public string Name = "Error";

	public int Cyclist1Id = 1;

	public int Cyclist2Id = 1;
	
	public int Cyclist3Id = 1;
	
	public int Cyclist4Id = 1;

	public int Cyclist5Id = 1;

	public int Cyclist1TrainingLevel = 0;

	public int Cyclist2TrainingLevel = 0;
	
	public int Cyclist3TrainingLevel = 0;
	
	public int Cyclist4TrainingLevel = 0;

	public int Cyclist5TrainingLevel = 0;

	public int BikePart1UpgradeLevel = 1;

	public int BikePart2UpgradeLevel = 1;

	public int BikePart3UpgradeLevel = 1;

	public int BikePart4UpgradeLevel = 1;

	public int BikePart5UpgradeLevel = 1;

	//Ref team value
	private float				teamValueCache			= -1;

	public float				GetTeamValue()
	{
		// A negative cache means not yet computed. Once set it is never cleared here, so ids and
		// training levels must be final before the first call.
		if (teamValueCache < 0)
		{
			// Starting at 0 before the lookups means a failed lookup still ends with a cached
			// rating of 0, with no retry on later calls.
			teamValueCache = 0;
						
			// Each Find takes the first static entry with a matching CyclistId, so two slots with
			// the same id count that cyclist twice.
			CyclistStaticData staticDataCyclist1 = GameDataManager.Instance.CyclistsStaticDataList.Find( c => c.CyclistId == this.Cyclist1Id);
			CyclistStaticData staticDataCyclist2 = GameDataManager.Instance.CyclistsStaticDataList.Find( c => c.CyclistId == this.Cyclist2Id);
			CyclistStaticData staticDataCyclist3 = GameDataManager.Instance.CyclistsStaticDataList.Find( c => c.CyclistId == this.Cyclist3Id);
			CyclistStaticData staticDataCyclist4 = GameDataManager.Instance.CyclistsStaticDataList.Find( c => c.CyclistId == this.Cyclist4Id);
			CyclistStaticData staticDataCyclist5 = GameDataManager.Instance.CyclistsStaticDataList.Find( c => c.CyclistId == this.Cyclist5Id);

			// All five must resolve; one missing cyclist skips both stats and training benefits
			// for the whole team.
			if (staticDataCyclist1 != null && staticDataCyclist2 != null && staticDataCyclist3 != null && staticDataCyclist4 != null && staticDataCyclist5 != null)
			{
				teamValueCache += staticDataCyclist1.StatFlatEase + staticDataCyclist1.StatMountainEase + staticDataCyclist1.StatFinishing + staticDataCyclist1.StatDetermination + staticDataCyclist1.StatCooperation;
				teamValueCache += staticDataCyclist2.StatFlatEase + staticDataCyclist2.StatMountainEase + staticDataCyclist2.StatFinishing + staticDataCyclist2.StatDetermination + staticDataCyclist2.StatCooperation;
				teamValueCache += staticDataCyclist3.StatFlatEase + staticDataCyclist3.StatMountainEase + staticDataCyclist3.StatFinishing + staticDataCyclist3.StatDetermination + staticDataCyclist3.StatCooperation;
				teamValueCache += staticDataCyclist4.StatFlatEase + staticDataCyclist4.StatMountainEase + staticDataCyclist4.StatFinishing + staticDataCyclist4.StatDetermination + staticDataCyclist4.StatCooperation;
				teamValueCache += staticDataCyclist5.StatFlatEase + staticDataCyclist5.StatMountainEase + staticDataCyclist5.StatFinishing + staticDataCyclist5.StatDetermination + staticDataCyclist5.StatCooperation;
				
				// Training level 0 becomes -1 inside GetBenefitsForCyclistCard and yields a
				// level-0 benefits object. Higher levels index that league's sorted benefit table.
				TrainingBenefits train1 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(staticDataCyclist1.LeagueLevel, this.Cyclist1TrainingLevel);
				TrainingBenefits train2 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(staticDataCyclist2.LeagueLevel, this.Cyclist2TrainingLevel);
				TrainingBenefits train3 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(staticDataCyclist3.LeagueLevel, this.Cyclist3TrainingLevel);
				TrainingBenefits train4 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(staticDataCyclist4.LeagueLevel, this.Cyclist4TrainingLevel);
				TrainingBenefits train5 = Singleton<TrainingManager>.Instance.GetBenefitsForCyclistCard(staticDataCyclist5.LeagueLevel, this.Cyclist5TrainingLevel);
				
				teamValueCache += train1.FlatBenefit;
				teamValueCache += train1.MountainBenefit;
				teamValueCache += train1.DeterminationBenefit;
				teamValueCache += train1.CooperationBenefit;
				teamValueCache += train1.FinishingBenefit;
				
				teamValueCache += train2.FlatBenefit;
				teamValueCache += train2.MountainBenefit;
				teamValueCache += train2.DeterminationBenefit;
				teamValueCache += train2.CooperationBenefit;
				teamValueCache += train2.FinishingBenefit;
				
				teamValueCache += train3.FlatBenefit;
				teamValueCache += train3.MountainBenefit;
				teamValueCache += train3.DeterminationBenefit;
				teamValueCache += train3.CooperationBenefit;
				teamValueCache += train3.FinishingBenefit;
				
				teamValueCache += train4.FlatBenefit;
				teamValueCache += train4.MountainBenefit;
				teamValueCache += train4.DeterminationBenefit;
				teamValueCache += train4.CooperationBenefit;
				teamValueCache += train4.FinishingBenefit;
				
				teamValueCache += train5.FlatBenefit;
				teamValueCache += train5.MountainBenefit;
				teamValueCache += train5.DeterminationBenefit;
				teamValueCache += train5.CooperationBenefit;
				teamValueCache += train5.FinishingBenefit;
			}
			else
			{
				// Each id is logged with -NULL or -OK so the failing slots can be told apart; the
				// rating then stays 0.
				Helpers.AssertError(false, "TournamentFakePlayerStaticData::GetTeamValue - couldnt found one or more cyclists!(" + this.Cyclist1Id + (staticDataCyclist1 == null ? "-NULL" : "-OK") + 
				                                                                          ")(" + this.Cyclist2Id + (staticDataCyclist2 == null ? "-NULL" : "-OK") + 
				                                                                          ")(" + this.Cyclist3Id + (staticDataCyclist3 == null ? "-NULL" : "-OK") + 
				                                                                          ")(" + this.Cyclist4Id + (staticDataCyclist4 == null ? "-NULL" : "-OK") + 
				                                                                          ")(" + this.Cyclist5Id + (staticDataCyclist5 == null ? "-NULL" : "-OK") + ")");
			}
			
			// Twenty-five stats and twenty-five benefits are summed, divided by 25 and then scaled
			// by 10: stats totalling 15 plus benefits totalling 1 give 16 / 25 = 0.64, then 6.4.
			teamValueCache = teamValueCache / 25f; //Getting percent value
            teamValueCache = teamValueCache * 10f; //Zero-Ten Rating value
		}
		return teamValueCache;
	}
}
