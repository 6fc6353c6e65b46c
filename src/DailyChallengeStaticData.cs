/*
 * Defines the jersey kinds and the timed daily challenge record, which maps a finishing rank to
 * its prize through threshold bands.
 */
using Belvinia.Entities.Inventory;
using System;

public enum JerseyType
{
    TIME_RANKING_JERSEY,
    SPRINT_RANKING_JERSEY,
    MOUNTAIN_RANKING_JERSEY,
    ADDITIONAL_RANKING_JERSEY,
    TEAM_JERSEY,
    UNKNOWN_JERSEY
}

public class DailyChallengeStaticData
{
    public string ChallengeID;
    public DateTime StartTime;
    public DateTime EndTime;
    public string ChallengeName;
    public long EtapeId;
    public int OpponentCount;
    public CyclistAIObjectiveType OpponentStrategy;
    public JerseyType JerseyType;
    public int ParticipationPlaypassCost;
    public int MaxParticipations;
    public ParticipationReward[] ParticipationRewards;
    public PrizeReward[] Rewards;

    /// <summary>
    /// Rank 1 is best, so each prize band runs from HighThreshold, the better rank, to
    /// LowThreshold, inclusive. A band of 1 to 3 matches ranks 1, 2 and 3. The first band in array
    /// order wins, and a rank outside every band returns null.
    /// </summary>
    public ItemsCollection GetRewardForRank(int rank)
    {
        foreach (var prize in Rewards)
        {
            if (rank <= prize.LowThreshold && rank >= prize.HighThreshold)
            {
                return prize.reward;
            }
        }

        return null;
    }
}
