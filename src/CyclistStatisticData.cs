/*
 * Keeps a cyclist's career statistics: victories, podiums, and per-competition participation
 * counts and best overall ranks keyed by competition id. Each update is sent to BelviniaManager.
 */
using System.Collections.Generic;

public class CyclistStatisticData
{	
	public int CyclistId;
	public int VictoriesCount;
	public int PodiumsCount;
	public Dictionary<int, int> CompetitionsParticipationCounts = new Dictionary<int, int>();
	public Dictionary<int, int> BestCompetitionsRanks = new Dictionary<int, int>();
	
	public CyclistStatisticData(int cyclistId, int victories, int podiums, Dictionary<int, int> participations, Dictionary<int, int> bestRanks)
	{
		CyclistId = cyclistId;
		VictoriesCount = victories;
		PodiumsCount = podiums;
		CompetitionsParticipationCounts = participations ?? new Dictionary<int, int>();
		BestCompetitionsRanks = bestRanks ?? new Dictionary<int, int>();
	}
	
	/// <summary>
	/// A stage rank of 1 counts as a victory; passing update as false changes the count without
	/// pushing it.
	/// </summary>
	public void StageFinishedUpdate(int stageRank, bool update = true)
	{
		if(stageRank == 1)
		{
			VictoriesCount++;
		}
		
		if(update)
		{
			BelviniaManager.Instance.UpdateCyclistStatisticsData(this);
		}
	}
	
	public void CompetitionFinishedUpdate(int competitionId, int timeRankingRank, int sprintRankingRank, int mountainRankingRank)
	{
		if(CompetitionsParticipationCounts.ContainsKey(competitionId))
		{
			CompetitionsParticipationCounts[competitionId] += 1;
		}
		else
		{
			CompetitionsParticipationCounts.Add(competitionId, 1);
		}
		
		if(BestCompetitionsRanks.ContainsKey(competitionId))
		{
			// A lower number is a better rank, so a stored 5 is replaced by 2 but not by 8.
			if(BestCompetitionsRanks[competitionId] > timeRankingRank)
			{
				BestCompetitionsRanks[competitionId] = timeRankingRank;
			}
		}
		else
		{
			BestCompetitionsRanks.Add(competitionId, timeRankingRank);
		}
		
		// Each classification is checked on its own, so a top-three finish in time, sprint and
		// mountain adds three podiums.
		if(timeRankingRank <= 3)
		{
			PodiumsCount++;
		}
		if(sprintRankingRank <= 3)
		{
			PodiumsCount++;
		}
		if(mountainRankingRank <= 3)
		{
			PodiumsCount++;
		}
		
		BelviniaManager.Instance.UpdateCyclistStatisticsData(this);
	}
}
